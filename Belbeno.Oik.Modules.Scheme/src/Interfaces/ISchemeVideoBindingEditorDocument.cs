/*
 * Editor contract that holds a video binding's name and URI string plus its Add or Update mode.
 */
using AppBaseNs.Interfaces;
using System;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeVideoBindingEditorDocument : IDocument
    {
        string Name { get; set; }

        string Uri { get; set; }

        SchemeSpecialBindingEditorMode Mode { get; set; }
    }
}
