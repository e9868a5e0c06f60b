/*
 * Application exception identified by an OikErrorCode whose description serves as the message. It
 * survives serialization by storing the code, and SafeReThrow maps database errors to it.
 */
using System;
using System.Runtime.Serialization;
using Belbeno.Oik.Utils;
using Npgsql;

namespace AppBaseNs.Interfaces
{
    [Serializable]
    public class OikException : Exception
    {
        public static void SafeReThrow(Exception exception, string message = null)
        {
            // Преобразовать
            switch (exception)
            {
                // A PostgresException becomes an OikException with SqlError, keeping the original
                // as inner exception; any other exception is thrown again as the same object.
                case PostgresException _:
                    throw new OikException(OikErrorCode.SqlError, exception);
                default:
                    throw exception;
            }
        }

        public OikErrorCode ErrorCode { get; }
        /// <summary>
        /// The message always comes from the error code, so the null base message is never shown.
        /// </summary>
        public override string Message => ErrorCode.GetDescription();
        public OikException()
        {
        }
        public OikException(OikErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
        public OikException(OikErrorCode errorCode, Exception innerException) : base(null, innerException)
        {
            ErrorCode = errorCode;
        }
        protected OikException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the code under the same name that GetObjectData writes, so renaming one side
            // breaks the round trip.
            ErrorCode = (OikErrorCode)info.GetValue(nameof(ErrorCode), typeof(OikErrorCode));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCode), ErrorCode);
        }
    }
}
