/*
 * Event data carrying the text of one received message.
 */
namespace norlelio.BLL.AcceleService
{
    public class MessageReceivedEventArgs : System.EventArgs
    {
        public string Message { get; set; }
    }
}
