/*
 * Scans the templates folder beside the executable and registers one scheduled report engine per
 * template, choosing the engine type by extension: .xlsx gets ExcelEngine, .trdx and .trdp get
 * TelerikReportingEngine. Period and shift in minutes come from the file name, and a template
 * without a usable one is skipped with a debug message; other extensions are skipped without a
 * message. AddEngines returns false when the folder is missing or nothing was registered.
 */
using System;
using System.IO;
using System.Linq;
using Belbeno.Oik.ReportGenerator.Engines;
using Belbeno.Oik.Tm.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Belbeno.Oik.ReportGenerator;

public static class Loader
{
    private static readonly string TemplatesPath = Path.Combine(AppContext.BaseDirectory, "templates");

    public static bool AddEngines(this IServiceCollection services)
    {
        if (!Directory.Exists(TemplatesPath))
        {
            Tms.PrintError("Не найден каталог с файлами шаблонов");
            return false;
        }

        var loadedTemplateCount = 0;
        var filePaths = Directory.GetFiles(TemplatesPath, "*");

        foreach (var filename in filePaths)
        {
            // Declared inside the loop, so each factory lambda keeps its own period and shift.
            var period = 0;
            var shift = 0;
            var fileExtension = Path.GetExtension(filename);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

            if (fileExtension is ".xlsx" or ".trdx" or ".trdp") /* проверяем, можно ли включить этот файл в период формирования */
                if (!GetPeriodFromFileName(fileNameWithoutExtension, out period, out shift))
                {
                    Tms.PrintDebug($"Не задан период для шаблона \"{fileNameWithoutExtension}\"");
                    continue;
                }

            switch (fileExtension)
            {
                case ".xlsx":
                    // The engine is built when the host resolves its hosted services, with the
                    // shared TmService singleton.
                    services.AddSingleton<IHostedService>(provider =>
                        new ExcelEngine(provider.GetRequiredService<TmService>(), filename, period, shift));
                    loadedTemplateCount++;
                    break;
                case ".trdx":
                case ".trdp":
                    services.AddSingleton<IHostedService>(provider =>
                        new TelerikReportingEngine(provider.GetRequiredService<TmService>(), filename, period, shift));
                    loadedTemplateCount++;
                    break;
            }
        }

        if (loadedTemplateCount == 0)
        {
            Tms.PrintError("Не загружено ни одного шаблона");
            return false;
        }

        Tms.PrintMessage($"Всего шаблонов: {loadedTemplateCount}");
        return true;
    }

    private static bool GetPeriodFromFileName(string fileName, out int period, out int shift)
    {
        period = 0;
        shift = 0;
        var parts = fileName.Split('_');
        // The name must contain exactly one underscore and a suffix of two to five characters;
        // 'daily_report_1d' splits into three parts and is rejected.
        if (parts.Length == 2 && parts[1].Length > 1 && parts[1].Length < 6)
        {
            if (parts[1].IndexOf('-') == -1)
            {
                // Without a dash the last character is the unit and the rest is the count: 'd'
                // means days, 'h' hours, any other letter minutes, so '2h' gives 120 and '1d'
                // gives 1440.
                var periodChar = parts[1].Last();
                var factor = 1;
                switch (periodChar)
                {
                    case 'd':
                        factor = 24 * 60;
                        break;
                    case 'h':
                        factor = 60;
                        break;
                }

                if (int.TryParse(parts[1].Remove(parts[1].Length - 1), out var val))
                    period = factor * val;
            }
            else
            {
                // With a dash the suffix is a daily time: '08-30' gives a period of 1440 and a
                // shift of 510 minutes after midnight.
                var timeParts = parts[1].Split('-');
                if (timeParts.Length == 2 && int.TryParse(timeParts[0], out var hour)
                                       && int.TryParse(timeParts[1], out var minute)
                                       && 0 <= hour && hour <= 23
                                       && 0 <= minute && minute <= 59)
                {
                    period = 24 * 60;
                    shift = hour * 60 + minute;
                }
            }
        }

        // A zero period, from a count of 0 or one that did not parse, means failure.
        return period != 0;
    }
}
