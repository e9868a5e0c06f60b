/*
 * Internal holder of one settable Boolean flag, InGentleRemovingFromParent.
 */
namespace AppBaseNs.Interfaces;

internal interface IModelTags
{
    Boolean InGentleRemovingFromParent { get; set; }
}
