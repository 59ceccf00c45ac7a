/*
 * An exception that carries a code string, such as 12401 to 12404, beside its message.
 */
using System;

namespace DSLCommon
{
    public class ExceptionDSL : Exception
    {
        public ExceptionDSL(string message, string codeError, Exception inner) : base(message, inner)
        {
            CodeError = codeError;
        }

        public string CodeError { get; }
    }
}
