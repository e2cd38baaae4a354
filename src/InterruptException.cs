/*
 * Exception that IC1645 catches around programmer calls to report an interrupted read, write or
 * verification as a break instead of a failure; each constructor only passes its arguments to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenbevel
{
    /// <summary>
    /// Расширенная версия класса System.Exception
    /// </summary>
    internal class InterruptException : Exception
    {
        public InterruptException()
        {
        }

        public InterruptException(string msg)
            : base(msg)
        {
        }

        public InterruptException(string msg, Exception inner)
            : base(msg, inner)
        {
        }

        protected InterruptException(SerializationInfo si, StreamingContext sc)
            : base(si, sc)
        {
        }
    }
}
