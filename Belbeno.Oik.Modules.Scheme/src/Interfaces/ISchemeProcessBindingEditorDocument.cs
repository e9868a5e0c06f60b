/*
 * Editor contract that holds a process binding's name, process file name and arguments as strings,
 * plus its Add or Update mode.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeProcessBindingEditorDocument : IDocument
    {
        string Name { get; set; }

        string ProcessFilename { get; set; }

        string ProcessArguments { get; set; }

        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
