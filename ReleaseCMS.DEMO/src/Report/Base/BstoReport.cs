/*
 * Exports fault, CAS and combined CAS/fault data to an Excel workbook with up to three worksheets,
 * writing rows one at a time through the forward-only OpenXmlWriter. Four commands build a file
 * name and call the async GetReport, then show a pop-up when it succeeds. The typed GetReport
 * overloads wrap their input in a BstoReportModel and reach the same async method, which can show
 * a progress bar with cancellation before calling the private synchronous writer. That writer adds
 * a styles part, then adds a sheet for each non-null collection, sets column widths, streams
 * header and data rows through the WriteFaults, WriteCas and WriteCasFaults families, and ends
 * with the filter and merged ranges. Every row writer takes the current 1-based row number,
 * returns the next free one, and hands back the merge ranges it created.
 */
using System.Threading;
using System.Windows.Input;


using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Fault.Range;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.ViewModels.CasFault;

using FendeVel.Export;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Report.Base
{
    /// <summary>
    /// Declares no fields besides the four command properties; the writer, row counter and merge
    /// lists of a report live only in locals and parameters of one GetReport call, so reports never
    /// share state.
    /// </summary>
    public class BstoReport : ReportBase
    {
        /// <summary>
        /// Writes only the filtered faults to a "Faults" sheet; the command parameter decides
        /// whether each fault is followed by its task blocks.
        /// </summary>
        public ICommand GenerateFaultReportCommand { get; }

        /// <summary>
        /// Only a parameter of true enables task blocks; null and false both disable them.
        /// </summary>
        private async void OnGenerateFaultReportCommandExecuted(bool? ViewTask)
        {
            // The name combines a fixed prefix with the model's last used script file; when
            // CreateFileName yields false, nothing is written.
            if (!CreateFileName($"Faults - {BSTO.Model.LastUsedScriptFIle}", out var FilePath, true))
                return;

            // If the faults model is absent, the collection passed is null and the workbook gets
            // no Faults sheet. The pop-up appears only when GetReport returns true, which happens
            // only when writing finished without cancellation or an exception.
            if (await GetReport(FilePath, BSTO.Model.FaultsModel?.FiltredFaults, ViewTask == true, true))
                ShowReportPopUpMessage(FilePath);
        }

        /// <summary>
        /// Writes the filtered CAS list to a "Cas" sheet; the parameter decides whether each CAS
        /// row carries its maximum range level and is followed by its ranged faults.
        /// </summary>
        public ICommand GenerateCasReportCommand { get; }

        private async void OnGenerateCasReportCommandExecuted(bool? RangeCas)
        {
            if (!CreateFileName($"CAS - {BSTO.Model.LastUsedScriptFIle}", out var FilePath, true))
                return;

            // WriteTask has no effect on a CAS-only model: the Cas sheet never reads it, and the
            // nested fault tables written by WriteCasData always include tasks.
            if (await GetReport(FilePath, BSTO.Model.CasModel?.FiltredCAS, WriteTask: true, RangeCas: RangeCas == true, Notifi: true))
                ShowReportPopUpMessage(FilePath);
        }

        /// <summary>
        /// Writes the combined CAS and fault list to a "CasFaults" sheet.
        /// </summary>
        public ICommand GenerateCasFaultReportCommand { get; }

        private async void OnGenerateCasFaultReportCommandExecuted(bool? ViewTask)
        {
            if (!CreateFileName($"CasFault - {BSTO.Model.LastUsedScriptFIle}", out var FilePath, true))
                return;

            // WriteTask and RangeCas are both passed as true. Faults therefore get their task
            // blocks, and CAS entries with ranged faults get nested fault tables.
            if (await GetReport(FilePath, BSTO.Model.CASFault, true, true, true))
                ShowReportPopUpMessage(FilePath);
        }

        /// <summary>
        /// Writes all three sheets from the current model into one workbook.
        /// </summary>
        public ICommand GetBstoReportCommand { get; }

        private async void OnGetBstoReportCommandExecuted(bool? IncludeSubData)
        {
            if (!CreateFileName($"BSTO - {BSTO.Model.LastUsedScriptFIle}", out var FilePath, true))
                return;

            // One flag drives both options. True adds task blocks under faults and range data
            // under CAS entries; null or false writes only the bare rows.
            if (await GetReport(FilePath, BSTO.Model, IncludeSubData == true, IncludeSubData == true, true))
                ShowReportPopUpMessage(FilePath);
        }

        /// <summary>
        /// Wires each command to its handler; every command takes a nullable bool parameter.
        /// </summary>
        public BstoReport()
        {
            GenerateCasFaultReportCommand = new LambdaCommand<bool?>(OnGenerateCasFaultReportCommandExecuted);
            GenerateCasReportCommand = new LambdaCommand<bool?>(OnGenerateCasReportCommandExecuted);
            GenerateFaultReportCommand = new LambdaCommand<bool?>(OnGenerateFaultReportCommandExecuted);
            GetBstoReportCommand = new LambdaCommand<bool?>(OnGetBstoReportCommandExecuted);
        }

        /// <summary>
        /// Async entry point shared by all public overloads. With Notifi false it writes on the
        /// calling thread with no progress bar and no catching, so any exception ends up in the
        /// returned task. With Notifi true it shows a progress bar, supports cancellation, and
        /// reports any failure through Notifier, returning false.
        /// </summary>
        public async Task<bool> GetReport(
            string FileName, 
            BstoReportModel Model, 
            bool WriteTask, 
            bool RangeCas, 
            bool Notifi)
        {
            // This path has no progress reporter and no cancellation token, so the writers run to
            // completion unless they throw.
            if (!Notifi)
                return GetReport(FileName, Model, WriteTask, RangeCas);

            // Yields before the long synchronous write, so the caller regains control here instead
            // of blocking until the whole file is built.
            await Task.Yield().ConfigureAwait(false);

            // The progress bar is disposed when the method exits by any path, including both catch
            // blocks. Its Cancel token is the one the writers poll between rows.
            using var Progress = Notifier.ShowProgressBar("Get report");

            try
            {
                // The private overload's result is discarded because it returns true whenever it
                // does not throw.
                GetReport(
                    FileName,
                    Model,
                    WriteTask: WriteTask,
                    RangeCas: RangeCas,
                    Progress: Progress,
                    Cancel: Progress.Cancel);

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation surfaces from ThrowIfCancellationRequested inside the writers,
                // between rows. By the time this handler runs, the document opened by the writer
                // has already been disposed by its using declaration.
                Notifier.Show("Operation was cancelled", NotifyType.Warning, "Сancellation", TimeSpan.FromSeconds(5));
                return false;
            }
            catch (Exception e)
            {
                // Any other failure, such as an I/O error while creating the file, is shown to the
                // user and reported as false instead of being rethrown.
                Notifier.Show(e);
                return false;
            }
        }

        /// <summary>Формирование отчёта</summary>
        /// <param name="FileName">Полный путь к файлу, в котором формируется отчёт</param>
        /// <param name="Model">Данные отчёта (Отказы, Отказы по диапазонам, CAS-отказы)</param>
        /// <param name="WriteTask">Включить в отчёт данные о Task</param>
        /// <param name="RangeCas">Если <see langword="true"/>, CAS-отказы рассматриваются как диапазоны, в противном случае - как обычные отказы</param>
        /// <param name="Progress">Реализация прогресса выполнения операции</param>
        /// <param name="Cancel">Маркер отмены операции</param>
        /// <returns><see langword="true"/> в случае успешного создания файла, в противном случае - <see langword="false"/></returns>
        private bool GetReport(
            string FileName,
            BstoReportModel Model,
            bool WriteTask,
            bool RangeCas,
            IProgress<(double? percent, string? title, string? msg, bool? visible)>? Progress = null,
            CancellationToken Cancel = default)
        {
            // Checked before the document is created, so a cancellation requested beforehand
            // leaves no new file.
            Cancel.ThrowIfCancellationRequested();
            // The percent is null at this stage; the per-row reports from the writers fill it in
            // later.
            Progress?.Report((percent: null, title: "Запись в файл", msg: null, visible: true));

            // Each source is materialised once. A null source skips its sheet entirely, while an
            // empty one still produces a sheet holding only its header row.
            var faults = Model.Faults?.ToArray();
            var cases = Model.CAS?.ToArray();
            var cas_faults = Model.CasFaults?.ToArray();

            // OpenXML row numbers start at 1. This value is passed by value to every writer and
            // never reassigned here, so each sheet starts at row 1 and the filter calls below
            // still point at the header row.
            var row_index = 1U;
            var first_column_index = 1;
            // The using declaration disposes the document on return and also when an exception
            // unwinds, which closes the package.
            using var document = SpreadsheetDocument.Create(FileName, SpreadsheetDocumentType.Workbook);
            var workbookpart = document.AddWorkbookPart();

            // One helper instance serves every sheet. It generates the stylesheet and supplies the
            // merge ranges and row attributes that the writer extensions use.
            var helper = new OpenXmlWriterHelper();

            //Применение CustomStye
            var sp = workbookpart.AddNewPart<WorkbookStylesPart>();
            // The numeric style indices used by every writer below, such as 9 and 26 to 30, refer
            // to entries of this generated stylesheet.
            sp.Stylesheet = helper.GenerateStyleSheet();
            sp.Stylesheet.Save();

            workbookpart.Workbook = new Workbook();

            // Each sheet is written at most once, so the fixed SheetId values 1 to 3 never
            // collide.
            var sheets = workbookpart.Workbook.AppendChild(new Sheets());

            // Plain faults carry no range data, so this sheet has no Range column and uses 23
            // columns.
            if (faults is not null)
            {
                Progress?.Report((percent: null, title: "Создание таблицы Faults", msg: "Формирование файла", visible: true));

                var SheetName = "Faults";
                var worksheet_part_faults = workbookpart.AddNewPart<WorksheetPart>();

                // Id links the sheet entry to its worksheet part through the relationship id;
                // SheetId and Name must be unique within the workbook.
                var sheet1 = new Sheet
                {
                    Id = workbookpart.GetIdOfPart(worksheet_part_faults),
                    SheetId = 1,
                    Name = SheetName,
                };

                sheets.Append(sheet1);

                // Merge ranges are collected while writing because mergeCells follows sheetData in
                // the worksheet schema, and the forward-only writer cannot go back to insert them.
                var MergedCells = new List<MergeCell>();
                // Elements must go out in schema order: worksheet start, grouping and column
                // settings, sheetData with its rows, then filter and merge list, then worksheet
                // end.
                using (var writer = OpenXmlWriter.Create(worksheet_part_faults))
                {
                    writer.WriteStartElement(new Worksheet());
                    writer.SetGrouping();

                    // Each entry is an inclusive column range with its width. For example, (14,
                    // 14, 40) widens only column 14, which holds the fault text in the plain-fault
                    // layout.
                    var column_widths = new List<(uint first_column, uint last_column, double width)>
                    {
                        (1, 2, 7),
                        (3, 3, 11),
                        (4, 12, 9.5),
                        (13, 13, 17),
                        (14, 14, 40),
                        (15, 16, 15),
                        (18, 18, 15),
                        (19, 19, 10),
                        (20, 20, 15),
                        (21, 21, 10),
                        (22, 22, 15),
                        (23, 23, 10),
                    };
                    writer.SetWidth(column_widths);
                    //Запись данных

                    writer.WriteStartElement(new SheetData());
                    // The returned next-row number is not kept because nothing else goes on this
                    // sheet. The null ranged list selects the plain-fault path, and
                    // FaultsHeaderStyle 26 replaces the method's default of 1.
                    WriteFaults(
                        writer,
                        helper,
                        first_column_index,
                        row_index,
                        faults,
                        null,
                        out var _MergedCells,
                        WriteTask,
                        FaultsHeaderStyle: 26,
                        Progress: Progress,
                        Cancel: Cancel);
                    MergedCells.AddRange(_MergedCells);
                    // Closes sheetData; the filter and merges written next belong to the worksheet
                    // element.
                    writer.WriteEndElement();

                    // Filter across columns 1 to 23 on header row 1, matching the plain fault
                    // header.
                    writer.SetFilter(helper, SheetName, 1, 23, row_index, row_index);

                    // The mergeCells element is written only when there is at least one range.
                    if (MergedCells.Count > 0)
                        writer.SetMergedList(MergedCells);

                    writer.WriteEndElement();//Worksheet/End

                    writer.Close();
                }
            }

            // On this sheet, when RangeCas is set, every CAS row gains a leading Max Range column
            // and may be followed by nested fault tables.
            if (cases is not null)
            {
                Progress?.Report((percent: null, title: "Создание таблицы CAS", msg: null, visible: true));

                var SheetName = "Cas";

                var worksheet_part = workbookpart.AddNewPart<WorksheetPart>();
                // SheetId 2 is used even when the Faults sheet was skipped; ids only need to be
                // unique, not consecutive.
                var sheet2 = new Sheet
                {
                    Id = workbookpart.GetIdOfPart(worksheet_part),
                    SheetId = 2,
                    Name = SheetName,
                };

                sheets.Append(sheet2);

                var MergedCells = new List<MergeCell>();

                using (var writer = OpenXmlWriter.Create(worksheet_part))
                {
                    writer.WriteStartElement(new Worksheet());
                    writer.SetGrouping();

                    // These widths stay the same whether or not the Max Range column is present.
                    var column_widths = new List<(uint first_column, uint last_column, double width)>
                    {
                        (1, 2, 9),
                        (3, 3, 11),
                        (4, 13, 9.5),
                        (14, 14, 17),
                        (15, 15, 40),
                        (16, 17, 15),
                        (18, 18, 7),
                        (19, 21, 15),
                    };
                    writer.SetWidth(column_widths);

                    //Запись данных

                    writer.WriteStartElement(new SheetData());
                    
                    Progress?.Report((percent: null, title: "Создание таблицы Faults", msg: "Формирование файла", visible: true));
                    
                    // WriteRangeData receives RangeCas, and CasHeaderStyleIndex 26 replaces the
                    // default of 5; all other styles keep WriteCas's defaults.
                    WriteCas(writer, helper, first_column_index, row_index, cases, out var _MergedCells, RangeCas, CasHeaderStyleIndex: 26, Progress: Progress, Cancel: Cancel);
                    MergedCells.AddRange(_MergedCells);
                    writer.WriteEndElement();

                    // The filter covers the CAS header row: 20 columns, 21 with the range column.
                    writer.SetFilter(helper, SheetName, 1, RangeCas ? 21 : 20, row_index, row_index);

                    if (MergedCells.Count > 0)
                        writer.SetMergedList(MergedCells);

                    writer.WriteEndElement();//Worksheet/End

                    writer.Close();
                }
            }

            // This sheet's writer uses a using declaration instead of a block, so it is disposed
            // when the method ends, after Close has already run.
            if (cas_faults is not null)
            {
                Progress?.Report((percent: null, title: "Создание таблицы CasFaults", msg: null, visible: true));

                var SheetName = "CasFaults";
                var worksheet_part = workbookpart.AddNewPart<WorksheetPart>();
                sheets.Append(new Sheet { Id = workbookpart.GetIdOfPart(worksheet_part), SheetId = 3, Name = SheetName });

                using var writer = OpenXmlWriter.Create(worksheet_part);
                writer.WriteStartElement(new Worksheet());
                writer.SetGrouping();
                // Three width ranges cover the 11-column layout: type and number at 7, date
                // through fault ID at 11, and fault text at 40.
                writer.SetWidth([(1, 2, 7), (3, 10, 11), (11, 11, 40)]);
                writer.WriteStartElement(new SheetData());
                // Unlike the other two sheets, this one receives both WriteTask and RangeCas,
                // because it mixes faults and CAS entries.
                WriteCasFaults(writer, helper, first_column_index, row_index, cas_faults, out var MergedCells, WriteTask, RangeCas, Progress: Progress, Cancel: Cancel);
                writer.WriteEndElement();
                // Filter across the 11 header columns of row 1.
                writer.SetFilter(helper, SheetName, 1, 11, row_index, row_index);
                if (MergedCells.Count > 0)
                    writer.SetMergedList(MergedCells);
                writer.WriteEndElement();//Worksheet/End
                writer.Close();
            }

            // Reached only when nothing threw, so this method never returns false; callers treat
            // an exception as the failure case.
            return true;
        }

        /// <summary>
        /// The single-item overloads wrap their argument in a one-element array. Fault overloads
        /// pass RangeCas as false because plain fault sheets have no range data.
        /// </summary>
        public Task<bool> GetReport(string FileName, FaultComplexInfo Fault, bool WriteTask, bool Notifi) => GetReport(FileName, new BstoReportModel { Faults = new[] { Fault } }, WriteTask, false, Notifi);

        public Task<bool> GetReport(string FileName, IEnumerable<FaultComplexInfo> Faults, bool WriteTask, bool Notifi) => GetReport(FileName, new BstoReportModel { Faults = Faults }, WriteTask, false, Notifi);

        /// <summary>
        /// CAS overloads forward RangeCas, which controls the Max Range column and the nested
        /// ranged faults.
        /// </summary>
        public Task<bool> GetReport(string FileName, CASComplexInfo CAS, bool WriteTask, bool RangeCas, bool Notifi) => GetReport(FileName, new BstoReportModel { CAS = new[] { CAS } }, WriteTask, RangeCas, Notifi);

        public Task<bool> GetReport(string FileName, IEnumerable<CASComplexInfo> CAS, bool WriteTask, bool RangeCas, bool Notifi) => GetReport(FileName, new BstoReportModel { CAS = CAS }, WriteTask, RangeCas, Notifi);

        /// <summary>
        /// For CAS/fault items, both WriteTask and RangeCas take effect.
        /// </summary>
        public Task<bool> GetReport(string FileName, CASFaultViewModel CASFault, bool WriteTask, bool RangeCas, bool Notifi) => GetReport(FileName, new BstoReportModel { CasFaults = new[] { CASFault } }, WriteTask, RangeCas, Notifi);

        public Task<bool> GetReport(string FileName, IEnumerable<CASFaultViewModel> CasFaults, bool WriteTask, bool RangeCas, bool Notifi) => GetReport(FileName, new BstoReportModel { CasFaults = CasFaults }, WriteTask, RangeCas, Notifi);

        /// <summary>
        /// Builds a model holding all three collections. Any collection that comes out null, for
        /// example through a missing sub-model via ?., drops its sheet.
        /// </summary>
        public Task<bool> GetReport(string FileName, BSTO Model, bool WriteTask, bool RangeCas, bool Notifi) => GetReport(FileName, new BstoReportModel
        {
            CAS = Model.CasModel?.FiltredCAS,
            Faults = Model.FaultsModel?.FiltredFaults,
            CasFaults = Model.CASFault,
        }, WriteTask, RangeCas, Notifi);

        /// <summary>
        /// Writes one header row, then one row block per fault, and returns the first unused row. A
        /// non-null RangedFaults takes precedence and faults is then ignored; the header and rows
        /// gain a Range column and a conditions row. Callers override the style defaults: the
        /// Faults sheet uses header style 26 and CAS range blocks use 28.
        /// </summary>
        private uint WriteFaults(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            IEnumerable<FaultComplexInfo>? faults,
            IEnumerable<FaultRange>? RangedFaults,
            out List<MergeCell> MergedCells,
            bool WriteTask = true,
            uint FaultsHeaderStyle = 1,
            uint FaultCellStyleIndex = 9,
            uint TaskHeaderStyleIndex = 26,
            uint TaskDataStyleIndex = 9,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9,
            IProgress<(double? percent, string? title, string? msg, bool? visible)>? Progress = null,
            CancellationToken Cancel = default)
        {
            MergedCells = new();
            // With both lists null, nothing is written, not even the header, and row_index comes
            // back unchanged.
            if (faults is null && RangedFaults is null)
                return row_index;

            //Шапка
            row_index = WriteFaultHeader(writer, helper, first_column_index, row_index, FaultsHeaderStyle, RangedFaults is not null);

            if (RangedFaults is not null)
            {
                // Materialised so the count is known for progress. The percent uses integer
                // arithmetic, for example 3 * 100 / 8 = 37, and the division only runs inside the
                // loop, so an empty list never divides by zero.
                var faults__ = RangedFaults.ToArray();
                var WriteIteration = 0;
                var WriteCount = faults__.Length;
                foreach (var fault in faults__)
                {
                    // Cancellation is checked once per fault, so a fault's whole block, tasks
                    // included, is finished before the next check.
                    Cancel.ThrowIfCancellationRequested();
                    Progress?.Report((percent: WriteIteration * 100 / WriteCount, null, null, visible: true));
                    //Строка с данными
                    row_index = WriteFaultData(writer, helper, first_column_index, row_index, out var _MergedCells, WriteTask, RangeFault: fault, FaultCellStyleIndex: FaultCellStyleIndex, TaskHeaderStyleIndex: TaskHeaderStyleIndex, TaskDataStyleIndex: TaskDataStyleIndex, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex);
                    MergedCells.AddRange(_MergedCells);
                    WriteIteration++;
                }
            }
            else
            {
                // faults cannot be null here, because the early return already handled the case
                // where both lists were null.
                var faults_ = faults!.ToArray();
                var WriteIteration = 0;
                var WriteCount = faults_.Length;
                foreach (var fault in faults_)
                {
                    Cancel.ThrowIfCancellationRequested();
                    Progress?.Report((percent: WriteIteration * 100 / WriteCount, null, null, visible: true));
                    //Строка с данными
                    row_index = WriteFaultData(writer, helper, first_column_index, row_index, out var _MergedCells, WriteTask, fault, FaultCellStyleIndex: FaultCellStyleIndex, TaskHeaderStyleIndex: TaskHeaderStyleIndex, TaskDataStyleIndex: TaskDataStyleIndex, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex);
                    MergedCells.AddRange(_MergedCells);
                    WriteIteration++;
                }
            }
            return row_index;
        }

        //Шапка
        private static uint WriteFaultHeader(OpenXmlWriter writer, OpenXmlWriterHelper helper, int first_column_index, uint row_index, uint StyleIndex = 28, bool IsRange = false)
        {
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(IsRange ? 1 : 0, row_index));

            if (IsRange)
                writer.Add(helper, "Range", first_column_index++, row_index, StyleIndex);//Condition Range

            writer.Add(helper, "#", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Leg Id", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Дата", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Время", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Flight No", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Начало", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Конец", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "А/п взлёта", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "А/п посадки", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Система", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "АТА", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "ID Отказа", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "FIM", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Текст отказа", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Состояние", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Фаза полёта", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Кол-во", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Источник 1", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "АТА Источник 1 ", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Источник 2", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "АТА Источник 2", first_column_index++, row_index, StyleIndex);
            writer.Add(helper, "Источник 3", first_column_index++, row_index, StyleIndex);
            // The last label uses the column without incrementing because nothing follows it in
            // the row.
            writer.Add(helper, "АТА Источник 3", first_column_index, row_index, StyleIndex);
            writer.WriteEndElement();
            row_index++;
            return row_index;
        }

        /// <summary>
        /// Writes the row block for one fault and returns the first row after it. A ranged fault
        /// gets a Range cell and a conditions row, and each task adds a header row plus six rows
        /// when WriteTask is set. Example: a ranged fault with two tasks starting at row 5 uses
        /// rows 5 and 6, then 7 to 13 and 14 to 20, and returns 21.
        /// </summary>
        private uint WriteFaultData(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            out List<MergeCell> MergedCells,
            bool WriteTask = true,
            FaultComplexInfo? fault = null,
            FaultRange? RangeFault = null,
            uint FaultCellStyleIndex = 9,
            uint TaskHeaderStyleIndex = 26,
            uint TaskDataStyleIndex = 9,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9)
        {
            MergedCells = new();
            if (fault is null && RangeFault is null)
                return row_index;
            // RangeFault wins when both are given. If its Fault is null, nothing is written and
            // row_index is returned unchanged.
            var current_fault = RangeFault?.Fault ?? fault;
            if (current_fault is null)
                return row_index;

            var column_index = first_column_index;
            // Plain fault rows sit at level 0 and ranged ones at level 1, nesting them under the
            // CAS row that owns the range.
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(RangeFault is null ? 0 : 1, row_index));
            if (RangeFault is not null)
            {
                // Uses the same mapping as the CAS Max Range cell: 0 and 1 share 30, while 2, 3
                // and 4 map to 27, 28 and 26. Any other value, such as 7 or a negative number,
                // falls to 29.
                var style_id = RangeFault.Range switch
                {
                    0 => 30U,
                    1 => 30U,
                    2 => 27U,
                    3 => 28U,
                    4 => 26U,
                    _ => 29U
                };
                // Unlike the CAS Max Range cell, the number is written even when the range is 0.
                writer.Add(helper, $"{RangeFault.Range}", column_index++, row_index, style_id, CellValues.Number);
            }

            // The cells below follow the order of the labels in WriteFaultHeader, one column each.
            // Optional parts fall back to empty strings through ??, so a missing MS, Info or
            // origin still occupies its column.
            writer.Add(helper, $"{current_fault.Fault.ID}", column_index++, row_index, FaultCellStyleIndex, CellValues.Number);
            writer.Add(helper, $"{current_fault.Fault.HeaderID}", column_index++, row_index, FaultCellStyleIndex, CellValues.Number);
            writer.Add(helper, current_fault.Fault.Time.Date.ToString("yy.MM.dd"), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.Time.ToString("HH:mm:ss"), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Header.FlightNo, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Header.StartTime.ToString("HH:mm:ss"), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Header.EndTime.ToString("HH:mm:ss"), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Header.Departure, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Header.Destination, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.MSName ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.MS?.FIMCode ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, $"{current_fault.Fault.FaultID}", column_index++, row_index, FaultCellStyleIndex, CellValues.Number);
            writer.Add(helper, current_fault.Fault.Info?.FimsSeparatedRows ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.TroubleShutingText, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.FaultState.ToString(), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Fault.FlightPhase.ToString(), column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, $"{current_fault.Fault.Occurrence}", column_index++, row_index, FaultCellStyleIndex, CellValues.Number);
            writer.Add(helper, current_fault.Origin1ST?.Name ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Origin1ST?.ATA ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Origin2ND?.Name ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Origin2ND?.ATA ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Origin3RT?.Name ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.Add(helper, current_fault.Origin3RT?.ATA ?? string.Empty, column_index++, row_index, FaultCellStyleIndex);
            writer.WriteEndElement();
            row_index++;

            // The conditions row starts two columns in, at column 3 when first_column_index is 1,
            // leaving the Range and number columns blank. It holds six label/flag pairs shown as +
            // or -, ending at column 15.
            var column_distance = first_column_index + 2;
            if (RangeFault is not null)
            {
                // Uses the same level as the ranged fault row above it.
                writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(1, row_index));
                writer.Add(helper, "Условия:", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Время", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.Time ? "+" : "-", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Система", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.AtaEquals ? "+" : "-", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Полёты", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.FoundInOtherFlyghts ? "+" : "-", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Источник", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.OriginByAta ? "+" : "-", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Логика", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.ActualLogic ? "+" : "-", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, "Практика", column_distance++, row_index, FaultCellStyleIndex);
                writer.Add(helper, RangeFault.IsInBestPractice ? "+" : "-", column_distance, row_index, FaultCellStyleIndex);
                writer.WriteEndElement();
                row_index++;
            }

            // Without tasks, the block ends after the fault row, plus the conditions row for a
            // ranged fault.
            if (!WriteTask)
                return row_index;

            // Each task writes its own header row, so a fault with n tasks adds 7 × n rows; task
            // rows sit one level deeper than their fault.
            foreach (var task in current_fault.Tasks)
            {
                //Строка с заголовками

                row_index = WriteFaultTaskHeaderRow(writer, helper, first_column_index, row_index, out var MergedHeaderCells, TaskHeaderStyleIndex: TaskHeaderStyleIndex, IsRange: RangeFault is not null);
                MergedCells.AddRange(MergedHeaderCells);

                row_index = WriteFaultTaskData(writer, helper, first_column_index, row_index, task, out var MergedTaskCells, TaskHeaderStyleIndex: TaskHeaderStyleIndex, TaskDataStyleIndex: TaskDataStyleIndex, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: RangeFault is not null);
                MergedCells.AddRange(MergedTaskCells);
            }
            return row_index;
        }

        /// <summary>
        /// Writes the header and a row for each CAS or fault of the combined list, in its order (the
        /// columns of CASFaultViewModel). As on the other two sheets, a CAS is followed by its ranged
        /// faults when RangeCas is set, and a fault by its tasks when WriteTask is set.
        /// </summary>
        private uint WriteCasFaults(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            CASFaultViewModel[] Items,
            out List<MergeCell> MergedCells,
            bool WriteTask,
            bool RangeCas,
            uint HeaderStyleIndex = 26,
            uint DataStyleIndex = 9,
            IProgress<(double? percent, string? title, string? msg, bool? visible)>? Progress = null,
            CancellationToken Cancel = default)
        {
            MergedCells = new();
            // This header row has no level attributes, unlike the Faults sheet, and spans 11
            // columns starting at first_column_index.
            writer.WriteStartElement(new Row { RowIndex = row_index });
            var column_index = first_column_index;
            foreach (var header in new[] { "Тип", "#", "Дата", "Время", "Leg Id", "Flight No", "А/п взлёта", "А/п посадки", "АТА", "ID Отказа", "Текст отказа" })
                writer.Add(helper, header, column_index++, row_index, HeaderStyleIndex);
            writer.WriteEndElement();
            row_index++;

            for (var i = 0; i < Items.Length; i++)
            {
                Cancel.ThrowIfCancellationRequested();
                // Integer percent; Items.Length is at least 1 inside the loop, so there is no
                // division by zero.
                Progress?.Report((percent: i * 100 / Items.Length, null, null, visible: true));
                var item = Items[i];
                writer.WriteStartElement(new Row { RowIndex = row_index });
                column_index = first_column_index;
                // Cells follow the header order; ID, LegID and FaultID are written as number cells
                // and the rest as text.
                writer.Add(helper, item.ItemType, column_index++, row_index, DataStyleIndex);
                writer.Add(helper, $"{item.ID}", column_index++, row_index, DataStyleIndex, CellValues.Number);
                writer.Add(helper, item.Time.Date.ToString("yy.MM.dd"), column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.Time.ToString("HH:mm:ss"), column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.LegID, column_index++, row_index, DataStyleIndex, CellValues.Number);
                writer.Add(helper, item.TailNumber, column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.Takeoff, column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.Landing, column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.ATA, column_index++, row_index, DataStyleIndex);
                writer.Add(helper, item.FaultID, column_index++, row_index, DataStyleIndex, CellValues.Number);
                writer.Add(helper, item.FailText, column_index, row_index, DataStyleIndex);
                writer.WriteEndElement();
                row_index++;

                // Range data comes first: a CAS with at least one ranged fault gets a nested
                // table, and nothing else is added for CAS entries. Faults get task blocks only
                // when WriteTask is set. Any other entry gets just its own row.
                if (RangeCas && item.Item is CASComplexInfo { RangeCasFaults.Count: > 0 } cas)
                {
                    // Called without progress or a token, so only the outer loop reports and
                    // checks cancellation. The nested table uses the wider ranged-fault layout
                    // with its own header, and its tasks are always included.
                    row_index = WriteFaults(writer, helper, first_column_index, row_index, null, cas.RangeCasFaults, out var MergedFaultCells, true, FaultsHeaderStyle: 28);
                    MergedCells.AddRange(MergedFaultCells);
                }
                else if (WriteTask && item.Item is FaultComplexInfo fault)
                    foreach (var task in fault.Tasks)
                    {
                        // Default styles and IsRange false are used, so these task rows sit at
                        // level 1.
                        row_index = WriteFaultTaskHeaderRow(writer, helper, first_column_index, row_index, out var MergedHeaderCells);
                        MergedCells.AddRange(MergedHeaderCells);
                        row_index = WriteFaultTaskData(writer, helper, first_column_index, row_index, task, out var MergedTaskCells);
                        MergedCells.AddRange(MergedTaskCells);
                    }
            }
            return row_index;
        }

        #region Task
        /// <summary>
        /// Writes the header row of one task block and returns row_index + 1; rows are at level 2
        /// under ranges and 1 otherwise. With c = first_column_index = 1: Task spans 1–2, four
        /// single columns follow, Algorithm spans 7–10, FDE is 11, FIM Task spans 12–13, then fault
        /// text 14, Test 15, Test link 16–17 and FIM ref 18–20. WriteFaultTaskData uses the same
        /// layout.
        /// </summary>
        private static uint WriteFaultTaskHeaderRow(OpenXmlWriter writer, OpenXmlWriterHelper helper, int first_column_index, uint row_index, out List<MergeCell> MergedCells, uint TaskHeaderStyleIndex = 26, bool IsRange = false)
        {
            MergedCells = new();
            var column_index = first_column_index;
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(IsRange ? 2 : 1, row_index));
            // A merge can be registered before its cell is written, because every merge is emitted
            // only after sheetData is closed.
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1, row_index));
            writer.Add(helper, "Task", column_index, row_index, TaskHeaderStyleIndex);

            column_index += 2;

            writer.Add(helper, "Источник", column_index++, row_index, TaskHeaderStyleIndex);
            writer.Add(helper, "Код системы", column_index++, row_index, TaskHeaderStyleIndex);
            writer.Add(helper, "ACMS code", column_index++, row_index, TaskHeaderStyleIndex);
            writer.Add(helper, "Event name", column_index++, row_index, TaskHeaderStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 3, row_index));
            writer.Add(helper, "Algorithm", column_index, row_index, TaskHeaderStyleIndex);

            column_index += 4;

            writer.Add(helper, "FDE", column_index++, row_index, TaskHeaderStyleIndex);
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1, row_index));
            writer.Add(helper, "FIM Task", column_index, row_index, TaskHeaderStyleIndex);

            column_index += 2;

            writer.Add(helper, "Текст отказа", column_index++, row_index, TaskHeaderStyleIndex);
            writer.Add(helper, "Test", column_index++, row_index, TaskHeaderStyleIndex);
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1, row_index));
            writer.Add(helper, "Test link", column_index, row_index, TaskHeaderStyleIndex);

            column_index += 2;
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 2, row_index));
            writer.Add(helper, "FIM ref", column_index, row_index, TaskHeaderStyleIndex);

            writer.WriteEndElement();

            row_index++;

            return row_index;
        }

        /// <summary>
        /// Writes the six rows of one task and returns the row after them. The first row is a data
        /// row aligned with the task header columns; the next five hold the description on the left
        /// and the MMEL table on the right. The task-number cell spans columns c to c+1 across all
        /// six rows, for example rows 8 to 13 when called at row 8.
        /// </summary>
        private uint WriteFaultTaskData(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            ScheduledMaintenanceData Task,
            out List<MergeCell> MergedCells,
            uint TaskHeaderStyleIndex = 26,
            uint TaskDataStyleIndex = 9,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9,
            bool IsRange = false)
        {
            MergedCells = new();
            var column_index = first_column_index;
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(IsRange ? 2 : 1, row_index));
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1, row_index + 5));
            // If reading NumsFormatedRow throws, the exception is swallowed and the merged number
            // area gets no value; the rest of the task is still written.
            try
            {
                writer.Add(helper, Task.NumsFormatedRow, column_index, row_index, TaskDataStyleIndex);
            }
            catch (Exception)
            { }

            column_index += 2;

            // These cells match the header columns one for one, including the same multi-column
            // merges for Algorithm, FIM Task, Test link and FIM ref.
            writer.Add(helper, Task.Data.Cms.Source, column_index++, row_index, TaskDataStyleIndex);
            writer.Add(helper, Task.Data.Cms.SystemCode, column_index++, row_index, TaskDataStyleIndex);
            writer.Add(helper, Task.Data.Acms.Code, column_index++, row_index, TaskDataStyleIndex);
            writer.Add(helper, Task.Data.Acms.EventName, column_index++, row_index, TaskDataStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 3));
            writer.Add(helper, Task.Data.Acms.Algorithm, column_index, row_index, TaskDataStyleIndex);

            column_index += 4;


            writer.Add(helper, Task.Data.Fim.FDE, column_index++, row_index, TaskDataStyleIndex);
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, Task.Data.Fim.FIM_Task, column_index, row_index, TaskDataStyleIndex);

            column_index += 2;

            writer.Add(helper, Task.Data.Cms.TroubleshootingText, column_index++, row_index, TaskDataStyleIndex);
            writer.Add(helper, Task.Data.InteractiveTest.ToString(), column_index++, row_index, TaskDataStyleIndex);
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, Task.Data.InteractiveTestLink, column_index, row_index, TaskDataStyleIndex);

            column_index += 2;

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 2));
            writer.Add(helper, Task.Data.Fim.Fim_ref, column_index, row_index, TaskDataStyleIndex);
            writer.WriteEndElement();
            row_index++;
            // Column 3 is fixed here, which equals first_column_index + 2 for the value 1 that
            // every caller passes.
            column_index = 3;
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(IsRange ? 2 : 1, row_index));
            // Fills columns 1 and 2 of this row with empty cells; they lie under the task-number
            // merge from the row above.
            writer.PrintEmptyCells(helper, first_column_index, column_index - 1, row_index);

            // "Описание" spans five rows, this one and the four MMEL data rows. The description
            // text spans columns 4 to 10 over the same rows.
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index, row_index + 4));
            writer.Add(helper, "Описание", column_index++, row_index, TaskHeaderStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 6, row_index + 4));
            writer.Add(helper, Task.DescriptionsFormatedRow, column_index, row_index, TaskDataStyleIndex);

            // Column 11 is where WriteMmel starts. This Row element stays open, and WriteMmel
            // closes it after adding the MMEL header cells.
            column_index += 7;

            // first_column_index is passed as the base column for empty-cell padding, and
            // column_index as the MMEL start column.
            row_index = WriteMmel(writer, helper, first_column_index, column_index, row_index, Task.Data.Mmel, out var MergedMmelCells, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: IsRange);
            MergedCells.AddRange(MergedMmelCells);
            return row_index;
        }
        /// <summary>
        /// Continues the row its caller has left open, adds the MMEL header cells and closes it. It
        /// then writes four data rows, one per labelled MMEL source, and returns the row after the
        /// last one. Called at row r, it writes rows r+1 to r+4 and returns r+5; the MMEL label
        /// spans rows r to r+4 in its column.
        /// </summary>
        private uint WriteMmel(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int base_start_column,
            int first_column_index,
            uint row_index,
            MMEL Mmel,
            out List<MergeCell> MergedCells,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9,
            bool IsRange = false)
        {
            MergedCells = new();
            var column_index = first_column_index;
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index, row_index + 4));
            writer.Add(helper, "MMEL", column_index++, row_index, MmelDataStyleIndex);


            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, "Подтверждено", column_index, row_index, MmelHeaderStyleIndex);

            column_index += 2;

            writer.Add(helper, "Система", column_index++, row_index, MmelHeaderStyleIndex);
            writer.Add(helper, "Интервал", column_index++, row_index, MmelHeaderStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, "Количество установлено", column_index, row_index, MmelHeaderStyleIndex);

            column_index += 2;
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, "Количество необходимо", column_index, row_index, MmelHeaderStyleIndex);

            column_index += 2;
            writer.Add(helper, "Замечания и исключения", column_index, row_index, MmelHeaderStyleIndex);

            writer.WriteEndElement();

            // Data rows start one column right of the MMEL label, at column 12 when the label is
            // at 11, so their cells line up under the headers from "Подтверждено" onward.
            var data_start_column = first_column_index + 1;

            // The += 1 inside each argument advances the row before each call, so the four data
            // rows land on consecutive rows after the header row.
            MergedCells.AddRange(WriteMmelDataRow(writer, helper, "EASA", base_start_column, data_start_column, row_index += 1, Mmel.EASA_MMEL, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: IsRange));
            MergedCells.AddRange(WriteMmelDataRow(writer, helper, "IAC", base_start_column, data_start_column, row_index += 1, Mmel.IAC_MMEL, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: IsRange));
            MergedCells.AddRange(WriteMmelDataRow(writer, helper, "ФАВТ", base_start_column, data_start_column, row_index += 1, Mmel.FAVT_MMEL, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: IsRange));
            MergedCells.AddRange(WriteMmelDataRow(writer, helper, "MAK", base_start_column, data_start_column, row_index += 1, Mmel.MAK_MMEL, MmelHeaderStyleIndex: MmelHeaderStyleIndex, MmelDataStyleIndex: MmelDataStyleIndex, IsRange: IsRange));

            return row_index += 1;
        }
        /// <summary>
        /// Writes one MMEL data row and returns its merge ranges rather than a row number; the
        /// caller advances the rows. Empty cells pad from base_start_column up to the column before
        /// first_column_index, under the task-number, description and MMEL-label merges. With
        /// first_column_index 12, the row fills columns 12 to 20 like the MMEL header.
        /// </summary>
        private static IEnumerable<MergeCell> WriteMmelDataRow(OpenXmlWriter writer, OpenXmlWriterHelper helper, string ConfirmedBy, int base_start_column, int first_column_index, uint row_index, MMEL_info Mmel, uint MmelHeaderStyleIndex = 27, uint MmelDataStyleIndex = 9, bool IsRange = false)
        {
            var results = new List<MergeCell>();
            var column_index = first_column_index;
            writer.WriteStartElement(new Row { RowIndex = row_index }, helper.GetCollapsedAttributes(IsRange ? 2 : 1, row_index));
            writer.PrintEmptyCells(helper, base_start_column, column_index - 1, row_index);
            results.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, ConfirmedBy, column_index, row_index, MmelHeaderStyleIndex);
            // The second column of each two-column merge also gets an explicit empty cell, here
            // and after the installed and required counts.
            writer.PrintEmptyCells(helper, column_index + 1, column_index + 1, row_index);

            column_index += 2;

            writer.Add(helper, Mmel.ATA, column_index++, row_index, MmelDataStyleIndex);
            writer.Add(helper, Mmel.Interval, column_index++, row_index, MmelDataStyleIndex);
            results.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, Mmel.CountInstalled, column_index, row_index, MmelDataStyleIndex);
            writer.PrintEmptyCells(helper, column_index + 1, column_index + 1, row_index);
            column_index += 2;

            results.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, Mmel.CountRequiredForDeparture, column_index, row_index, MmelDataStyleIndex);
            writer.PrintEmptyCells(helper, column_index + 1, column_index + 1, row_index);
            column_index += 2;

            writer.Add(helper, Mmel.Remarks, column_index, row_index, MmelDataStyleIndex);
            writer.WriteEndElement();

            return results;
        }
        #endregion

        /// <summary>
        /// Writes the CAS header, then one block per CAS, and returns the first unused row. A null
        /// list writes nothing and returns row_index unchanged; an empty list writes only the
        /// header. WriteRangeData adds the Max Range column and lets each block include its ranged
        /// faults.
        /// </summary>
        private uint WriteCas(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            IEnumerable<CASComplexInfo>? Cases,
            out List<MergeCell> MergedCells,
            bool WriteRangeData = true,
            uint CasHeaderStyleIndex = 5,
            uint CasDataStyleIndex = 9,
            uint FaultHeaderStyleIndex = 28,
            uint FaultCellStyleIndex = 9,
            uint TaskHeaderStyleIndex = 26,
            uint TaskDataStyleIndex = 9,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9,
            IProgress<(double? percent, string? title, string? msg, bool? visible)>? Progress = null,
            CancellationToken Cancel = default)
        {
            MergedCells = new();
            if (Cases is null)
                return row_index;

            row_index = WriteCasHeader(writer, helper, out var MergedHeaderCells, WriteRangeData, first_column_index, row_index, CasHeaderStyleIndex);
            MergedCells.AddRange(MergedHeaderCells);

            var cases = Cases.ToArray();
            var WriteIteration = 0;
            var WriteCount = cases.Length;
            // Cancellation and progress are checked per CAS, with the same integer percent as in
            // WriteFaults. Nested fault tables get neither a token nor a reporter.
            foreach (var Cas in cases)
            {
                Cancel.ThrowIfCancellationRequested();
                Progress?.Report((percent: WriteIteration * 100 / WriteCount, null, null, visible: true));
                //Строка с данными
                row_index = WriteCasData(
                    writer,
                    helper,
                    first_column_index,
                     row_index,
                    Cas,
                    out var _MergedCells,
                    WriteRangeData,
                    CasDataStyleIndex: CasDataStyleIndex,
                    FaultHeaderStyleIndex: FaultHeaderStyleIndex,
                    FaultCellStyleIndex: FaultCellStyleIndex,
                    TaskHeaderStyleIndex: TaskHeaderStyleIndex,
                    TaskDataStyleIndex: TaskDataStyleIndex,
                    MmelHeaderStyleIndex: MmelHeaderStyleIndex,
                    MmelDataStyleIndex: MmelDataStyleIndex);

                MergedCells.AddRange(_MergedCells);
                WriteIteration++;
            }

            return row_index;
        }

        /// <summary>
        /// Writes the CAS header row, returns row_index + 1, and hands back its merge ranges. From
        /// column 1 with range data: Max Range 1, Leg to Flight No 2–5, Registration No 6–7,
        /// airports 8–9, АТА 10–11, fault text 12–18 and flight phase 19–21. Without the range
        /// column, everything moves one column left and ends at 20.
        /// </summary>
        private static uint WriteCasHeader(OpenXmlWriter writer, OpenXmlWriterHelper helper, out List<MergeCell> MergedCells, bool WriteRangeData, int first_column_index, uint row_index, uint StyleIndex = 28)
        {
            //Шапка
            writer.WriteStartElement(new Row { RowIndex = row_index });//Шапка - ROW

            var column_index = first_column_index;
            MergedCells = new();
            if (WriteRangeData)
                writer.Add(helper, "Max Range", column_index++, row_index, StyleIndex);//Шапка - Condtition: Range

            writer.Add(helper, "Leg", column_index++, row_index, StyleIndex);
            writer.Add(helper, "Дата", column_index++, row_index, StyleIndex);
            writer.Add(helper, "Время", column_index++, row_index, StyleIndex);
            writer.Add(helper, "Flight No", column_index++, row_index, StyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, "Registration No", column_index, row_index, StyleIndex);   //Шапка - Registration No(Объединён с другой)
            column_index += 2;


            writer.Add(helper, "А/п взлёта", column_index++, row_index, StyleIndex);
            writer.Add(helper, "А/п посадки", column_index++, row_index, StyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, "АТА", column_index, row_index, StyleIndex);

            column_index += 2;
            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 6));
            writer.Add(helper, "Текст отказа", column_index, row_index, StyleIndex);

            column_index += 7;

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 2));
            writer.Add(helper, "Фаза полёта", column_index, row_index, StyleIndex);

            column_index += 3;

            writer.WriteEndElement();//Шапка - ROW/End
            row_index++;
            return row_index;
        }

        /// <summary>
        /// Writes one CAS row with the same column and merge layout as WriteCasHeader. When
        /// WriteRangeData is set and the CAS has ranged faults, it then writes a nested
        /// ranged-fault table with task blocks. Returns the first row after everything written.
        /// </summary>
        private uint WriteCasData(
            OpenXmlWriter writer,
            OpenXmlWriterHelper helper,
            int first_column_index,
            uint row_index,
            CASComplexInfo Cas,
            out List<MergeCell> MergedCells,
            bool WriteRangeData = true,
            uint CasDataStyleIndex = 9,
            uint FaultHeaderStyleIndex = 28,
            uint FaultCellStyleIndex = 9,
            uint TaskHeaderStyleIndex = 26,
            uint TaskDataStyleIndex = 9,
            uint MmelHeaderStyleIndex = 27,
            uint MmelDataStyleIndex = 9)
        {
            writer.WriteStartElement(new Row { RowIndex = row_index });

            var column_index = first_column_index;
            MergedCells = new();
            if (WriteRangeData)
            {
                //Записываем номер диапазона, возможно в зависимости от уровня окрашиваем ячейку в соответствующий цвет
                var CurrentRange = Cas.RangeMaxLevel;
                var CurrentRangeStyle = CurrentRange switch
                {
                    0 => 30U,//White
                    1 => 30U,//White
                    2 => 27U,//Purple
                    3 => 28U,//Red
                    4 => 26U,//DarkGreen
                    _ => 29U,//Испольняется для нераспределённых диапазонов
                };
                // A level of 0 or below leaves the cell empty but still styled. For example, level
                // 0 gets style 30 with no text, level 3 shows "3" with style 28, and level 7 shows
                // "7" with style 29.
                writer.Add(helper, CurrentRange > 0 ? $"{CurrentRange}" : "", column_index++, row_index, CurrentRangeStyle, CellValues.Number);
            }

            writer.Add(helper, $"{Cas.HeaderID}", column_index++, row_index, CasDataStyleIndex, CellValues.Number);
            writer.Add(helper, Cas.Time.Date.ToString("yy.MM.dd"), column_index++, row_index, CasDataStyleIndex);
            writer.Add(helper, Cas.Time.ToString("HH:mm:ss"), column_index++, row_index, CasDataStyleIndex);
            writer.Add(helper, Cas.Header.FlightNo, column_index++, row_index, CasDataStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            writer.Add(helper, Cas.Header.RegistrationNo, column_index, row_index, CasDataStyleIndex);

            column_index += 2;
            writer.Add(helper, Cas.Header.Departure, column_index++, row_index, CasDataStyleIndex);
            writer.Add(helper, Cas.Header.Destination, column_index++, row_index, CasDataStyleIndex);

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 1));
            // ATA is written as a number cell across the merged pair of columns.
            writer.Add(helper, Cas.ATA, column_index, row_index, CasDataStyleIndex, CellValues.Number);
            column_index += 2;

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 6));
            writer.Add(helper, Cas.Title, column_index, row_index, CasDataStyleIndex);

            column_index += 7;

            MergedCells.Add(helper.MergeCells(column_index, row_index, column_index + 2));
            writer.Add(helper, Cas.FlightPhase.ToString(), column_index, row_index, CasDataStyleIndex);
            column_index += 3;

            writer.WriteEndElement();
            row_index++;

            // RangeCasFaults is read without a null check, so it has to be non-null. An empty list
            // ends the block after the CAS row; otherwise the nested table follows directly and
            // always includes tasks.
            if (!WriteRangeData || Cas.RangeCasFaults.Count == 0)
                return row_index;

            //Запись отказов из диапазона
            row_index = WriteFaults(
                writer,
                helper,
                first_column_index,
                row_index,
                null,
                Cas.RangeCasFaults,
                out var MergedFaultCells,
                true,
                FaultsHeaderStyle: FaultHeaderStyleIndex,
                FaultCellStyleIndex: FaultCellStyleIndex,
                TaskHeaderStyleIndex: TaskHeaderStyleIndex,
                TaskDataStyleIndex: TaskDataStyleIndex,
                MmelHeaderStyleIndex: MmelHeaderStyleIndex,
                MmelDataStyleIndex: MmelDataStyleIndex);

            MergedCells.AddRange(MergedFaultCells);
            return row_index;
        }
    }
}
