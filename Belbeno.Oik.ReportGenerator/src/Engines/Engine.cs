/*
 * Runs one report template on a repeating schedule as a hosted background service, and gives
 * report subclasses helpers that read telemetry, archives, events and expressions through the
 * shared TmService. Each loop pass calls the subclass's GenerateReport, logs any failure and keeps
 * going, then sleeps for CalcTimeout milliseconds. The first CalcTimeout call aligns to the clock
 * and clears _firstRun; later calls return one full period.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.ReportGenerator.Util;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Microsoft.Extensions.Hosting;

namespace Belbeno.Oik.ReportGenerator.Engines;

public abstract class Engine : BackgroundService
{
    private static readonly string ReportsPath = Path.Combine(AppContext.BaseDirectory, "reports");
    protected readonly TmService TmService;
    private readonly string _name;
    private readonly string _nameWithExtension;
    /// <summary>
    /// Minutes; Loader only builds engines with a period above zero, and CalcTimeout divides by it.
    /// </summary>
    private int _reportPeriod;
    private int _reportShift;

    protected abstract Task GenerateReport();

    private bool _firstRun = true;

    protected Engine(TmService tmService, string templatePath, int period, int shift)
    {
        TmService = tmService;
        _name = Path.GetFileNameWithoutExtension(templatePath);
        _nameWithExtension = Path.GetFileName(templatePath);
        _reportPeriod = period;
        _reportShift = shift;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // First pass: without a shift, report at once, wait for the aligned start and
                // report again; with a shift, only wait. If that immediate report throws,
                // CalcTimeout has not run yet, so the delay at the bottom of the loop does the
                // aligned wait instead.
                if (_firstRun)
                {
                    if (_reportShift == 0)
                        await GenerateReport();
                    await Task.Delay(CalcTimeout(), stoppingToken);
                }

                await GenerateReport();
                Tms.PrintDebug($"Отчёт \"{_nameWithExtension}\" записан за {sw.ElapsedMilliseconds} мс");
            }
            catch (Exception e)
            {
                // Errors, including cancellation of the first-run wait, are only logged;
                // cancellation during the bottom delay, which is outside the try, ends the method.
                Tms.PrintDebug($@"Ошибка при обработке шаблона ""{_nameWithExtension}"": {e.Message}");
            }

            await Task.Delay(CalcTimeout(), stoppingToken);
        }
    }

    protected int CalcTimeout()
    {
        int timeout;
        // Later calls return the period in milliseconds, e.g. 15 min gives 900000.
        if (_firstRun)
        {
            _firstRun = false;
            var now = DateTime.Now;
            DateTime target;
            // Next boundary: under an hour, the next multiple of the period within the hour
            // (period 15 at 10:07:30 rounds down to 10:00 and gives 10:15, a 450000 ms wait); up
            // to a day, the next whole hour; otherwise the next midnight.
            if (_reportPeriod < 60)
                target = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute / _reportPeriod * _reportPeriod, 0, 0)
                    .AddMinutes(_reportPeriod);
            else if (_reportPeriod < 24 * 60)
                target = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, 0)
                    .AddHours(1);
            else
                target = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0)
                    .AddDays(1);

            // With a shift the wait targets midnight plus the shift, today if still ahead, else
            // tomorrow: shift 510 at 09:00 gives 15 h to midnight plus 510 min, so 23.5 h.
            if (_reportShift == 0)
                timeout = (int)(target - now).TotalMilliseconds;
            else
            {
                var dayStart = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0).AddMinutes(_reportShift);
                var nextDay = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0).AddDays(1);
                if (DateTime.Compare(now, dayStart) < 0)
                    timeout = (int)(dayStart - now).TotalMilliseconds;
                else
                    timeout = (int)((nextDay - now).TotalMilliseconds + (_reportShift * 60 * 1000));
            }
        }
        else
            timeout = _reportPeriod * 1000 * 60;

        LogDebug($"{Environment.NewLine}Период {_reportPeriod} мин{Environment.NewLine}Сдвиг {_reportShift} мин{Environment.NewLine}Следующий запуск через {TimeSpan.FromMilliseconds(timeout).TotalSeconds} сек");

        return timeout;
    }

    /// <summary>
    /// Two reports of one template within the same second get the same path.
    /// </summary>
    protected string PrepareReportPath(string extension) => Path.Combine(ReportsPath,
        _name + DateTime.Now.ToString("__yyyy-MM-dd_HH-mm-ss") + extension);

    public async Task<int> GetTmStatus(int ch, int rtu, int point)
        => await TmService.GetTmStatus(ch, rtu, point);

    public async Task<float> GetTmAnalog(int ch, int rtu, int point)
        => await TmService.GetTmAnalog(ch, rtu, point);

    /// <summary>
    /// Text that is not an invariant-culture number is thrown as the exception message, which
    /// ExecuteAsync then logs.
    /// </summary>
    public async Task<float> GetExpressionResult(string expression)
    {
        var exprResString = await TmService.GetExpressionResult(expression);
        if (!float.TryParse(exprResString, NumberStyles.Any, CultureInfo.InvariantCulture, out var exprResDouble))
            throw new Exception(exprResString);

        return exprResDouble;
    }

    /// <summary>
    /// Throws when the date string fails DateUtil or the archive marks the value unreliable, so the
    /// report run fails and is logged.
    /// </summary>
    public async Task<float> GetTmAnalogFromRetro(int ch, int rtu, int point, string dateTimeString, int retroNum = 0)
    {
        if (!DateUtil.TryParseTemplatedDateTime(dateTimeString, out var dateTime))
            throw new Exception("Неизвестная дата");

        var analog = await TmService.GetTmAnalogFromRetro(ch, rtu, point, dateTime, retroNum);
        return analog.IsUnreliable ? throw new Exception("Недостоверное значение измерения") : analog.Value;
    }

    public async Task<IReadOnlyList<ITmAnalogRetro>> GetTmAnalogRetro(int ch, int rtu, int point,
        string startTimeString, string endTimeString, int? step = default, int retroNum = 0)
    {
        if (!DateUtil.TryParseTemplatedDateTime(startTimeString, out var startTime))
            throw new Exception("Неизвестная дата начала");
        if (!DateUtil.TryParseTemplatedDateTime(endTimeString, out var endTime))
            throw new Exception("Неизвестная дата конца");

        return (await TmService.GetTmAnalogRetro(ch, rtu, point, startTime, endTime, step, retroNum)).ToList();
    }

    public async Task<IReadOnlyList<TmEvent>> GetEventsArchive(string startTimeString, string endTimeString)
    {
        if (!DateUtil.TryParseTemplatedDateTime(startTimeString, out var startTime))
            throw new Exception("Неизвестная дата начала");
        if (!DateUtil.TryParseTemplatedDateTime(endTimeString, out var endTime))
            throw new Exception("Неизвестная дата конца");

        return (await TmService.GetEventsArchive(startTime, endTime)).ToList();
    }

    protected void LogDebug(string message) => Tms.PrintDebug($@"Отладочное сообщение генератора ""{_name}"": {message}");
}
