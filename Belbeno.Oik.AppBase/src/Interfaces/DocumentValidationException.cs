/*
 * Exception carrying which document action failed validation and why, next to a user-facing
 * message. Static factories pair each DataServices result with its message, so callers only pass
 * the action.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public class DocumentValidationException : Exception
    {
        /// <summary>
        /// Both values are fixed at construction, so handlers can branch on them instead of parsing
        /// the message.
        /// </summary>
        public DataServices.DocumentValidationAction Action { get; }
        public DataServices.DocumentValidationResult Result { get; }
        public DocumentValidationException(DataServices.DocumentValidationAction action, DataServices.DocumentValidationResult result, string message) : base(message)
        {
            Action = action;
            Result = result;
        }

        public static DocumentValidationException CreateNotFound(DataServices.DocumentValidationAction action)
        {
            return new DocumentValidationException(action, DataServices.DocumentValidationResult.NotFound, "Документ не найден в базе");
        }
        public static DocumentValidationException CreateForbidden(DataServices.DocumentValidationAction action)
        {
            // Update and Delete get their own wording; any other action gets the general no-access
            // message.
            var message = action == DataServices.DocumentValidationAction.Update
                ? "Недостаточно прав для изменения документа"
                : action == DataServices.DocumentValidationAction.Delete
                    ? "Недостаточно прав для удаления документа"
                    : "Недостаточно прав для доступа к документу";
            return new DocumentValidationException(action, DataServices.DocumentValidationResult.Forbidden, message);
        }
        public static DocumentValidationException CreateHasOwnUniqueEditor(DataServices.DocumentValidationAction action)
        {
            // Result HasOwnUniqueEditor lets handlers tell this case apart from a permission
            // failure.
            return new DocumentValidationException(action, DataServices.DocumentValidationResult.HasOwnUniqueEditor, "Любые изменения документа производятся только в редакторе");
        }
    }
}
