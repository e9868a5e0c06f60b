/*
 * Runs the report generator end to end and checks its template loader. The end-to-end tests put
 * values on the TmServer fixture and write a template into the shared templates folder. They then
 * start the built generator as a separate dotnet process pointed at the fixture's port, wait for a
 * matching file in the reports folder and read it back. The loader tests write empty files with
 * chosen names and count the hosted services that AddEngines registers. Every test begins with
 * ResetTemplates, because all of them work in the one TemplatesPath folder.
 */
using System.Diagnostics;
using Xunit;
using Belbeno.Oik.ReportGenerator;
using Belbeno.Oik.Tm.Api;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using static Belbeno.Oik.Tests.ReportTemplates;

namespace Belbeno.Oik.Tests;

/// <summary>
/// Tests of the TmServer collection share one TmServerFixture, and xUnit runs them one after
/// another, so they do not overlap on the server's values while the generator reads them.
/// </summary>
[Collection("TmServer")]
public class ReportGeneratorTests(TmServerFixture server)
{
    private static void ResetTemplates()
    {
        // Directory.Delete throws on a missing folder, hence the check; recreating it leaves each
        // test an empty folder.
        if (Directory.Exists(TemplatesPath))
            Directory.Delete(TemplatesPath, true);
        Directory.CreateDirectory(TemplatesPath);
    }

    [Fact]
    public async Task Generator_FillsAnExcelTemplate_WithTheServersValues()
    {
        var api = new TmsApi();
        api.SetCid(server.Connect("operator", "op"));
        // A value from 100 to 200 rounded to one decimal, e.g. 0.4567 gives 145.67, stored as
        // 145.7; it changes from run to run, so a value left by an earlier run is unlikely to
        // match.
        var value = (float)Math.Round(100 + Random.Shared.NextDouble() * 100, 1);
        Assert.True(await api.SetStatus(1, 2, 3, 1));
        Assert.True(await api.SetAnalog(1, 2, 4, value));

        ResetTemplates();
        // B1 uses a lowercase function name, B2 embeds its call in text, B3 asks the retro value
        // two minutes ahead, B4 doubles the analog in a TM expression, A7 asks the events archive
        // over ±10 minutes and G1 a retro series at 60 s steps; C2 carries its call as a cell
        // formula instead of a comment.
        Write(Path.Combine(TemplatesPath, "Host_1d.xlsx"),
        [
            ("B1", "gettmstatus(1;2;3)"),
            ("B2", "Ток фазы: GetTmAnalog(1;2;4), А"),
            ("B3", $"GetTmAnalogFromRetro(1;2;4;{Date(DateTime.Now.AddMinutes(2))})"),
            ("B4", "TM(#TT1:2:4 * 2)"),
            ("B5", "GetTmValue(1;2;4)"),
            ("A7", $"GetEventsArchive({Date(DateTime.Now.AddMinutes(-10))};{Date(DateTime.Now.AddMinutes(10))})"),
            ("G1", $"GetTmAnalogRetro(1;2;4;{Date(DateTime.Now.AddMinutes(-2))};{Date(DateTime.Now.AddMinutes(2))};60)"),
        ], [("C2", "GetTmAnalog(1,2,4)*10")]);
        // The output is named after the template with a double underscore before the rest, hence
        // the pattern.
        await RunGenerator("Host_1d__*.xlsx");

        var sheet = LatestReport("Host_1d");
        Assert.Equal(1d, sheet.Cells["B1"].Value);
        // Compared to three decimals, as 145.7 widened from float to double is not exactly 145.7.
        Assert.Equal(value, (double)sheet.Cells["B2"].Value, 3);
        Assert.Equal(value, (double)sheet.Cells["B3"].Value, 3);
        Assert.Equal(value * 2, (double)sheet.Cells["B4"].Value, 3);
        // Two decimals here: multiplied by ten, the float's rounding error grows tenfold too.
        Assert.Equal(value * 10, (double)sheet.Cells["C2"].Value, 2);
        Assert.Equal("н/д", sheet.Cells["B5"].Value);
        // The events archive writes its header at its anchor row 7, columns A to E.
        Assert.Equal(["Дата-время", "Наименование", "Состояние", "Тип", "Оператор"],
            Enumerable.Range(1, 5).Select(c => sheet.Cells[7, c].Value as string));
        // Rows from 8 are read until column A is empty; of those, the last row whose name is Ia is
        // taken, and Last throws if there is none.
        var set = Enumerable.Range(8, 100).TakeWhile(r => sheet.Cells[r, 1].Value != null)
            .Last(r => sheet.Cells[r, 2].Value as string == "Ia");
        // The state column must end with the unit, the type column give the manual-entry text and
        // the user column name the user who set the value.
        Assert.EndsWith(" А", (string)sheet.Cells[set, 3].Value);
        Assert.Equal("Ручной ввод ТИ", sheet.Cells[set, 4].Value);
        Assert.Equal("operator", sheet.Cells[set, 5].Value);
        // one row a step of 60 s up to the end: the last holds the value now
        var last = Enumerable.Range(1, 10).Last(r => sheet.Cells[r, 7].Value != null);
        Assert.Equal(value, (double)sheet.Cells[last, 8].Value, 3);
        // Every directive comment must be gone from the written report.
        Assert.Equal(0, sheet.Comments.Count);
    }

    [Fact]
    public async Task Generator_RendersAReportTemplate_ToPdf()
    {
        ResetTemplates();
        // The sample sits in the generator project's samples folder, five levels above the test
        // output folder; it is copied as Trdx_1d so that its name gives a one-day period.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "Belbeno.Oik.ReportGenerator", "samples", "Sample_1m.trdx"),
            Path.Combine(TemplatesPath, "Trdx_1d.trdx"));

        await RunGenerator("Trdx_1d__*.pdf");

        var pdf = Directory.GetFiles(ReportsPath, "Trdx_1d__*.pdf").Single();
        // Import mode is enough to count pages; the report must have exactly one.
        Assert.Equal(1, PdfSharpCore.Pdf.IO.PdfReader.Open(pdf, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
    }

    /// <summary>
    /// The generator as its start line runs it, until it has written a report of the pattern; the server's stop ends it.
    /// </summary>
    private async Task RunGenerator(string reportPattern)
    {
        // Old reports of the pattern are deleted first, so the wait below sees only a file this
        // run wrote.
        Directory.CreateDirectory(ReportsPath);
        foreach (var old in Directory.GetFiles(ReportsPath, reportPattern))
            File.Delete(old);
        var start = new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Belbeno.Oik.ReportGenerator.dll"), "--host", ".", "--server", "TMS" },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // The child process gets the fixture server's port through its environment.
        start.Environment["TMSERVER_PORT"] = server.Server.Port.ToString();
        using var process = Process.Start(start)!;
        // Output and error are drained asynchronously from the start, so the child does not stall
        // on a full pipe.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            // Polls every 100 ms, at most 300 times (about 30 s); if no report appears, the run
            // still ends and the caller's checks fail.
            for (var i = 0; i < 300 && Directory.GetFiles(ReportsPath, reportPattern).Length == 0; i++)
                await Task.Delay(100);
            // StopTask must return more than zero; if the process then has not exited within 20 s,
            // WaitForExitAsync throws OperationCanceledException and the test fails.
            Assert.True(server.Server.StopTask("ReportGenerator") > 0);
            using var exit = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            await process.WaitForExitAsync(exit.Token);
        }
        finally
        {
            // Also reached after a failed assertion or a timeout; Kill(true) ends the whole
            // process tree.
            if (!process.HasExited)
                process.Kill(true);
        }
    }

    [Fact]
    public void Loader_RegistersOnlyTemplatesWhoseNameGivesAPeriod()
    {
        // Ten empty files that differ only in name and extension; of them the loader must accept
        // four.
        ResetTemplates();
        foreach (var name in new[]
                 {
                     "Quarter_15m.xlsx", "Load_2h.xlsx", "Shift_07-30.xlsx", "Daily_1d.trdx",
                     "Plain.xlsx", "Two_parts_1d.xlsx", "Zero_0m.xlsx", "Late_24-00.xlsx", "Long_12345m.xlsx", "Notes_1d.txt",
                 })
            File.WriteAllBytes(Path.Combine(TemplatesPath, name), []);

        var services = new ServiceCollection();

        // AddEngines reports success, and the collection must then hold four IHostedService
        // registrations.
        Assert.True(services.AddEngines());
        Assert.Equal(4, services.Count(s => s.ServiceType == typeof(IHostedService)));
    }

    [Fact]
    public void Loader_WithoutTemplates_RefusesToStart()
    {
        ResetTemplates();
        File.WriteAllBytes(Path.Combine(TemplatesPath, "Plain.xlsx"), []);
        // A folder with no template whose name gives a period yields false, and so does a missing
        // folder, instead of an exception.
        Assert.False(new ServiceCollection().AddEngines());

        Directory.Delete(TemplatesPath, true);
        Assert.False(new ServiceCollection().AddEngines());
    }
}
