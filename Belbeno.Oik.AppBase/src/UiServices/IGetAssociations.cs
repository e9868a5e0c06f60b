/*
 * Lets an implementer receive an associated object through SetAssociation.
 */
namespace AppBaseNs.UiServices
{
	public interface IGetAssociations
	{
		void SetAssociation(object associatedObject);
	}
}
