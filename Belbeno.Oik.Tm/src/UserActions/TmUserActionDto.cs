/*
 * Holds one row of the user action log and turns it into the published form. MapToMqttDto copies
 * every field one to one and casts the Action topic and Category enums to their integer values, so
 * a receiver reads plain numbers rather than enum names.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Запись журнала действий пользователей (строка oik_user_actions_log).
    /// </summary>
    public class TmUserActionDto
    {
        public Guid Id { get; set; }
        public DateTime Time { get; set; }
        public string Username { get; set; }
        public MqttKnownTopic Action { get; set; }
        /// <summary>
        /// Synonym names share one number, so Change, Documents and Projects all publish as 2.
        /// </summary>
        public TmUserActionCategory Category { get; set; }
        public string State { get; set; }
        public string Text { get; set; }
        public int Importance { get; set; }
        /// <summary>Полный адрес телепараметра (с типом), если действие к нему относится.</summary>
        public long? Tma { get; set; }
        /// <summary>
        /// These optional extra values pass through the mapping unchanged, with null kept as null.
        /// </summary>
        public Guid? ExtraId { get; set; }
        public int? ExtraInt { get; set; }
        public string ExtraText { get; set; }

        /// <summary>
        /// Запись для публикации новым действием пользователя (MqttKnownTopic.LogItem).
        /// </summary>
        public MqttUserActionLogDto MapToMqttDto()
        {
            return new MqttUserActionLogDto
            {
                Id = Id,
                Time = Time,
                Username = Username,
                Action = (int)Action,
                Category = (int)Category,
                State = State,
                Text = Text,
                Importance = Importance,
                Tma = Tma,
                ExtraId = ExtraId,
                ExtraInt = ExtraInt,
                ExtraText = ExtraText
            };
        }
    }

    /// <summary>
    /// Новое действие пользователя, как его публикует служба журнала. Перечисления передаются
    /// числами.
    /// </summary>
    public class MqttUserActionLogDto
    {
        public Guid Id { get; set; }
        public DateTime Time { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Holds (int)Action from MapToMqttDto; nothing here checks that the number names a
        /// MqttKnownTopic member.
        /// </summary>
        public int Action { get; set; }
        public int Category { get; set; }
        public string State { get; set; }
        public string Text { get; set; }
        public int Importance { get; set; }
        /// <summary>
        /// Nullable like the source field, so a missing address stays null instead of becoming
        /// zero.
        /// </summary>
        public long? Tma { get; set; }
        public Guid? ExtraId { get; set; }
        public int? ExtraInt { get; set; }
        public string ExtraText { get; set; }
    }
}
