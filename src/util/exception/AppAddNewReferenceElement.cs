/*
 * Declares an application exception that passes its message to AppException.
 */
using JalvaTor.Framework.exception;

namespace JalvaTor.ST1UZ.util.exception {
    class AppAddNewReferenceElement : AppException {
        public AppAddNewReferenceElement(string message) : base(message) { }
    }
}
