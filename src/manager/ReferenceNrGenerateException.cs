using JalvaTor.Framework.exception;

namespace JalvaTor.ST1UZ.manager
{
    /// <summary>Raised when a reference number range is wrong or used up.</summary>
    public class ReferenceNrGenerateException : AppException
    {
        public ReferenceNrGenerateException(string message) : base(message) { }
    }
}
