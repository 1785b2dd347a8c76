/*
 * Loads an ACARS text file into four bindable collections and exports them to an Excel workbook.
 * The load command reads messages through the ACARS reader service, maps them into fault and CAS
 * records, and splits each kind by CFR or CLR type. Each record is wrapped with the MS base or the
 * CAS-to-ATA lookup. The report command writes the four collections to separate sheets, then adds
 * a "file info" sheet built from the raw messages and the source file name. Both of those values
 * are stored by the load command, so a report needs a successful load first; until then the empty
 * collections make the report stop with a notice.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using OpenXmlEx;
using OpenXmlEx.Styles;
using OpenXmlEx.Styles.Base;
using OpenXmlEx.SubClasses;
using ACARS.Service;
using ACARS.Service.Entities;
using ACARS.Service.Enums;

using BSTO.Domain.Data;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using MathCore.WPF.ViewModels;
using MathCore.WPF.Commands;
using Notification.Wpf.Classes;
using ReleaseCMS.DEMO.Classes;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.MS_Info;
using FendeVel.Utilities.WPF.Notifications;
using Path = System.IO.Path;
using ReleaseCMS.DEMO.Properties;

namespace ReleaseCMS.DEMO.ViewModels;

public class AcarsViewModel : ViewModel
{
    /// <summary>
    /// Lookup handed to every FaultComplexInfo built from a fault record during load.
    /// </summary>
    private readonly MS_Base _MsBases;
    /// <summary>
    /// Lookup handed to every CASComplexInfo built from a CAS record during load.
    /// </summary>
    private readonly MathCore.DictionaryKeySafe<string, List<Cas2Ata>> _Cas2Ata;

    private ObservableCollection<FaultComplexInfo> _CFR_FaultInfo = new();
    public ObservableCollection<FaultComplexInfo> CFR_FaultInfo { get => _CFR_FaultInfo; set => Set(ref _CFR_FaultInfo, value); }

    private ObservableCollection<FaultComplexInfo> _CLR_FaultInfo = new();
    public ObservableCollection<FaultComplexInfo> CLR_FaultInfo { get => _CLR_FaultInfo; set => Set(ref _CLR_FaultInfo, value); }

    private ObservableCollection<CASComplexInfo> _CFR_CasInfo = new();
    public ObservableCollection<CASComplexInfo> CFR_CasInfo { get => _CFR_CasInfo; set => Set(ref _CFR_CasInfo, value); }

    private ObservableCollection<CASComplexInfo> _CLR_CasInfo = new();
    public ObservableCollection<CASComplexInfo> CLR_CasInfo { get => _CLR_CasInfo; set => Set(ref _CLR_CasInfo, value); }

    /// <summary>
    /// Source file name without extension, set only after a non-empty read. The report uses it as
    /// the default save name and on the file info sheet.
    /// </summary>
    private string AcarsFileName { get; set; }
    /// <summary>
    /// Raw messages from the last successful load. It starts and is reset as an empty array, so the
    /// report's file info sheet never sees null.
    /// </summary>
    private AcarsMessage[] AcarsMessages { get; set; } = Array.Empty<AcarsMessage>();
    
    /// <summary>
    /// Both commands take an optional path. A null or blank argument makes the handler ask the user
    /// through a file dialog instead.
    /// </summary>
    public AcarsViewModel(
        MS_Base MsBases,
        MathCore.DictionaryKeySafe<string, List<Cas2Ata>> CAS2Ata) : base(use_dispatcher: true)
    {
        _MsBases = MsBases;
        _Cas2Ata = CAS2Ata;

        LoadAcarsFileCommand = new LambdaCommand<string>(OnLoadAcarsFileCommandExecuted);
        GetReportCommand     = new LambdaCommand<string>(OnGetReportCommandExecuted);
    }

    #region LoadAcarsFileCommand
    public ICommand LoadAcarsFileCommand { get; }
    private async void OnLoadAcarsFileCommandExecuted(string filePath)
    {
        // No path from the command parameter, so the user picks one. Cancelling the dialog ends
        // the command with nothing cleared.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            var dlg = new OpenFileDialog
            {
                Title  = Resources.str_Dialog_BSTOFiles_Title,
                Filter = "Файлы ACARS (*.txt)|*.txt",
            };
            if (dlg.ShowDialog() is true)
                filePath = dlg.FileName;
            else
                return;
        }

        // Covers both the passed path and the dialog result. A missing file returns before any
        // existing data is cleared.
        if(string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;

        // The reader is resolved from the application container on each run rather than injected
        // through the constructor.
        var acars = App.Services.GetRequiredService<ACARS.Service.IAcarsReaderService>();

        try
        {
            // Everything from the previous file is dropped before reading. If the read fails or
            // finds nothing, no stale rows stay bound and the report command sees empty
            // collections.
            CFR_FaultInfo.Clear();
            CFR_CasInfo.Clear();
            CLR_CasInfo.Clear();
            CLR_FaultInfo.Clear();
            AcarsMessages = Array.Empty<AcarsMessage>();
            AcarsFileName = string.Empty;

            using var progress = Notifier.ShowProgressBar("Чтение файла Acars");

            try
            {
                // Yields once so the caller and dispatcher can run, for example to show the
                // progress window, before the file read starts.
                await Task.Yield();

                progress.Report((null, "Чтение файла Acars", Path.GetFileNameWithoutExtension(filePath), false));

                // ToArray materialises the result once. The emptiness check and both mapping
                // passes then reuse it without enumerating the service result again.
                var acars_messages = (await acars.ReadAcarsData(filePath)).ToArray();

                // An empty result leaves AcarsFileName empty and AcarsMessages as an empty array.
                if(acars_messages.Length == 0)
                {
                    Notifier.Show("No CFR or CLR messages in the file");
                    return;
                }

                AcarsFileName = Path.GetFileNameWithoutExtension(filePath);

                // Stored before the collections are filled. Whenever any collection is non-empty,
                // AcarsMessages therefore holds at least one message, which the report's average
                // column relies on.
                AcarsMessages = acars_messages;

                var acars_faults = acars_messages.MapAcarsFault().ToArray();
                var acars_case = acars_messages.MapAcarsCas().ToArray();

                // Faults and CAS records are each split into CFR and CLR by MessageType. A record
                // with any other type lands in neither collection.
                var cfr_faults = acars_faults.Where(f => f.MessageType == AcarsMessageTypeEnum.CFR).ToArray();
                var clr_faults = acars_faults.Where(f => f.MessageType == AcarsMessageTypeEnum.CLR).ToArray();

                var cfr_cas = acars_case.Where(f => f.MessageType == AcarsMessageTypeEnum.CFR).ToArray();
                var clr_cas = acars_case.Where(f => f.MessageType == AcarsMessageTypeEnum.CLR).ToArray();

                progress.Report((null, "Обновление данных", Path.GetFileNameWithoutExtension(filePath), null));

                // The bound collections are replaced through their setters on the application
                // dispatcher, so the bound properties raise change notification. Empty groups are
                // skipped and keep the collections cleared above.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if(cfr_faults.Length != 0)
                        CFR_FaultInfo = new(cfr_faults.Select(f => new FaultComplexInfo(f, _MsBases)).ToArray());
                    if(clr_faults.Length != 0)
                        CLR_FaultInfo = new(clr_faults.Select(f => new FaultComplexInfo(f, _MsBases)).ToArray());
                    if(cfr_cas.Length != 0)
                        CFR_CasInfo = new(cfr_cas.Select(c => new CASComplexInfo(_Cas2Ata, c)).ToArray());
                    if(clr_cas.Length != 0)
                        CLR_CasInfo = new(clr_cas.Select(c => new CASComplexInfo(_Cas2Ata, c)).ToArray());
                });
            }
            catch(OperationCanceledException)
            {
                Notifier.Show(
                    "Operation was cancelled",
                    NotifyType.Warning,
                    "Сancellation",
                    TimeSpan.FromSeconds(5)
                );
            }
        }
        catch (Exception e)
        {
            Notifier.Show(e);
        }
    }
    #endregion

    #region GetReportCommand
    public ICommand GetReportCommand { get; }
    private async void OnGetReportCommandExecuted(string FileName)
    {
        // The report stops only when all four collections are empty. If just one has rows, every
        // sheet is still written, and empty groups get a header row only.
        if(!CFR_CasInfo.Any() && !CFR_FaultInfo.Any() && !CLR_CasInfo.Any() && !CLR_FaultInfo.Any())
        {
            Notifier.Show("No Acars data");
            return;
        }

        // The save dialog proposes the loaded file's name. The ?? guards a name that was never
        // assigned.
        if (string.IsNullOrWhiteSpace(FileName))
        {
            var dlg = new SaveFileDialog
            {
                AddExtension     = true,
                DefaultExt       = ".xlsx",
                CheckPathExists  = true,
                FileName         = AcarsFileName ?? "",
                Filter           = "Excel Files (*.xlsx)|*.xlsx",
            };
            if (dlg.ShowDialog() is not true) return;
            FileName = dlg.FileName;
        }

        using var progress = Notifier.ShowProgressBar("Get report", true, true, "", true, 1u, "");

        try
        {
            progress.Report((null, "write to the file", $"Get report {Path.GetFileNameWithoutExtension(FileName)}", true));

            // The writer is disposed at the end of this block. The success popup further down runs
            // only after that and only when no exception was caught.
            using (OpenXmlEx.EasyWriter writer = new(FileName, new OpenXmlExStyles(new BaseOpenXmlExStyle[]
            {
                new()
                {
                    FontName            = "Arial",
                    FontColor           = System.Drawing.Color.Black,
                    IsBoldFont          = true,
                    FillColor           = System.Drawing.Color.CornflowerBlue,
                    BorderColor         = System.Drawing.Color.Black,
                    BottomBorderStyle   = BorderStyleValues.Thin,
                    TopBorderStyle      = BorderStyleValues.Thin,
                    LeftBorderStyle     = BorderStyleValues.Thin,
                    RightBorderStyle    = BorderStyleValues.Thin,
                    HorizontalAlignment = HorizontalAlignmentValues.Center,
                    FontSize            = 10d,
                },
                new()
                {
                    FontName              = "Arial",
                    FontColor           = System.Drawing.Color.Black,
                    BorderColor         = System.Drawing.Color.Black,
                    BottomBorderStyle   = BorderStyleValues.Thin,
                    TopBorderStyle      = BorderStyleValues.Thin,
                    LeftBorderStyle     = BorderStyleValues.Thin,
                    RightBorderStyle    = BorderStyleValues.Thin,
                    HorizontalAlignment = HorizontalAlignmentValues.Left,
                    FontSize            = 10d,
                }
            })))
            {
                // Progress is reported at 0, 25, 50 and 75 before each sheet. Sheets come in the
                // order CFR Faults, CFR CAS, CLR Faults, CLR CAS, then file info.
                progress.Report((0d, "write CFR Faults", $"Get report {Path.GetFileNameWithoutExtension(FileName)}", true));
                WriteFaults(writer, AcarsMessageTypeEnum.CFR, CFR_FaultInfo);//(pass 0% - 25%) 

                progress.Report((25d, "write CFR Cas", $"Get report {Path.GetFileNameWithoutExtension(FileName)}", true));
                WriteCases (writer, AcarsMessageTypeEnum.CFR, CFR_CasInfo);//(pass 25% - 50%)

                progress.Report((50d, "write CLR Faults", $"Get report {Path.GetFileNameWithoutExtension(FileName)}", true));
                WriteFaults(writer, AcarsMessageTypeEnum.CLR, CLR_FaultInfo);//(pass 50% - 75%)

                progress.Report((75d, "write CLR Cas", $"Get report {Path.GetFileNameWithoutExtension(FileName)}", true));
                WriteCases(writer, AcarsMessageTypeEnum.CLR, CLR_CasInfo);//(pass 75% - 100%)

                PrintFileInfoSheet(writer, AcarsMessages,AcarsFileName);
            }
        }
        catch(OperationCanceledException)
        {
            Notifier.Show(
                "Operation was cancelled",
                NotifyType.Warning,
                "Сancellation",
                TimeSpan.FromSeconds(5)
            );
            return;
        }
        catch (Exception e)
        {
            Notifier.Show(e);
            return;
        }

        // Reached only when neither catch returned, that is after the workbook was written without
        // error.
        Notifier.ShowFilePopUpMessage(FileName);
    }


    /// <summary>
    /// Writes a summary block (header in row 1, values in row 2) and then a per-message table. Its
    /// header is in row 4 and messages start in row 5. With three messages the rows are 5 to 7, and
    /// the filter spans rows 4 to 7.
    /// </summary>
    private static void PrintFileInfoSheet(EasyWriter writer, AcarsMessage[] acars_messages, string sourceFileName)
    {
        writer.AddNewSheet("file info");

        // Columns 1–2 get width 20 and columns 3–10 get width 25.
        var field_widths = new List<WidthOpenXmlEx>
        {
            new(1, 2, 20),
            new(3, 10, 25),
        };
        writer.SetWidth(field_widths);

        var row = 1u;

        // Header cells use style 2 here and in the other sheet writers. Data cells use style 3.
        writer.AddRow(row);

        writer.AddCell("File name"       , 1, row, 2, CellValues.String);
        writer.AddCell("Total messages"  , 2, row, 2, CellValues.String);
        writer.AddCell("Medium char count", 3, row, 2, CellValues.String);
        writer.AddCell("Min char count"  , 4, row, 2, CellValues.String);
        writer.AddCell("Max char count"  , 5, row, 2, CellValues.String);
        row++;

        writer.AddRow(row);

        writer.AddCell(sourceFileName              , 1, row, 2, CellValues.String);
        // Numbers are formatted into strings and written with the Number cell type, so the sheet
        // stores them as numeric cells.
        writer.AddCell($"{acars_messages.Length}"  , 2, row, 2, CellValues.Number);
        // Average of Size over all messages: sizes 100, 150 and 200 give 450 / 3 = 150. It divides
        // by the message count, which is non-zero whenever any collection was filled.
        writer.AddCell($"{acars_messages.Sum(m => m.Size) / acars_messages.Length}", 3, row, 2, CellValues.Number);
        writer.AddCell($"{acars_messages.Min(m => m.Size)}", 4, row, 2, CellValues.Number);
        writer.AddCell($"{acars_messages.Max(m => m.Size)}", 5, row, 2, CellValues.Number);

        // Skips row 3 so the summary and the message table are separated by a blank row.
        row += 2;

        writer.AddRow(row);

        writer.AddCell("#"             , 1, row, 2, CellValues.String);
        writer.AddCell("Chars count"   , 2, row, 2, CellValues.String);
        writer.AddCell("Type"          , 3, row, 2, CellValues.String);
        writer.AddCell("Flight phase"  , 4, row, 2, CellValues.String);
        writer.AddCell("Flight number" , 5, row, 2, CellValues.String);
        writer.AddCell("Aircraft number",6, row, 2, CellValues.String);
        writer.AddCell("Date"          , 7, row, 2, CellValues.String);


        var idx = 0;
        foreach (var message in acars_messages)
        {
            row++;
            idx++;
            writer.AddRow(row);
            writer.AddCell($"{idx}"                                                           ,1,row,3,CellValues.String);
            writer.AddCell($"{message.Size}"                                                  ,2,row,3,CellValues.Number);
            writer.AddCell($"{message.Message.Type}"                                          ,3,row,3,CellValues.String);
            // The flight phase comes from the first message part only. With no parts, the
            // null-conditional yields null and the cell text is empty.
            writer.AddCell($"{message.Message.MessageParts.FirstOrDefault()?.FlightPhase}"    ,4,row,3,CellValues.String);
            writer.AddCell(message.FI.FlightNumber ?? ""                                      ,5,row,3,CellValues.String);
            writer.AddCell(message.FI.AircraftNumber ?? ""                                    ,6,row,3,CellValues.String);
            writer.AddCell(message.DT.Date ?? ""                                              ,7,row,3,CellValues.String);
        }

        // Filters columns 1–7 from the table header in row 4 down to the last written message row.
        writer.SetFilter(1, 7, row: 4, pos: row);
    }
    
    /// <summary>
    /// One sheet per message type. CLR sheets get an extra eleventh column with the occurrence
    /// count, and its width range and the filter grow to match.
    /// </summary>
    private static void WriteFaults(EasyWriter writer, AcarsMessageTypeEnum type, IEnumerable<FaultComplexInfo> faults)
    {
        var sheet_name = $"{type} Faults";
        writer.AddNewSheet(sheet_name);
        var export_flight_count = type==AcarsMessageTypeEnum.CLR;

            writer.SetGrouping();

        // Columns 1–7 are 15 wide, 8 is 25, 9 is 40, and 10 (through 11 for CLR) is 15.
        var widths = new
            List<WidthOpenXmlEx>
            {
                new(1,  7, 15),
                new(8,  8, 25),
                new(9,  9, 40),
                new(10,(uint)(export_flight_count?11:10), 15)
            };
        writer.SetWidth(widths);
        var row_idx = 1U;

        writer.AddRow(row_idx);

        writer.AddCell(Resources.str_Date,        1U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_Time,        2U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FlightNumber,3U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.AircraftNumber,  4U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_System,      5U, row_idx, 2, CellValues.String);
        writer.AddCell("ATA",                     6U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FaultID,     7U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FIM,         8U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FaultText,   9U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FlightPhase, 10U, row_idx, 2, CellValues.String);
        if (export_flight_count)
            writer.AddCell(Resources.str_EventCount,11U, row_idx, 2, CellValues.String);

        row_idx++;
        foreach (var fault in faults)
        {
            writer.AddRow(row_idx);
            // Date and time come from the same timestamp, split with the standard "d" and "T"
            // formats of the current culture.
            writer.AddCell(fault.Fault.Time.ToString("d"),              1U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Fault.Time.ToString("T"),              2U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Header.FlightNo,                       3U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Header.RegistrationNo,                 4U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Fault.MSName,                          5U, row_idx,3,CellValues.String);
            // The column headed ATA is filled from the MS record's FIMCode. It is left null when
            // no MS record is attached.
            writer.AddCell(fault.Fault.MS?.FIMCode,                     6U, row_idx,3,CellValues.String);
            writer.AddCell($"{fault.Fault.FaultID}",                    7U, row_idx,3,CellValues.String);
            // All FIM strings of the fault go into one cell, separated by newlines. It is empty
            // when Info is null.
            writer.AddCell(string.Join("\n", fault.Fault.Info?.FIMs.Select(r=>r.FIMStr) ?? []), 8U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Fault.TroubleShutingText,              9U, row_idx,3,CellValues.String);
            writer.AddCell(fault.Fault.FlightPhase.ToString(),          10U, row_idx,3,CellValues.String);
            if (export_flight_count)
                writer.AddCell(fault.Fault.Occurrence.ToString(),       11U, row_idx,3,CellValues.String);
            // After the loop, row_idx points one past the last data row. Two faults fill rows 2
            // and 3 and leave row_idx at 4.
            row_idx++;
        }
        // Filter from the header in row 1 to row_idx−1. With no faults, this is row 1 alone.
        writer.SetFilter(1, (uint)(export_flight_count?11:10), row: 1, pos: (row_idx-1));
    }
    
    /// <summary>
    /// Same layout as the fault sheet but with eight fixed columns. CAS ID and title take the place
    /// of the system, FIM and fault text columns.
    /// </summary>
    private static void WriteCases (EasyWriter writer, AcarsMessageTypeEnum type, IEnumerable<CASComplexInfo> cases)
    {
        var sheet_name = $"{type} CAS";
        writer.AddNewSheet(sheet_name);

        writer.SetGrouping();

        // Columns 1–6 are 15 wide, the title column 7 is 40, and flight phase column 8 is 15.
        var widths = new
            List<WidthOpenXmlEx>
            {
                new(1,  6, 15),
                new(7,  7, 40),
                new(8,  8, 15)
            };
        writer.SetWidth(widths);

        var row_idx = 1U;
        writer.AddRow(row_idx);

        writer.AddCell(Resources.str_Date,        1U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_Time,        2U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FlightNumber,3U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.AircraftNumber,  4U, row_idx, 2, CellValues.String);
        writer.AddCell("ATA",                     5U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FaultID,     6U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FaultText,   7U, row_idx, 2, CellValues.String);
        writer.AddCell(Resources.str_FlightPhase, 8U, row_idx, 2, CellValues.String);

        row_idx++;
        foreach (var case_ in cases)
        {
            writer.AddRow(row_idx);
            writer.AddCell(case_.Time.ToString("d"),    1U, row_idx,3,CellValues.String);
            writer.AddCell(case_.Time.ToString("T"),    2U, row_idx,3,CellValues.String);
            writer.AddCell(case_.Header.FlightNo,       3U, row_idx,3,CellValues.String);
            writer.AddCell(case_.Header.RegistrationNo, 4U, row_idx,3,CellValues.String);
            writer.AddCell(case_.ATA,                   5U, row_idx,3,CellValues.String);
            writer.AddCell(case_.CasID,                 6U, row_idx,3,CellValues.String);
            writer.AddCell(case_.Title,                 7U, row_idx,3,CellValues.String);
            writer.AddCell(case_.FlightPhase.ToString(),8U, row_idx,3,CellValues.String);
            row_idx++;
        }
        // Filters all eight columns from the header down to the last CAS row, or the header alone
        // when there are none.
        writer.SetFilter(1,8, row:1, pos:(row_idx-1));
    }
    #endregion
}
