/*
 * Modal screen contract covering visibility with change events, focus setup and checks, location
 * pinning and size toggling.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces;

public interface IModalScreen
{
    // Для ToggleUseSameSize
    Boolean              Visible                          { get; }
    EventHandlerCollection<Boolean, Object> VisibleChangedEvent { get; }

    //
    void ValidateFocus         (Boolean isDelayed);
    Boolean TryInitializeFocus ();

    void FixLocation   (Double left, Double top);
    void UnFixLocation ();

    void ToggleSize    ();
}
