/*
 * Builds filter configurations from an Excel workbook with ClosedXML. Each worksheet whose name
 * contains "filter" in any case becomes one dictionary entry, keyed by sheet name, with one model
 * per data row. Rows start at row 5 and stop at the first blank column B. A row that fails to
 * convert is skipped and appended to a log file, while progress is reported through the
 * tuple-based IProgress.
 */
using System.IO;

using ClosedXML.Excel;

using ReleaseCMS.DEMO.ViewModels.Filter;

namespace ReleaseCMS.DEMO.Classes.Filter;

public class FilterExcelDocumentReader
{
    /// <summary>
    /// Log file in the application's base directory; each failed row is appended to it.
    /// </summary>
    private readonly string _LogerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogFilterSynchronizer.txt");

    public Dictionary<string, List<FilterConfigurationModel>> Read(string FilePath, IProgress<(double? percentage, string filePart, string currentText, bool? showIndicator)> progress)
    {
        // A blank path or a missing file gives null, not an empty dictionary.
        if (FilePath.IsNullOrWhiteSpace() || !File.Exists(FilePath)) return null;

        var models = new Dictionary<string, List<FilterConfigurationModel>>();

        progress.Report((null, "Read file", null, null));
        using var Wb = new XLWorkbook(FilePath);
        progress.Report((null, "Selecting sheets", null, null));
        foreach (var worksheet in Wb.Worksheets.Where(w => w.Name.ToLower().Contains("filter")).ToArray())
        {
            progress.Report((null, null, $"Looking in {worksheet.Name}", null));
            models.Add(worksheet.Name, new List<FilterConfigurationModel>());
            var rows = worksheet.RowsUsed();
            var progress_status = 0;
            // The total counts every used row, including header rows, and the header rows are
            // counted as done too, so the percentage is relative to all used rows.
            var progress_length = rows.Count();
            foreach (var row in rows)
            {
                // Rows 1 to 4 are treated as the sheet header and are skipped.
                if (row.Cell(1).WorksheetRow().RowNumber() < 5)
                {
                    ++progress_status;
                    continue;
                }

                // A blank column B ends the sheet; rows below it are never read, even if filled.
                if (row.Cell(2).GetString().IsNullOrWhiteSpace()) break;
                try
                {
                    // Column mapping: C is MSName, D is FaultID, E through O are the eleven phase
                    // flags, P is the troubleshooting text and Q is the description. A non-integer
                    // in D throws, and the row is logged and dropped.
                    var model = new FilterConfigurationModel
                    {
                        MSName = row.Cell(3).GetString(),
                        FaultID = row.Cell(4).GetValue<int>(),

                        FlightPhase = new()
                        {
                            GateDeparture = CheckPhase(row.Cell(5)),
                            TaxiOut = CheckPhase(row.Cell(6)),
                            InitialTakeOff = CheckPhase(row.Cell(7)),
                            TakeOff = CheckPhase(row.Cell(8)),
                            Departure = CheckPhase(row.Cell(9)),
                            Cruise = CheckPhase(row.Cell(10)),
                            Approach = CheckPhase(row.Cell(11)),
                            Landing = CheckPhase(row.Cell(12)),
                            TaxiIn = CheckPhase(row.Cell(13)),
                            GateArrival = CheckPhase(row.Cell(14)),
                            GateDeparture_5_Minute_after_GateArrival = CheckPhase(row.Cell(15))
                        },

                        TroubleShutingText = row.Cell(16).GetString(),
                        Description = row.Cell(17).GetString()
                    };
                    models[worksheet.Name].Add(model);
                    ++progress_status;
                    progress.Report(((double)progress_status / progress_length * 100, null, $"Looking in {worksheet.Name}", null));
                }
                catch (Exception e)
                {
                    // A failed row still advances the counter but sends no progress report.
                    ++progress_status;
                    // Failures while writing the log are swallowed, so reading continues with the
                    // next row.
                    try
                    {
                        using var sw = File.AppendText(_LogerPath);
                        sw.WriteLine("Exception caught in ReadeingFilterExcelFile(): {0}", $"{e},\n ROW = {row.Cell(1).WorksheetRow().RowNumber()}");
                    }
                    catch
                    {
                    }
                }
            }
        }
        return models;

        // A phase is marked only by a cell holding a Latin or Cyrillic x in either case; blanks,
        // other text or an x with surrounding spaces give false.
        static bool CheckPhase(IXLCell cell) => cell.GetString().ToLower() == "x" || cell.GetString().ToLower() == "х";
    }
}
