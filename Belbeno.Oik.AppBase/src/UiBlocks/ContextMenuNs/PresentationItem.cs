using System.Windows.Input;

namespace AppBaseNs.UiBlocks.ContextMenuNs
{
    /// <summary>
    /// A menu item with a caption and a glyph or an icon. BelbenoGlyph sets a glyph of the
    /// application's own icon font (the menu picks its style by IsBelbenoFontFamily).
    /// </summary>
    public abstract class PresentationItem : ItemBase
    {
        private bool _isEnabled = true;

        public string DisplayName { get; set; }

        public char Glyph { get; set; }

        public char BelbenoGlyph
        {
            get => IsBelbenoFontFamily ? Glyph : default;
            set
            {
                Glyph = value;
                IsBelbenoFontFamily = value != default;
            }
        }

        public bool IsBelbenoFontFamily { get; private set; }

        public Uri IconUri { get; set; }

        public bool IsGlyph => Glyph != default;

        public bool IsIcon => !IsGlyph && IconUri != null;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetPropertyValue(ref _isEnabled, value);
        }

        public override string ToString() => DisplayName ?? base.ToString();
    }

    /// <summary>
    /// A menu item with a check box. A change from the menu goes through CoerceInputHook, which
    /// applies it and answers the state to show; in a radio group checking one unchecks the others.
    /// </summary>
    public partial class CheckableItem : ItemBase
    {
        private readonly RadioGroupItem _group;
        private bool _isChecked;

        public CheckableItem(bool isChecked, RadioGroupItem group = null)
        {
            _isChecked = isChecked;
            _group = group;
        }

        public override ItemType ItemType => ItemType.Checkable;

        public string DisplayName { get; set; }

        public Func<bool, bool> CoerceInputHook { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                var result = CoerceInputHook != null ? CoerceInputHook(value) : value;
                SetIsChecked(result);
                if (result) _group?.UncheckOthers(this);
                _isCheckedChangedHook?.Invoke(result);
            }
        }

        /// <summary>Sets the state shown without running the hook.</summary>
        public void SetIsChecked(bool value) => SetPropertyValue(ref _isChecked, value, nameof(IsChecked));

        public override string ToString() => DisplayName ?? base.ToString();
    }
}
