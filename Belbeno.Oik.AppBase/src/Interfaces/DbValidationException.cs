/*
 * Reports a failed database check and keeps which action was attempted and what result stopped it.
 * The two factories pair each result with the matching connection-state text from
 * CoreUtils.ToText, so callers need not supply a message.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public class DbValidationException : Exception
    {
        /// <summary>
        /// The action that was being checked when validation failed.
        /// </summary>
        public DataServices.DbValidationAction Action { get; }
        public DataServices.DbValidationResult Result { get; }
        public DbValidationException(DataServices.DbValidationAction action, DataServices.DbValidationResult result, string message) : base(message)
        {
            Action = action;
            Result = result;
        }

        /// <summary>
        /// The message is CoreUtils.ToText for the same state, so it matches the status text shown
        /// for that connection state.
        /// </summary>
        public static DbValidationException CreateReadOnly(DataServices.DbValidationAction action)
        {
            return new DbValidationException(action, DataServices.DbValidationResult.ReadOnly, CoreUtils.ToText(TmServices.SqlConnectionState.ReadOnly));
        }
        /// <summary>
        /// Same pattern as CreateReadOnly, for a lost database connection.
        /// </summary>
        public static DbValidationException CreateNoConnection(DataServices.DbValidationAction action)
        {
            return new DbValidationException(action, DataServices.DbValidationResult.NoConnection, CoreUtils.ToText(TmServices.SqlConnectionState.NoConnection));
        }
    }
}
