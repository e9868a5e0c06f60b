/*
 * Defines the JSON shape shared by the archive and latest event DTOs, using short property names
 * set through Newtonsoft attributes. Each event carries its log position as a QueryElix DTO. State
 * and type arrive as preformatted strings rather than enums.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events;

public class SharedEventDto
{
    [JsonProperty("elix")]
    public QueryElix.Response.Dto Elix { get; init; }

    /// <summary>
    /// The user action's id; a TM event has none.
    /// </summary>
    [JsonProperty("id")]
    public Guid? Id { get; init; }

    [JsonProperty("imp")]
    public int Importance { get; init; }

    [JsonProperty("t")]
    public DateTime? Time { get; init; }

    [JsonProperty("n")]
    public string Text { get; init; }

    [JsonProperty("st")]
    public string StateString { get; init; }
    
    [JsonProperty("typ")]
    public string TypeString { get; init; }

    [JsonProperty("u")]
    public string Username { get; init; }

    [JsonProperty("tm")]
    public string TmAddrString { get; init; }

    /// <summary>
    /// The three note fields serialize as nc, nt and ntg next to the event's own fields.
    /// </summary>
    [JsonProperty("nc")]
    public string NoteComment { get; init; }

    [JsonProperty("nt")]
    public DateTime? NoteTime { get; init; }

    [JsonProperty("ntg")]
    public Guid? NoteTagId { get; init; }
}
