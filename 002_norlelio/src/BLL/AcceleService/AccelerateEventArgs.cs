using System;
using briredor.BLL.Model;

namespace norlelio.BLL.AcceleService
{
    /// <summary>
    /// One step or result of an acceleration, sent through the Messenger to the game being
    /// accelerated (token ID+Name+Area of its card).
    /// </summary>
    public class AccelerateEventArgs : EventArgs
    {
        public AccelerateEventArgs(LocalGameInfo gameInfo, AccelerateEvent accelerateEvent, string message = null)
        {
            GameInfo = gameInfo;
            Event = accelerateEvent;
            Message = message;
        }

        /// <summary>
        /// The game, with the node and mode it is accelerated through.
        /// </summary>
        public LocalGameInfo GameInfo { get; }

        public AccelerateEvent Event { get; }

        /// <summary>
        /// Extra text of the step (the console's address, the mode tried), or null.
        /// </summary>
        public string Message { get; }
    }
}
