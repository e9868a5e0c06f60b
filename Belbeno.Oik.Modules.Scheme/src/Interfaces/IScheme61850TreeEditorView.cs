namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// The IEC 61850 tree editor's view, as its document model holds it.
    /// </summary>
    public interface IScheme61850TreeEditorView
    {
    }
}
