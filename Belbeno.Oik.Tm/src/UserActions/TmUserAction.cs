/*
 * Holds one entry of the user action journal, built from a log service message by
 * CreateFromMqttDto or filled property by property. The stored Tma number is decoded into a TmAddr
 * on each access, and the address, status and analog properties all derive from that decoding.
 * TypeString gives the category's caption. CreateFromMqttDto leaves Num and the acknowledgement
 * and note fields unset, so a new entry reads as not acknowledged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Belbeno.Oik.Tm.Dto;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Действие пользователя из журнала oik_user_actions_log, с заметками и квитированием.
    /// </summary>
    public class TmUserAction
    {
        public Guid Id { get; set; }
        /// <summary>Номер в журнале.</summary>
        public int Num { get; set; }
        public DateTime? Time { get; set; }
        public MqttKnownTopic Action { get; set; }
        public TmUserActionCategory Category { get; set; }
        public string StateString { get; set; }
        public string Text { get; set; }
        public string Username { get; set; }
        public int Importance { get; set; }
        /// <summary>Полный адрес телепараметра: тип в старших 32 битах, TMA в младших.</summary>
        public long? Tma { get; set; }
        public Guid? ExtraId { get; set; }
        public int? ExtraInt { get; set; }
        public string ExtraText { get; set; }

        public string AckUser { get; set; }
        public DateTime? AckTime { get; set; }
        /// <summary>
        /// Acknowledgement is judged by the time alone; AckUser plays no part.
        /// </summary>
        public bool IsAcked => AckTime.HasValue;

        public string NoteComment { get; set; }
        public DateTime? NoteTime { get; set; }
        public Guid? NoteTagId { get; set; }

        /// <summary>
        /// For example, Tma = (2L &lt;&lt; 32) | 5 gives type value 2 and TMA 5, while null or 0
        /// give no address. The low half is cast unchecked, so a low half of 2^31 or more becomes
        /// negative.
        /// </summary>
        public TmAddr TmAddr => Tma is { } tma && tma != 0
            ? TmAddr.CreateFromTma((TmType)(int)(tma >> 32), unchecked((int)tma))
            : null;

        public bool HasTmAddr => TmAddr != null;
        public string TmAddrString => TmAddr?.ToString() ?? string.Empty;
        public bool HasTmStatus => TmAddr?.Type == TmType.Status;
        public bool HasTmAnalog => TmAddr?.Type == TmType.Analog;

        /// <summary>Тип действия для показа: наименование категории.</summary>
        public string TypeString => typeof(TmUserActionCategory).GetField(Category.ToString())
            ?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? string.Empty;

        /// <summary>
        /// Действие из сообщения службы журнала о новой записи.
        /// </summary>
        public static TmUserAction CreateFromMqttDto(MqttUserActionLogDto dto)
        {
            // The casts do not check the numbers, so an action or category outside the enums
            // passes through as a bare value.
            return new TmUserAction
            {
                Id = dto.Id,
                Time = dto.Time,
                Action = (MqttKnownTopic)dto.Action,
                Category = (TmUserActionCategory)dto.Category,
                StateString = dto.State,
                Text = dto.Text,
                Username = dto.Username,
                Importance = dto.Importance,
                Tma = dto.Tma,
                ExtraId = dto.ExtraId,
                ExtraInt = dto.ExtraInt,
                ExtraText = dto.ExtraText
            };
        }
    }
}
