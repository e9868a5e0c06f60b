/*
 * Describes what the master service reports about running servers: a tree of TmServer processes
 * with their connected TmUser clients, server threads, log records, reserve states and trace
 * message types. Servers and users share ITmServerTraceable, so either can be picked as a trace
 * target by name, process and thread. Flatten turns the server tree into one sequence for lookups
 * across all levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>Процесс или поток сервера, который можно трассировать.</summary>
    public interface ITmServerTraceable
    {
        /// <summary>
        /// Name and Comment are shown together through DisplayName.
        /// </summary>
        string Name { get; }
        string Comment { get; }
        string DisplayName { get; }
        uint ProcessId { get; }
        uint ThreadId { get; }
    }

    /// <summary>Состояние резервирования сервера.</summary>
    public enum ReserveState
    {
        None = 0,
        NotConnected = 1,
        Connected = 2,
        ConnectedOverride = 3,
    }

    /// <summary>Сервер (процесс) главной службы с дочерними серверами и подключёнными пользователями.</summary>
    public class TmServer : ITmServerTraceable
    {
        public string Name { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public uint Signature { get; set; }
        public uint Unique { get; set; }
        public uint ProcessId { get; set; }
        public uint ThreadId { get; set; }
        public DateTime? CreationTime { get; set; }
        public ReserveState ResState { get; set; }
        /// <summary>
        /// Child servers nest to any depth; Flatten walks them.
        /// </summary>
        public List<TmServer> Children { get; set; } = new();
        public List<TmUser> Users { get; set; } = new();
        /// <summary>
        /// Example: Name "pcsrv" with Comment "A" gives "pcsrv A"; an empty or null Comment gives
        /// just "pcsrv".
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Comment) ? Name : $"{Name} {Comment}";
    }

    /// <summary>Пользователь (клиентское соединение) сервера.</summary>
    public class TmUser : ITmServerTraceable
    {
        public string Name { get; set; } = string.Empty;
        public uint Signature { get; set; }
        public uint Unique { get; set; }
        public string Comment { get; set; } = string.Empty;
        public uint ProcessId { get; set; }
        public uint ThreadId { get; set; }
        public DateTime? CreationTime { get; set; }
        /// <summary>
        /// Built the same way as for servers.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Comment) ? Name : $"{Name} {Comment}";
    }

    /// <summary>Поток серверов главной службы.</summary>
    public class TmServerThread
    {
        public uint Id { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>Время работы, с.</summary>
        public uint UpTime { get; set; }
        /// <summary>Процессорное время, с.</summary>
        public float WorkTime { get; set; }
        /// <summary>
        /// Example: an UpTime of 93784 gives "1.02:03:04". The day count is not padded.
        /// </summary>
        public string UpTimeString => TimeSpan.FromSeconds(UpTime).ToString(@"d\.hh\:mm\:ss");
        /// <summary>
        /// Fractional seconds are shown to milliseconds, so 1.5 gives "0.00:00:01.500".
        /// </summary>
        public string WorkTimeString => TimeSpan.FromSeconds(WorkTime).ToString(@"d\.hh\:mm\:ss\.fff");
    }

    /// <summary>Запись журнала серверов.</summary>
    public class TmServerLogRecord
    {
        public DateTime? DateTime { get; set; }
        /// <summary>
        /// Formats the stored value without any time zone conversion; null gives an empty string.
        /// </summary>
        public string DateTimeString => DateTime?.ToString("dd.MM.yyyy HH:mm:ss.fff") ?? string.Empty;
        public string RecordTypeString { get; set; } = string.Empty;
        public string SourceServer { get; set; } = string.Empty;
        public uint ThreadId { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    /// <summary>Направление чтения журналов безопасности и администратора.</summary>
    public enum SLogReadDirection
    {
        Forward = 0,
        Backward = 1,
    }

    /// <summary>Запись журнала безопасности или администратора.</summary>
    public class SLogRecord
    {
        public DateTime? DateTime { get; set; }
        /// <summary>
        /// ToLocalTime converts a value of Unspecified kind as if it were UTC; null gives an empty
        /// string.
        /// </summary>
        public string DateTimeLocalString => DateTime?.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss") ?? string.Empty;
        public string InformationType { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
    }

    /// <summary>Признак подписи сервера резервирования.</summary>
    public class BroadcastServerSignature
    {
        public uint Signature { get; set; }
        public uint Unique { get; set; }
    }

    /// <summary>Состояние удалённого сервера резервирования.</summary>
    public class ReserveServerState
    {
        public string RemotePipeName { get; set; } = string.Empty;
        public BroadcastServerSignature Signature { get; set; }
        public bool IsWorking { get; set; }
    }

    /// <summary>Типы трассируемых сообщений сервера ТМ.</summary>
    [Flags]
    public enum TmTraceTypes : byte
    {
        Other = 0,
        TelReceive = 1,
        TelSend = 2,
        TelRelayReceive = 4,
        TelRelaySend = 8,
        TelQueue = 16,
    }

    public static class TmServerExtensions
    {
        /// <summary>The servers with all their child servers.</summary>
        public static IEnumerable<TmServer> Flatten(this IEnumerable<TmServer> servers) =>
            servers?.SelectMany(s => new[] { s }.Concat(s.Children.Flatten())) ?? Enumerable.Empty<TmServer>();
    }
}
