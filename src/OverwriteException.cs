/*
 * Exception that Verification.getList throws when an actual byte sets a bit the expected byte
 * lacks; it has the four usual exception constructors.
 */
using System;

namespace Fenbevel
{
    class OverwriteException : Exception
    {
        public OverwriteException()
        {
        }

        public OverwriteException(string msg) : base(msg)
        {
        }

        public OverwriteException(string msg, Exception inner) : base(msg, inner)
        {
        }

        protected OverwriteException(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc) : base(si, sc)
        {
        }
    }
}
