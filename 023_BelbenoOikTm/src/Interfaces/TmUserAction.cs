using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>A record of the user actions journal.</summary>
  public class TmUserAction
  {
    public Guid Id { get; set; }
    public DateTime? Time { get; set; }
    public int Importance { get; set; }
    public TmUserActionCategory Category { get; set; }
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public string ActionString { get; set; } = string.Empty;
    public string TmAddrString { get; set; } = string.Empty;
    public string NoteComment { get; set; }
    public DateTime? NoteTime { get; set; }
    public Guid? NoteTagId { get; set; }

    public TmAddr TmAddr => TmAddr.TryParse(TmAddrString, out var tmAddr) ? tmAddr : null;

    public bool HasTmAddr => !string.IsNullOrEmpty(TmAddrString);

    public string ImportanceName => TmEvent.ImportanceToName(Importance);
  }
}
