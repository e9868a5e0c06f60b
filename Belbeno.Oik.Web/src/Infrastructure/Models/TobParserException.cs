/*
 * Reports a model-object address that failed to parse, keeping the text for the Detail of the 400
 * response built in ExceptionUtil.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class TobParserException : Exception
    {
        public string TobString { get; }

        public TobParserException(string tobString) : base("Некорректный адрес объекта модели")
        {
            TobString = tobString;
        }
    }
}
