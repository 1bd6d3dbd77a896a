/*
 * Exception for the auto-serializer; each constructor passes its message and inner exception
 * straight to Exception.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    public class AutoSerializerException : Exception
    {
        public AutoSerializerException() : base()
        {
        }

        public AutoSerializerException(string msg) : base(msg)
        {
        }

        public AutoSerializerException(string msg, Exception ex) : base(msg, ex)
        {
        }
    }
}
