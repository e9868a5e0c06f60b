/*
 * Small client-side records for the TM tree and related lookups: channels, RTUs, status and analog
 * classes, control-script conditions, analog alarms and tag lists. Each is fixed after
 * construction and built by a static factory that copies the DTO's fields, casting numeric codes
 * to client enums where needed.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public class TmChannel
{
    public int ChannelId { get; init; }
    public string Name { get; init; } = string.Empty;

    public static TmChannel CreateFromDto(TmChannelDto dto) => new() { ChannelId = dto.ChannelId, Name = dto.Name };
}

public class TmRtu
{
    public int ChannelId { get; init; }
    public int RtuId { get; init; }
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// This factory takes the channel from the DTO; CreateFromChannelDto takes it from the caller
    /// and ignores the DTO's.
    /// </summary>
    public static TmRtu CreateFromDto(TmRtuDto dto) => new() { ChannelId = dto.ChannelId, RtuId = dto.RtuId, Name = dto.Name };

    /// <summary>From an entry of one channel's list, which leaves the channel to the request.</summary>
    public static TmRtu CreateFromChannelDto(TmRtuDto dto, int channelId) => new() { ChannelId = channelId, RtuId = dto.RtuId, Name = dto.Name };
}

public class TmClassStatus
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Status and analog classes share one DTO shape and differ only in the client type they
    /// become.
    /// </summary>
    public static TmClassStatus CreateFromDto(TmClassesResponse.Dto dto) => new() { Id = dto.Id, Name = dto.Name };
}

public class TmClassAnalog
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;

    public static TmClassAnalog CreateFromDto(TmClassesResponse.Dto dto) => new() { Id = dto.Id, Name = dto.Name };
}

/// <summary>One condition of a telecontrol's control script, met or not.</summary>
public class TmControlScriptCondition
{
    public string Text { get; init; } = string.Empty;
    public bool IsConditionMet { get; init; }

    public static TmControlScriptCondition CreateFromDto(TmControlScriptResponse.Dto dto) =>
        new() { Text = dto.Text, IsConditionMet = dto.IsMet };
}

/// <summary>An alarm threshold of an analog.</summary>
public class TmAlarm
{
    /// <summary>
    /// The analog the alarm belongs to; the factory takes it from the caller, not from the DTO.
    /// </summary>
    public TmAnalog TmAnalog { get; init; } = null!;
    public TmAlarmType Type { get; init; }
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public int Importance { get; init; }
    public bool IsInUse { get; init; }
    public bool IsActive { get; init; }
    public bool IsEditable { get; init; }
    public string ThresholdName { get; init; } = string.Empty;
    public string StateName { get; init; } = string.Empty;

    /// <summary>
    /// Type is cast from the DTO's number to TmAlarmType; the other fields are copied unchanged.
    /// </summary>
    public static TmAlarm CreateFromDto(TmAnalogAlarmsResponse.Dto dto, TmAnalog tmAnalog) => new()
    {
        TmAnalog = tmAnalog,
        Type = (TmAlarmType)dto.Type,
        Id = dto.Id,
        Name = dto.Name,
        Importance = dto.Importance,
        IsInUse = dto.IsInUse,
        IsActive = dto.IsActive,
        IsEditable = dto.IsEditable,
        ThresholdName = dto.ThresholdName,
        StateName = dto.StateName,
    };
}

/// <summary>A user's or public list of tags.</summary>
public class TmTagList
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public bool IsPublic { get; init; }

    public static TmTagList CreateFromDto(TmTagListsResponse.Dto dto) => new() { Id = dto.Id, Name = dto.Name, IsPublic = dto.IsPublic };
}
