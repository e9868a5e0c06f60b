/*
 * Shows desktop notifications by starting the notify-send command with an urgency, a timeout, an
 * icon and the quoted message text. Both public methods map to a toast level, ignore the sender
 * and pass into one private Show. That method works out the display time from the message length.
 * If the process cannot be started, the user gets a modal error box instead.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Windows;

public class ToastServiceLinuxNotifySend : IToastService
{
    private const int MinDuration = 3000;

    private const int MaxDuration = 7000;

    private const int DurationPerCharacter = 50;

    private const string Title = "Клиент10 «ОИК Диспетчер НТ»";

    private static void Show(ToastLevel level, string content, bool stayLonger)
    {
        var ratio = stayLonger ? 1.5 : 1.0;
        // The length-based time gets a 3000 ms floor, then the ratio, then a 7000 ms cap. For
        // example, 40 characters give 2000, which is raised to 3000 and with stayLonger becomes
        // 4500; 200 characters give 10000, which is capped to 7000.
        var duration = Math.Min(MaxDuration, Math.Max(MinDuration, content.Length * DurationPerCharacter) * ratio);
        var urgency = level == ToastLevel.Error ? "critical" : "normal";
        var iconPath = Path.Combine(AppContext.BaseDirectory, level == ToastLevel.Error ? "NotifyCritical.png" : "NotifyNormal.png");

        try
        {
            // The transient hint asks the notification server not to keep the toast in its
            // history. Title is a constant without quotes, so it is wrapped directly rather than
            // through QuoteArgument.
            ProcessUtil.Start("notify-send", $"-u {urgency} -t {duration} -i {QuoteArgument(iconPath)} -h int:transient:1 \"{Title}\" {QuoteArgument(content)} ");
        }
        catch (Exception)
        {
            MessageBox.Show("Невозможно показать всплывающее уведомление. Возможно требуется установить пакет: sudo apt-get install libnotify-bin", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private static string QuoteArgument(string value)
    {
        // Any run of backslashes before a quote is doubled and the quote is escaped, so say "hi"
        // becomes "say \"hi\"".
        var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
        // Trailing backslashes are doubled so they cannot escape the closing quote added next:
        // dir\ becomes "dir\\".
        escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return $"\"{escaped}\"";
    }

    public void ShowError(object _, string content, bool stayLonger = true)
    {
        Show(ToastLevel.Error, content, stayLonger);
    }

    public void Show(object _, string content, bool stayLonger = false)
    {
        Show(ToastLevel.Info, content, stayLonger);
    }
}
