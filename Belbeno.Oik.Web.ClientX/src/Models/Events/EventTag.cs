/*
 * Immutable event tag holding an id, name and order index copied from an events-tags response DTO.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Events;

public class EventTag
{
    public Guid Id { get; }
    public string Name { get; }
    public int OrderIx { get; }

    public EventTag(Guid id, string name, int orderIx)
    {
        Id = id;
        Name = name;
        OrderIx = orderIx;
    }

    /// <summary>
    /// Maps the DTO field by field, so the tag keeps no reference to the DTO itself.
    /// </summary>
    public static EventTag CreateFromDto(EventsTagsResponse.Dto dto)
    {
        return new EventTag(dto.Id, dto.Name, dto.OrderIx);
    }
}
