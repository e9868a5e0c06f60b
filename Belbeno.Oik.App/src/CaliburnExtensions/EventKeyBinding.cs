/*
 * Replaces Caliburn.Micro's trigger factory so that action messages can fire on keys. Trigger text
 * that starts with Key or Gesture gives a KeyTrigger, and any other text goes to the factory that
 * was in place before Install. Install therefore has to run before such messages are parsed.
 */
using System;
using Microsoft.Xaml.Behaviors;
using Caliburn.Micro;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace AppNs.CaliburnExtensions
{
    public static class EventKeyBinding
    {
        public static void Install()
        {
            var defaultCreateTrigger = Parser.CreateTrigger;

            // https://oldwiki.caliburnproject.org/CaliburnMicro/NoteworthyChanges
            Parser.CreateTrigger = (target, triggerText) =>
            {
                if (triggerText == null) return defaultCreateTrigger(target, null);

                var cleannedUpTriggerText = triggerText
                    .Replace("[", string.Empty)
                    .Replace("]", string.Empty);

                // A zero-length separator array splits on white space, so "[Key Enter]" becomes
                // the tokens Key and Enter.
                var splits = cleannedUpTriggerText.Split(new string[0], StringSplitOptions.RemoveEmptyEntries);

                switch (splits[0])
                {
                    case "Key":
                        // The parse ignores case, so "enter" gives Key.Enter; a name that is not a
                        // Key member makes Enum.Parse throw.
                        var key = (Key)Enum.Parse(typeof(Key), splits[1], true);

                        return new KeyTrigger { Key = key };

                    case "Gesture": // http://wpftutorial.net/InputBindingsAndCommands.html
                        var converter = new MultiKeyGestureConverter();
                        var gesture = (MultiKeyGesture)converter.ConvertFrom(splits[1]);

                        // Only the first key of the first sequence is used, and any further keys
                        // of the gesture are ignored.
                        var gestureTrigger = new KeyTrigger
                        {
                            Modifiers = gesture.KeySequences[0].Modifiers,
                            Key = gesture.KeySequences[0].Keys[0],
                        };
                        return gestureTrigger;

                    default:
                        // Receives the original text with its brackets, not the cleaned-up copy.
                        return defaultCreateTrigger(target, triggerText);
                }
            };
        }
    }

#pragma warning restore IDE1006 // Naming Styles
}
