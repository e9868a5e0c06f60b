/*
 * Builds the editor's kind choices from every SchemeCustomizationId value except the default one,
 * in the enum's value order. Each choice is paired with its description text as the Title.
 */
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataServices;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public sealed class SchemeCustomizationKindOption
{
    public SchemeCustomizationId Kind { get; }
    public string Title { get; }

    private SchemeCustomizationKindOption(SchemeCustomizationId kind, string title)
    {
        Kind = kind;
        Title = title;
    }

    public static IReadOnlyCollection<SchemeCustomizationKindOption> CreateCollection()
    {
        return System.Enum.GetValues<SchemeCustomizationId>()
            .Where(kind => kind != default)
            .Select(kind => new SchemeCustomizationKindOption(kind, kind.GetDescription()))
            .ToList();
    }
}
