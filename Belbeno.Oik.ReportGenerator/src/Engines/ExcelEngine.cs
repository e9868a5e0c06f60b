/*
 * Fills an Excel template with telemetry data and saves the result as an .xlsx report. Cell
 * comments act as instructions. FetchValue parses each one, calls the base engine's data methods,
 * and writes the results into the commented cell or into a block of cells starting there. Formulas
 * can also call TM, GetTmAnalog and GetTmStatus, which ExcelEngineFunctions registers and which
 * call back into the same engine. GenerateReport runs its steps in a fixed order: register
 * functions, fill cells from comments, recalculate, remove comments, then save.
 */
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using Belbeno.Oik.Tm.Interfaces;
using System.Text.RegularExpressions;

namespace Belbeno.Oik.ReportGenerator.Engines;

public class ExcelEngine : Engine
{
    /// <summary>
    /// Raw template bytes, read once at construction. Each GenerateReport wraps them in a fresh
    /// stream, so filling cells never changes the template on disk.
    /// </summary>
    private readonly byte[] _content;

    public ExcelEngine(TmService tmService, string templatePath, int period, int shift) : base(tmService, templatePath, period, shift)
    {
        _content = File.ReadAllBytes(templatePath);
    }

    protected override async Task GenerateReport()
    {
        string reportPath = PrepareReportPath(".xlsx");

        using MemoryStream stream = new(_content);
        using ExcelPackage excel = new(stream);

        // Functions must be registered before Calculate, otherwise formulas that use TM,
        // GetTmAnalog or GetTmStatus would not resolve.
        LoadCustomFunctions(excel);
        // Comment-driven values are written before recalculation, so formulas that reference those
        // cells compute from the fetched data.
        await FetchAllValuesFromComments(excel);
        Calculate(excel);
        // Comments are only instructions, so they are removed before saving and do not show in the
        // report.
        ClearAllComments(excel);

        try
        {
            await using FileStream f = new(
                reportPath,
                FileMode.Create,
                FileAccess.Write);
            excel.SaveAs(f);
        }
        catch
        {
            // If saving fails, any partially written file is removed so no broken report is left
            // behind, and the original exception is rethrown.
            if (File.Exists(reportPath))
                File.Delete(reportPath);
            throw;
        }
    }

    private void LoadCustomFunctions(ExcelPackage excel)
    {
        excel.Workbook.FormulaParserManager.LoadFunctionModule(new ExcelEngineFunctions(this));
    }

    private async Task FetchAllValuesFromComments(ExcelPackage excel)
    {
        // Comments are read by index. This loop does not change the collection, so the count stays
        // stable while it runs.
        foreach (ExcelWorksheet worksheet in excel.Workbook.Worksheets)
            for (int i = 0; i < worksheet.Comments.Count; i++)
            {
                ExcelRange cell = worksheet.Cells[worksheet.Comments[i].Address];
                string? commentText = worksheet.Comments[i].Text;
                // A failure on one comment marks only that cell with the error marker and logs the
                // message, and processing continues with the next comment.
                try
                {
                    await FetchValue(worksheet, cell, commentText!);
                }
                catch (Exception ex)
                {
                    SetCellError(cell);
                    LogDebug($"Ячейка {cell.Address}: " + ex.Message);
                }

            }
    }

    private async Task FetchValue(ExcelWorksheet worksheet, ExcelRange cell, string commentText)
    {
        // An empty comment is skipped and leaves the cell untouched. An unrecognized comment
        // instead throws, and its cell gets the error marker.
        if (string.IsNullOrEmpty(commentText))
            return;

        // Patterns are tried in order and the first match wins. Arguments are digits separated by
        // semicolons, so a comment GetTmStatus(1;2;3) stores the status for 1, 2, 3 in the cell as
        // a double.
        Match match = new Regex(@"GetTmStatus\((\d+);(\d+);(\d+)\)", RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            cell.Value = (double)await GetTmStatus(
                int.Parse(match.Groups[1].Value),
                int.Parse(match.Groups[2].Value),
                int.Parse(match.Groups[3].Value));
            return;
        }

        match = new Regex(@"GetTmAnalog\((\d+);(\d+);(\d+)\)", RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            cell.Value = (double)await GetTmAnalog(
                int.Parse(match.Groups[1].Value),
                int.Parse(match.Groups[2].Value),
                int.Parse(match.Groups[3].Value));
            return;
        }

        // The fourth argument may be any text without semicolons, including an empty one. The
        // optional fifth argument defaults to 0 when absent.
        match = new Regex(
            @"GetTmAnalogFromRetro\((\d+);(\d+);(\d+);([^;]*)(?:;(\d+))?\)",
            RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            cell.Value = (double)await GetTmAnalogFromRetro(
                int.Parse(match.Groups[1].Value),
                int.Parse(match.Groups[2].Value),
                int.Parse(match.Groups[3].Value),
                match.Groups[4].Value,
                match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0);
            return;
        }

        match = new Regex(
            @"GetTmAnalogRetro\((\d+);(\d+);(\d+);([^;]*);([^;]*)(?:;(\d+))?(?:;(\d+))?\)",
            RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            int cp = int.Parse(match.Groups[1].Value);
            int code = int.Parse(match.Groups[2].Value);
            int type = int.Parse(match.Groups[3].Value);
            string period = match.Groups[4].Value;
            string time = match.Groups[5].Value;
            // The sixth and seventh arguments are optional: an absent sixth passes null, and an
            // absent seventh passes 0.
            int? tm = match.Groups[6].Success ? int.Parse(match.Groups[6].Value) : null;
            int skip = match.Groups[7].Success ? int.Parse(match.Groups[7].Value) : 0;

            IReadOnlyList<ITmAnalogRetro> items = await GetTmAnalogRetro(
                cp,
                code,
                type,
                period,
                time,
                tm,
                skip);

            // Results spill downward from the commented cell, with the time in its column and the
            // value one column to the right. With the comment on B5 and three items, times go to
            // B5:B7 and values to C5:C7, overwriting whatever was there.
            for (int i = 0; i < items.Count; i++)
            {
                worksheet.Cells[
                    cell.Start.Row + i,
                    cell.Start.Column].Value = items[i].Time;

                // An unreliable point keeps its time, but its value cell gets the error marker
                // instead of the number.
                if (items[i].IsUnreliable)
                {
                    SetCellError(worksheet.Cells[
                        cell.Start.Row + i,
                        cell.Start.Column + 1]);
                    continue;
                }
                worksheet.Cells[
                    cell.Start.Row + i,
                    cell.Start.Column + 1].Value = items[i].Value;
            }
            return;
        }

        match = new Regex(
            @"GetEventsArchive\(([^;]*);([^;]*)\)",
            RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            // The commented cell's row becomes a five-column header, and events are written from
            // the next row down. An anchor at A1 with two events fills A2:E3.
            worksheet.Cells[
                cell.Start.Row,
                cell.Start.Column].Value = "Дата-время";
            worksheet.Cells[
                cell.Start.Row,
                cell.Start.Column + 1].Value = "Наименование";
            worksheet.Cells[
                cell.Start.Row,
                cell.Start.Column + 2].Value = "Состояние";
            worksheet.Cells[
                cell.Start.Row,
                cell.Start.Column + 3].Value = "Тип";
            worksheet.Cells[
                cell.Start.Row,
                cell.Start.Column + 4].Value = "Оператор";

            IReadOnlyList<TmEvent> events = await GetEventsArchive(match.Groups[1].Value, match.Groups[2].Value);
            for (int i = 0; i < events.Count; i++)
            {
                worksheet.Cells[
                    cell.Start.Row + i + 1,
                    cell.Start.Column].Value = events[i].Time;
                worksheet.Cells[
                    cell.Start.Row + i + 1,
                    cell.Start.Column + 1].Value = events[i].Text;
                worksheet.Cells[
                    cell.Start.Row + i + 1,
                    cell.Start.Column + 2].Value = events[i].StateString;
                worksheet.Cells[
                    cell.Start.Row + i + 1,
                    cell.Start.Column + 3].Value = events[i].TypeString;
                worksheet.Cells[
                    cell.Start.Row + i + 1,
                    cell.Start.Column + 4].Value = events[i].Username;
            }
            return;
        }

        // This pattern is checked last as a catch-all. Its greedy capture takes everything up to
        // the final closing parenthesis, so TM(a(b)) passes a(b) as the expression.
        match = new Regex(@"TM\((.*)\)", RegexOptions.IgnoreCase).Match(commentText);
        if (match.Success)
        {
            cell.Value = (double)await GetExpressionResult(match.Groups[1].Value);
            return;
        }
        throw new Exception("Неизвестный комментарий");
    }

    /// <summary>
    /// Writes a fixed text marker in place of a number wherever a value could not be obtained.
    /// </summary>
    private static void SetCellError(ExcelRange cell)
    {
        cell.Value = "н/д";
    }

    private static void Calculate(ExcelPackage excel)
    {
        excel.Workbook.Calculate();
    }

    private static void ClearAllComments(ExcelPackage excel)
    {
        // Removing from the end keeps the remaining indexes valid until the collection is empty.
        foreach (ExcelWorksheet item in excel.Workbook.Worksheets)
            while (item.Comments.Count > 0)
                item.Comments.RemoveAt(item.Comments.Count - 1);
    }
}

/// <summary>
/// Maps formula names to function objects that call back into the owning engine. One engine
/// instance serves every formula in the workbook.
/// </summary>
public class ExcelEngineFunctions : FunctionsModule
{
    public ExcelEngineFunctions(ExcelEngine excel)
    {
        Functions.Add("TM", new Tm(excel));
        Functions.Add("GetTmAnalog", new GetTmAnalog(excel));
        Functions.Add("GetTmStatus", new GetTmStatus(excel));
    }

    private class Tm : ExcelFunction
    {
        private readonly ExcelEngine _excel;

        public Tm(ExcelEngine excel)
        {
            _excel = excel;
        }

        /// <summary>
        /// Takes the single argument as text and blocks until the engine's expression result is
        /// ready, because formula evaluation here is synchronous. The result is returned as a
        /// decimal value.
        /// </summary>
        public override OfficeOpenXml.FormulaParsing.ExpressionGraph.CompileResult Execute(IEnumerable<FunctionArgument> arguments, OfficeOpenXml.FormulaParsing.ParsingContext context)
        {
            var args = arguments.ToList();
            ValidateArguments(args, 1);
            string expression = ArgToString(args, 0);
            var res = _excel.GetExpressionResult(expression).GetAwaiter().GetResult();
            return CreateResult((double)res, OfficeOpenXml.FormulaParsing.ExpressionGraph.DataType.Decimal);
        }
    }

    private class GetTmAnalog : ExcelFunction
    {
        private readonly ExcelEngine _excel;

        public GetTmAnalog(ExcelEngine excel)
        {
            _excel = excel;
        }

        public override OfficeOpenXml.FormulaParsing.ExpressionGraph.CompileResult Execute(IEnumerable<FunctionArgument> arguments, OfficeOpenXml.FormulaParsing.ParsingContext context)
        {
            var args = arguments.ToList();
            ValidateArguments(args, 3);
            // Numeric arguments are cast to int by truncation, so 4.9 becomes 4.
            var values = ArgsToDoubleEnumerable(args, context).ToList();
            var res = _excel.GetTmAnalog((int)values[0].Value, (int)values[1].Value, (int)values[2].Value).Result;
            return CreateResult(res, OfficeOpenXml.FormulaParsing.ExpressionGraph.DataType.Decimal);
        }
    }

    private class GetTmStatus : ExcelFunction
    {
        private readonly ExcelEngine _excel;

        public GetTmStatus(ExcelEngine excel)
        {
            _excel = excel;
        }

        public override OfficeOpenXml.FormulaParsing.ExpressionGraph.CompileResult Execute(IEnumerable<FunctionArgument> arguments, OfficeOpenXml.FormulaParsing.ParsingContext context)
        {
            var args = arguments.ToList();
            ValidateArguments(args, 3);
            var values = ArgsToDoubleEnumerable(args, context).ToList();
            // Arguments are handled the same way as in GetTmAnalog, and .Result blocks the
            // calculation until the status arrives.
            var res = _excel.GetTmStatus((int)values[0].Value, (int)values[1].Value, (int)values[2].Value).Result;
            return CreateResult(res, OfficeOpenXml.FormulaParsing.ExpressionGraph.DataType.Decimal);
        }
    }
}
