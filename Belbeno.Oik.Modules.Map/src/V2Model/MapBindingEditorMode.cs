/*
 * Mode of an editor entry: adding a new binding or updating an existing one.
 */
namespace Belbeno.Oik.Modules.Map.V2Model;

public enum MapBindingEditorMode
{
    Add,
    Update
}
