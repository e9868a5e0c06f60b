/*
 * Display texts for a nullable boolean: localized true and false words by default, and empty text
 * for null.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Models;

public class BoolPresentation
{
    public string TrueText { get; init; } = L.Bool_True;
    public string FalseText { get; init; } = L.Bool_False;
    public string NullText { get; init; } = string.Empty;
}
