/*
 * Adds a null-checked way to raise a generic event, so events with no subscribers are skipped
 * silently.
 */
using System;

namespace briredor.Extension
{
    public static class EventHandlerExtensions
    {
        public static void SafeInvoke<T>(this EventHandler<T> @event, object sender, T eventArgs)
            where T : EventArgs
        {
            if (@event != null)
            {
                @event(sender, eventArgs);
            }
        }
    }
}
