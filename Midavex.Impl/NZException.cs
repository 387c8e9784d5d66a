/*
 * The implementation's exception type; the SDK files name it through a using alias.
 */
using System;

namespace Midavex.Impl
{
    public class NZException : Exception
    {
        public NZException() { }

        public NZException(string message) : base(message) { }

        public NZException(string message, Exception innerException) : base(message, innerException) { }
    }
}
