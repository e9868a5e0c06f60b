/*
 * Turns gesture text into a MultiKeyGesture. The text is split on commas into steps, and each step
 * is split on '+' into parts. A part that the modifier converter accepts is OR-ed into the step's
 * modifiers, and any other part is converted as a key. Each step becomes a KeySequence, and the
 * steps keep the order they have in the text. Input that is not a string goes to the base
 * TypeConverter.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace AppNs.CaliburnExtensions
{
    /// <summary>One step of a key gesture: the modifiers held and the keys pressed.</summary>
    public class KeySequence
    {
        public KeySequence(ModifierKeys modifiers, IList<Key> keys)
        {
            Modifiers = modifiers;
            Keys = keys;
        }

        public ModifierKeys Modifiers { get; }

        public IList<Key> Keys { get; }
    }

    /// <summary>A key gesture of one or more steps ("Ctrl+S", "Ctrl+K, Ctrl+C").</summary>
    public class MultiKeyGesture
    {
        public MultiKeyGesture(IList<KeySequence> keySequences)
        {
            KeySequences = keySequences;
        }

        public IList<KeySequence> KeySequences { get; }
    }

    /// <summary>
    /// Reads a gesture text: steps separated by commas, each step modifiers and keys joined by
    /// '+' (names as WPF's KeyConverter and ModifierKeysConverter read them).
    /// </summary>
    public class MultiKeyGestureConverter : TypeConverter
    {
        /// <summary>
        /// The static instances are shared by every conversion, not created per call.
        /// </summary>
        private static readonly KeyConverter KeyConverter = new KeyConverter();
        private static readonly ModifierKeysConverter ModifierKeysConverter = new ModifierKeysConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is not string text) return base.ConvertFrom(context, culture, value);

            var sequences = new List<KeySequence>();
            // Empty entries are dropped after trimming, so "Ctrl+K, ,Ctrl+C" gives two steps,
            // "Ctrl+K" and "Ctrl+C".
            foreach (var step in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var modifiers = ModifierKeys.None;
                var keys = new List<Key>();
                foreach (var part in step.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    // Modifiers are tested first, so "Ctrl+Shift+S" gives modifiers Control|Shift
                    // and the keys [S].
                    if (ModifierKeysConverter.IsValid(part))
                        modifiers |= (ModifierKeys)ModifierKeysConverter.ConvertFrom(context, culture, part);
                    else
                        keys.Add((Key)KeyConverter.ConvertFrom(context, culture, part));
                }
                // A step of modifiers only, such as "Ctrl+Shift", is rejected.
                if (keys.Count == 0) throw new FormatException($"No key in the gesture step '{step}'");
                sequences.Add(new KeySequence(modifiers, keys));
            }
            // Text made only of commas or whitespace yields no steps and is rejected.
            if (sequences.Count == 0) throw new FormatException($"Not a key gesture: '{value}'");
            return new MultiKeyGesture(sequences);
        }
    }
}
