/*
 * Binds the shared document helper behaviour to the switch form type.
 */
namespace AppBaseNs.DataServices;

using AppBaseNs.DataPresentation;

class DocumentSwitchFormHelper : DocumentHelper
{
    protected override DocumentType DocType => DocumentType.SwitchForm;
}
