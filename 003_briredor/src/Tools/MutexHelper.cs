using System;
using System.Collections.Generic;
using System.Threading;

namespace briredor.Tools
{
    /// <summary>
    /// Named mutexes held by this process: one copy of the program, or one run of a job at a time.
    /// </summary>
    public static class MutexHelper
    {
        private static readonly Dictionary<string, Mutex> Held = new Dictionary<string, Mutex>();

        /// <summary>
        /// Takes the mutex of name. False when this call made it (the first holder); true when it
        /// is held already, by this process or another.
        /// </summary>
        public static bool SingletonPattern(string name)
        {
            lock (Held)
            {
                Mutex mutex = new Mutex(true, name, out bool createdNew);
                if (createdNew)
                {
                    Held[name] = mutex;
                    return false;
                }
                mutex.Dispose();
                return true;
            }
        }

        /// <summary>
        /// Lets go of the mutex of name taken by SingletonPattern, so the next call is the first
        /// holder again.
        /// </summary>
        public static void UnloadSingletonPattern(string name)
        {
            lock (Held)
            {
                if (!Held.TryGetValue(name, out Mutex mutex))
                    return;
                Held.Remove(name);
                try
                {
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Released from another thread than the one that took it: closing the last
                    // handle below frees the name all the same.
                }
                mutex.Dispose();
            }
        }
    }
}
