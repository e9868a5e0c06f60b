/*
 * A serializable exception that adds no members of its own and passes everything to Exception.
 */
using System;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    [Serializable]
    public class SchemeParserException : Exception
    {
        public SchemeParserException(): base()
        {
        }

        public SchemeParserException(string message): base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying error as InnerException.
        /// </summary>
        public SchemeParserException(string message, Exception inner): base(message, inner)
        {
        }
    }
}
