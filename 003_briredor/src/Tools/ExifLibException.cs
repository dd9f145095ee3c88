using System;

namespace briredor.Tools
{
    /// <summary>
    /// Represent errors that occur during execution ExifLib
    /// </summary>
	public class ExifLibException : Exception
	{
        /// <summary>
        /// Initializes a new instance of the briredor.Tools.ExifLibException class.
        /// </summary>
        public ExifLibException() : base() { }
        /// <summary>
        /// Initializes a new instance of the briredor.Tools.ExifLibException class with a specified error message.
        /// </summary>
        /// <param name="message"></param>
        public ExifLibException(string message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of the briredor.Tools.ExifLibException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ExifLibException(string message, Exception innerException) : base(message, innerException) { }
	}
}
