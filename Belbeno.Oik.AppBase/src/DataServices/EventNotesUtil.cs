/*
 * Builds note DTOs that attach a comment, an optional time and an optional tag to a telemetry
 * event or a user action. Each overload copies the identifying key and time from the source and
 * takes the remaining values from its arguments unchanged.
 */
using System;
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;

namespace AppBaseNs.DataServices;

public static class EventNotesUtil
{
    public static TmEventNotesDto Create(
        TmEvent tmEvent, 
        string comment, 
        DateTime? time, 
        Guid? tagId, 
        string tagName)
    {
        return new TmEventNotesDto
        {
            Elix = tmEvent.Elix,
            EventTime = tmEvent.Time,

            Comment = comment,
            Time = time,
            TagId = tagId,
            TagName = tagName
        };
    }

    public static UserActionNotesDto Create(
        TmUserAction userAction, 
        string comment, 
        DateTime? time, 
        Guid? tagId, 
        string tagName)
    {
        // A user action is keyed by its Id, where an event is keyed by Elix.
        return new UserActionNotesDto
        {
            Id = userAction.Id,
            EventTime = userAction.Time,

            Comment = comment,
            Time = time,
            TagId = tagId,
            TagName = tagName
        };
    }
}
