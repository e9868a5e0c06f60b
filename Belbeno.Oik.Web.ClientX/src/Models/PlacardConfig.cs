/*
 * Keeps a placard's editable index text, comment, position and scale selection next to a snapshot
 * of their starting values, so IsModified reports whether any of them changed. The four-argument
 * constructor sets each live value and its snapshot from the same input. The parameterless one
 * leaves index and comment empty and selects the scale entries equal to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public class PlacardConfig
{
    /// <summary>
    /// Parses IndexString on every read: "12" gives 12 and empty gives null. Non-numeric text such
    /// as "a1" makes Convert.ToInt32 throw FormatException.
    /// </summary>
    public int? Index => !IndexString.IsNullOrEmpty() ? Convert.ToInt32(IndexString) : null;

    public string IndexString { get; set; } = string.Empty;

    public string Comment { get; set; } = string.Empty;

    public TmPlacardPosition SelectedPosition { get; set; }

    public IEnumerable<SchemePlacardScale> SelectedScales { get; set; }

    /// <summary>
    /// Only the first selected scale on each side is compared, through object.Equals on boxed
    /// floats, so two empty selections count as equal.
    /// </summary>
    public bool IsModified =>
        IndexString != _initIndexString
        || Comment != _initComment
        || SelectedPosition != _initSelectedPosition
        || !Equals(_initSelectedScales!.FirstOrDefault()?.Scale, SelectedScales!.FirstOrDefault()?.Scale);

    public PlacardConfig()
    {
        SelectedScales = Scales.Where(s => s.Scale.Equals(1f));
        _initSelectedScales = Scales.Where(s => s.Scale.Equals(1f));
    }

    private string _initIndexString = string.Empty;
    private string _initComment = string.Empty;
    private TmPlacardPosition _initSelectedPosition;
    private IEnumerable<SchemePlacardScale> _initSelectedScales;

    public PlacardConfig(int? index, string comment, TmPlacardPosition position, float scale)
    {
        IndexString = index is null ? string.Empty : $"{index}";
        _initIndexString = index is null ? string.Empty : $"{index}";
        Comment = comment;
        _initComment = comment;
        SelectedPosition = position;
        _initSelectedPosition = SelectedPosition;
        SelectedScales = Scales.Where(s => s.Scale.Equals(scale));
        _initSelectedScales = Scales.Where(s => s.Scale.Equals(scale));
    }

    /// <summary>
    /// Field initializers run before constructor bodies, so both constructors can already filter
    /// Scales.
    /// </summary>
    public IEnumerable<SchemePlacardScale> Scales { get; } = SchemePlacardScale.CreateCollection();
}
