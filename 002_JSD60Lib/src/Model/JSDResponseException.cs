/*
 * An Exception subclass with no members of its own; its three constructors forward to the matching
 * base constructors.
 */
using System;

namespace JSD60Lib.Model
{
    public class JSDResponseException : Exception
    {
        public JSDResponseException()
        { }
        public JSDResponseException(string message) : base(message)
        { }
        public JSDResponseException(string message, Exception innerException)
            : base(message, innerException )
        { }
    }
}
