/*
 * Records an audit entry for an operation through the database service without letting a failure
 * reach the caller. Any exception is logged, and, when the caller passes a callback, it is also
 * turned into a warning string for the user.
 */
using AppBaseNs.DataServices;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Documents.Util
{
    /// <summary>
    /// Запись аудита операций со сценариями АСФОН/АОПО (неудача аудита не отменяет
    /// выполненную операцию — пользователю показывается строка предупреждения).
    /// </summary>
    public static class OperjAudit
    {
        public static async Task AddOrWarn(DbService dbService, OperjAuditEntity entity, Guid entityId,
            string action, object changeBefore = null, object changeAfter = null,
            string comment = null, string operatorName = null, Action<string> warn = null)
        {
            try
            {
                await dbService.AddOperjAudit(entity, entityId, action, changeBefore, changeAfter, comment, operatorName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось записать аудит {Action} ({EntityType} {EntityId})", action, entity, entityId);
                // The warning prefixes the exception message; when warn is null, the failure is
                // only logged.
                warn?.Invoke("Операция выполнена, но в историю изменений не записано: " + ex.Message);
            }
        }
    }
}
