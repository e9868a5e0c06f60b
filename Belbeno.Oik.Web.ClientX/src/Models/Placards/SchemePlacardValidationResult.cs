/*
 * Outcomes of validating a scheme placard: success or index problems.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Placards;

public enum SchemePlacardValidationResult
{
	Ok,
	GroundWithNoIndex,
	NonUniqueIndexObligatory,
	NonUniqueIndexWarning
}
