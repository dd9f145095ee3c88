/*
 * Holds a thrown object and a flag saying whether the process is terminating. Both are fixed at
 * construction and can only be read afterward.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace briredor.Tools
{
    [Serializable]
    [ComVisible(true)]
    public class UnhandledExceptionEventArgs : System.EventArgs
    {
        private object _Exception;
        private bool _IsTerminating;

        public UnhandledExceptionEventArgs(object exception, bool isTerminating)
        {
            _Exception = exception;
            _IsTerminating = isTerminating;
        }

        public object ExceptionObject
        {
            // The contract declares that the getter does not corrupt state and succeeds, since it
            // only returns a field.
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return _Exception;
            }
        }



        
        public bool IsTerminating
        {
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            get
            {
                return _IsTerminating;
            }
        }
    }
}
