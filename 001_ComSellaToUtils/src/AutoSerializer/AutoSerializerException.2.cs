using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    public class AutoSerializerException : Exception
    {
        public AutoSerializerException() : base() { }

        public AutoSerializerException(String msg) : base(msg) { }

        public AutoSerializerException(String msg, Exception inner) : base(msg, inner) { }
    }
}
