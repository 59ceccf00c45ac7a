using System;
using System.Collections.Generic;
using System.Linq;

namespace DSLCommon
{
    public static class DSLErrorHandler
    {
        /// <summary>
        /// The codes of the document validation, reported to the caller as they are.
        /// </summary>
        static readonly string[] _validationCodes = { "12401", "12402", "12403", "12404" };

        /// <summary>
        /// The message of the exception and of each inner exception, joined by " | ".
        /// </summary>
        public static string GetDetailErrorMessageExeption(Exception ex)
        {
            List<string> messages = new List<string>();
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }
            return string.Join(" | ", messages);
        }

        /// <summary>
        /// Every code but the validation codes becomes the caller's general error "0".
        /// </summary>
        public static DSLError DSLErrorConvert(string code)
        {
            return new DSLError { AdminPAQCode = _validationCodes.Contains(code) ? code : "0" };
        }
    }

    public class DSLError
    {
        public string AdminPAQCode { get; set; }
    }
}
