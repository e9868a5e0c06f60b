/*
 * Tells the syntax editor which words to color as scheme script. Every name from
 * SchemeScriptFunctions.KnownFunctions and SchemeScriptTmFlags.KnownFlags maps to one shared
 * classification type, built once in the static constructor and returned for each tagger instance.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.Controls.SyntaxEditor.Palettes;
using Telerik.Windows.Controls.SyntaxEditor.UI;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

public class SchemeScriptTagger : WordTaggerBase
{
	public static readonly ClassificationType SchemeScriptClassificationType;

	private static readonly Dictionary<string, ClassificationType> WordsToClassificationType;

	static SchemeScriptTagger()
	{
		SchemeScriptClassificationType = new ClassificationType("SchemeScript");
		WordsToClassificationType = new Dictionary<string, ClassificationType>();

		foreach (var fn in SchemeScriptFunctions.KnownFunctions.Select(fn => fn.Name))
		{
			// Dictionary.Add throws on a repeated name, so a name listed twice, or in both lists,
			// makes the static constructor fail and the tagger type unusable.
			WordsToClassificationType.Add(fn, SchemeScriptClassificationType);
		}

		foreach (var fn in SchemeScriptTmFlags.KnownFlags.Select(fn => fn.Name))
		{
			WordsToClassificationType.Add(fn, SchemeScriptClassificationType);
		}
	}


	public SchemeScriptTagger(RadSyntaxEditor editor)
		: base(editor)
	{
	}


	protected override Dictionary<string, ClassificationType> GetWordsToClassificationTypes()
	{
		return WordsToClassificationType;
	}
}
