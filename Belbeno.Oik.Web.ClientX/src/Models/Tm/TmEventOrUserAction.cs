/*
 * Wraps one shared event DTO as either a Tm event or a user action, told apart by whether the Elix
 * payload is present. Instances can only be built through the static factory, which copies the
 * DTO's fields and parses its address string; the note fields stay writable afterwards.
 */
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.EndpointModels;
using System;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public class TmEventOrUserAction
{
	public TmEventElixDto? Elix { get; private init; } = null;
	public Guid? UserActionId { get; private init; } = null;
	/// <summary>
	/// True whenever Elix is set, whatever UserActionId holds.
	/// </summary>
	public bool IsTmEvent => Elix is not null;

	public int Importance { get; private init; }
	public DateTime? Time { get; private init; }
	public string? NoteComment { get; set; }
	public DateTime? NoteTime { get; set; }
	public Guid? NoteTagId { get; set; }
	public string? NoteTagName { get; set; }
	/// <summary>
	/// NoteTagName is not checked, so a tag name alone does not count as a note.
	/// </summary>
	public bool HasNote
		=> !string.IsNullOrEmpty(NoteComment) || NoteTime.HasValue || NoteTagId.HasValue;

	public TmAddr? TmAddr { get; private init; }
	public string ImportanceName => TmUtil.ImportanceToName(Importance);
	public string Text { get; private init; } = string.Empty;
	public string StateString { get; private init; } = string.Empty;
	public string TypeString { get; private init; } = string.Empty;
	public string Username { get; private init; } = string.Empty;
	public string TmAddrString { get; private init; } = string.Empty;

	private TmEventOrUserAction()
	{

	}

	public static TmEventOrUserAction CreateFromDto(SharedEventDto dto)
	{
		// If parsing fails, TmAddr ends up null while TmAddrString keeps the raw text.
		var isTmAddr = TmAddr.TryParse(dto.TmAddrString, out var tmaddr, TmType.Unknown);
		// NoteTagName is not copied here and stays null until it is assigned.
		return new TmEventOrUserAction
		{
			Elix = dto.Elix,
			UserActionId = dto.Id,
			Importance = dto.Importance,
			Time = dto.Time,
			StateString = dto.StateString,
			Text = dto.Text,
			TmAddrString = dto.TmAddrString,
			TypeString = dto.TypeString,
			Username = dto.Username,
			TmAddr = isTmAddr ? tmaddr : null,
			NoteComment = dto.NoteComment,
			NoteTime = dto.NoteTime,
			NoteTagId = dto.NoteTagId,
		};
	}
}
