using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Modules.Documents.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.SyntaxEditor.Core.Tagging;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

/// <summary>
/// Marks the dashboard script's known function and TM flag names in the editor, all with one
/// classification, so the view paints them in one colour.
/// </summary>
public class ExcelDashboardScriptTagger : WordTaggerBase
{
    public static readonly ClassificationType ExcelScriptClassificationType = new("ExcelScript");

    private static readonly Dictionary<string, ClassificationType> WordsToClassificationType =
        ExcelScriptFunctions.KnownFunctions.Select(fn => fn.Name)
            .Concat(ExcelScriptTmFlags.KnownFlags.Select(flag => flag.Name))
            .Distinct()
            .ToDictionary(name => name, _ => ExcelScriptClassificationType);

    public ExcelDashboardScriptTagger(RadSyntaxEditor editor)
        : base(editor)
    {
    }

    protected override Dictionary<string, ClassificationType> GetWordsToClassificationTypes() => WordsToClassificationType;
}
