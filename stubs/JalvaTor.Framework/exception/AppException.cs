// Stand-in for the maker's framework: the exceptions the program throws. The message is the message key.
using System;

namespace JalvaTor.Framework.exception
{
    public class AppException : Exception
    {
        public AppException(string message) : base(message) { }
        public AppException(string message, Exception ex) : base(message, ex) { }
        public AppException(Exception ex) : base(ex.Message, ex) { }
    }

    public class AppValidateException : AppException
    {
        public AppValidateException(string message) : base(message) { }
    }

    public class AppParseException : AppException
    {
        public AppParseException(string message) : base(message) { }
        public AppParseException(string message, Exception ex) : base(message, ex) { }
    }
}
