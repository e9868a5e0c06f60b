/*
 * Dialog document with settable caption, value label and string value.
 */
namespace AppBaseNs.Interfaces;

public interface IInputStringDocument : IDialogDocument
{
    string Caption    { get; set; }
    string ValueLabel { get; set; }
    string Value      { get; set; }
}
