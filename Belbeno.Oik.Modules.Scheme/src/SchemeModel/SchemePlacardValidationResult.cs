/*
 * Placard check outcomes with Ok as zero. The obligatory and warning duplicate-number cases share
 * text, except that the obligatory one ends with an exclamation mark.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public enum SchemePlacardValidationResult
	{
		Ok = 0,
		[Description("Для заземления требуется обязательно указывать номер!")]
		GroundWithNoIndex = 1,
		[Description("Данный номер уже используется на другом плакате!")]
		NonUniqueIndexObligatory = 2,
		[Description("Данный номер уже используется на другом плакате")]
		NonUniqueIndexWarning = 3
	}
}
