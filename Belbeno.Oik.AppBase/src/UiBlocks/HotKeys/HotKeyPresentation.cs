/*
 * Describes one hot-key binding: a key chord, the command it runs with its parameter, how the
 * popup shows it (name, glyph or icon, sort position) and the contexts it applies to. The Key
 * setter and both IsMatch overloads pass keys through KeysUtils.ToMasterKey, so keypad and
 * main-row keys are stored and compared in one form. IsConform and
 * UpdateCommandParameterForContext read a HotKeysCollectorContext to decide whether the entry
 * applies there and what its command receives.
 */
using System.Windows.Input;
using Tin.Core;

namespace AppBaseNs.UiBlocks.HotKeys
{
    public class HotKeyPresentation : ModelBase
    {
        /// <summary>
        /// Value -1 makes the command parameter the whole collector context and keeps the entry out
        /// of the hot-key popup; any other value, including the default 0, follows the extra-window
        /// rule in UpdateCommandParameterForContext.
        /// </summary>
        public int CustomId { get; set; }

        /// <summary>
        ///     Ограничивающий признак - показать только в главном окне.
        /// </summary>
        public bool ForMainWindowOnly { get; set; }

        /// <summary>
        ///     Ограничивающий признак - показать только в окне-гости.
        /// </summary>
        public bool ForExtraWindowOnly { get; set; }

        /// <summary>
        /// Checked by IsConform: DesignOnly entries apply only in design mode, NoDesignOnly only
        /// outside it, and other values put no limit.
        /// </summary>
        public DesignModeCriteria DesignModeCriteria { get; set; }

        private Key _key;
        public Key Key
        {
            get => _key;
            // Normalized on assignment, so NumPad5 is stored as D5 and Add as OemPlus.
            set => _key = KeysUtils.ToMasterKey(value);
        }
        public ModifierKeys Modifiers { get; set; }

        private string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set => SetPropertyValue( ref _displayName, value, nameof(DisplayName) );
        }

        private char _glyph;
        public char Glyph
        {
            get => _glyph;
            set => SetPropertyValue( ref _glyph, value, nameof(Glyph) );
        }

        private double _glyphFontSize = 16.0;
        public double GlyphFontSize
        {
            get => _glyphFontSize;
            set => SetPropertyValue( ref _glyphFontSize, value, nameof(GlyphFontSize) );
        }

        private Uri _iconUri;
        public Uri IconUri
        {
            get => _iconUri;
            set => SetPropertyValue( ref _iconUri, value, nameof(IconUri) );
        }

        /// <summary>
        /// A glyph of character 0 means none; a set glyph wins, so IsIcon needs both no glyph and a
        /// non-null IconUri.
        /// </summary>
        public bool IsGlyph => Glyph != 0;
        public bool IsIcon => !IsGlyph && IconUri != null;

        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        /// <summary>  Очередность в рамках и ID, и горячих клавиш </summary>
        public int SortIx{ get; set; } = 1000; // горячие клавиши надо в конец

        public HotKeyPresentation()
        {
        }

        public HotKeyPresentation(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            Key = key;
            Modifiers = modifiers;
        }

        /// <summary>
        /// Конструктор основаниый на значениях
        /// </summary>
        public HotKeyPresentation( Key key, ModifierKeys modifiers, ICommand command, string displayName, int? sortIx = null )
        {
            Key = key;
            Modifiers = modifiers;
            Command = command;
            DisplayName = displayName;
            // Without a value SortIx stays 1000, which places the entry after entries given
            // smaller numbers.
            if (sortIx.HasValue)
            {
                SortIx = sortIx.Value;
            }
        }

        public static HotKeyPresentation Create(Key key, ICommand command, string displayName, int? sortIx = null)
        {
            return new HotKeyPresentation( key, ModifierKeys.None, command, displayName, sortIx );
        }

        public static HotKeyPresentation CreateWithCtrl(Key key, ICommand command, string displayName, int? sortIx = null )
        {
            return new HotKeyPresentation(key, ModifierKeys.Control, command, displayName, sortIx);
        }

        public static HotKeyPresentation CreateWithAlt(Key key, ICommand command, string displayName, int? sortIx = null )
        {
            return new HotKeyPresentation(key, ModifierKeys.Alt, command, displayName, sortIx);
        }
        public static HotKeyPresentation CreateWithCtrlShift(Key key, ICommand command, string displayName, int? sortIx = null )
        {
            return new HotKeyPresentation(key, ModifierKeys.Control | ModifierKeys.Shift, command, displayName, sortIx);
        }

        /// <summary>
        /// Identity is the chord alone: entries with equal Key and Modifiers are equal even when
        /// their commands and names differ.
        /// </summary>
        public override int GetHashCode()
        {
            return (Key, Modifiers).GetHashCode();
        }

        public override bool Equals(object value)
        {
            return value is HotKeyPresentation presentation && Equals(presentation);
        }

        public bool Equals(HotKeyPresentation other)
        {
            return Key.Equals( other.Key ) && Modifiers.Equals( other.Modifiers );
        }

        public override string ToString()
        {
            return $"{Key} {Modifiers} {DisplayName}";
        }

        public bool IsConform(HotKeysCollectorContext context)
        {
            // Setting both window limits rejects every context, because a context is always either
            // the main or an extra window.
            switch (DesignModeCriteria)
            {
                case DesignModeCriteria.DesignOnly when !context.IsDesignMode:
                case DesignModeCriteria.NoDesignOnly when context.IsDesignMode:
                    return false;
            }

            if (ForMainWindowOnly && !context.IsMainWindow)
            {
                return false;
            }

            if (ForExtraWindowOnly && !context.IsExtraWindow)
            {
                return false;
            }

            return true;
        }

        public void UpdateCommandParameterForContext(HotKeysCollectorContext context)
        {
            // Example: in an extra window, an extra-window-only entry with CustomId 0 gets that
            // window; a CustomId -1 entry gets the context itself; other entries keep their
            // current parameter.
            if (CustomId != -1)
            {
                if (context.IsExtraWindow && ForExtraWindowOnly)
                {
                    CommandParameter = context.ExtraWindow;
                }
            }
            else
            {
                CommandParameter = context;
            }
        }

        public bool IsMatch(KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+F
            // is matched as F. Modifiers are read from the current keyboard state, not from the
            // event.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            return IsMatch( key, Keyboard.Modifiers );
        }

        public bool IsMatch( Key key, ModifierKeys modifiers )
        {
            // Modifiers must be exactly equal, so a Ctrl+S entry does not match Ctrl+Shift+S.
            return KeysUtils.ToMasterKey( key ) == Key && modifiers == Modifiers;
        }
    }
}
