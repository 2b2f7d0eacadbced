using System;

namespace VisualSafeMove2Common
{
    /// <summary>
    /// An error after which the operation that raised it cannot go on.
    /// </summary>
    public class FatalException : Exception
    {
        public FatalException(string message) : base(message)
        {
        }
    }
}
