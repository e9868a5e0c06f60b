/*
 * Gives a Separator subclass its own default style key, so WPF looks for a theme style keyed to
 * SeparatorEx.
 */
namespace AppBaseNs.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class SeparatorEx : Separator
    {
        #region ------------------------------------------ Constructor(s) ------------------------------------------

        static SeparatorEx()
        {
            // Without this override, the control would keep using the base Separator's default
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof (SeparatorEx),
                new FrameworkPropertyMetadata(typeof (SeparatorEx)));
        }

        #endregion
    }
}
