/*
 * Reports an address string that failed to parse, keeping the string so the handler in
 * ExceptionUtil can put it in the Detail of a 400 problem response.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class TmAddrParserException : Exception
    {
        public string TmAddrString { get; }

        /// <summary>
        /// This constructor leaves TmAddrString null.
        /// </summary>
        public TmAddrParserException(string message) : base(message) { }

        public TmAddrParserException(TmType type, string tmAddrString) 
            : base(GetMessageByType(type))
        {
            TmAddrString = tmAddrString;
        }

        /// <summary>
        /// Status gives the invalid-signal message, Analog the invalid-measurement one, and any
        /// other type a generic invalid-parameter message.
        /// </summary>
        private static string GetMessageByType(TmType type)
        {
            return type switch
            {
                TmType.Status => "Некорректный адрес сигнала",
                TmType.Analog => "Некорректный адрес измерения",
                _ => "Некорректный адрес параметра"
            };
        }
    }
}
