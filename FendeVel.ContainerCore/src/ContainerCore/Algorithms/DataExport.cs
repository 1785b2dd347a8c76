using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FendeVel.ContainerCore;
using FendeVel.ContainerCore.Infrastructure;

namespace FendeVel.ContainerCore.Algorithms
{
    /// <summary>
    /// Extension methods that write container parameters as delimited text, one row per time step
    /// from the window start to its end. The overloads narrow from a path, to a FileInfo, to a
    /// Stream, to a TextWriter, and only the TextWriter overload does the work.
    /// </summary>
    public static class DataExport
    {
        public enum Interpolation
        {
            /// <summary>
            ///  Вывод только отсчётов, чтение значений без интерполяции
            /// </summary>
            None,
            /// <summary>
            /// Отсчёты дискритизаций только при наличии регистраций в файле данных
            /// </summary>
            RejectRepeats,
            /// <summary>
            /// Экспорт значений доступных и каждого отсчёта времени
            /// </summary>
            ZeroOrder,
            /// <summary>
            /// Экспорт интерполированных значений на отстчёты дискретизации
            /// </summary>
            Linear
        }

        /// <summary>
        /// Экспорт заданных параметров в CSV-файл
        /// </summary>
        /// <param name="DPC">Исходный файл данных</param>
        /// <param name="OutputFilePath">Полный путь для выходного файла</param>
        /// <param name="Parameters">Список параметров для выгрузки</param>
        /// <param name="Tmin">Время старта выгрузки (от начала записи)</param>
        /// <param name="Tmax">Время конца выгрузки  (от начала записи)</param>
        /// <param name="dt">Дискретизация по времени</param>
        /// <param name="Interpolation">Метод интерполяции</param>
        /// <param name="Delimiter">Сепаратор</param>
        /// <param name="PrintHeader">Выводить строку заголовка</param>
        /// <param name="AddUTCTime">Выводить поле времени в формате UTC</param>
        /// <param name="AddUnitsRow">Выводить в заголовке единицы измерения</param>
        /// <param name="AddInterpolationMark">Выводить в заголовке метку (i) для параметров с линейной интерполяцией</param>
        /// <param name="Precision">Число десятичных знаков</param>
        /// <param name="AddDatabaseInfo">Выводить в файл строку с информацией о базе данных</param>
        /// <param name="AddSourceFileInfo">Выводить в файл строку с информацией о исходном файле данных</param>
        /// <param name="Encoding">Кодировка</param>
        /// <param name="ParameterHeaderFormatter">Функция для формирования заголовка параметра</param>
        /// <param name="ParameterValueFormatter">Функция для вывода значения параметра</param>
        /// <param name="TimeFormatter"></param>
        /// <param name="UTCTimeFormatter"></param>
        /// <param name="Progress">Отсчёт прогресса выполнения</param>
        /// <param name="Cancel">Токен отмены операции</param>
        /// <returns></returns>
        public static Task<FileInfo> ExportCSVToAsync(this ParametersContainer DPC, string OutputFilePath,
            IReadOnlyList<Parameter> Parameters, double? Tmin = null, double? Tmax = null, double dt = 1,
            Interpolation Interpolation = Interpolation.ZeroOrder, string Delimiter = ";", bool PrintHeader = true,
            bool AddUTCTime = false, bool AddUnitsRow = false, bool AddInterpolationMark = false,
            int Precision = 3, bool AddDatabaseInfo = false, bool AddSourceFileInfo = false,
            Encoding Encoding = null, Func<Parameter, string> ParameterHeaderFormatter = null,
            Func<double, Parameter, string> ParameterValueFormatter = null, 
            Func<double, string> TimeFormatter = null, 
            Func<TimeSpan, string> UTCTimeFormatter = null, 
            IProgress<double> Progress = null, CancellationToken Cancel = default)
        {
            // The path is wrapped in a FileInfo, and the file is created or overwritten by the
            // FileInfo overload.
            return ExportCSVToAsync(DPC, new FileInfo(OutputFilePath), Parameters, Tmin, Tmax, dt, Interpolation,
                Delimiter, PrintHeader, AddUTCTime, AddUnitsRow, AddInterpolationMark, Precision, AddDatabaseInfo,
                AddSourceFileInfo, Encoding, ParameterHeaderFormatter, ParameterValueFormatter, 
                TimeFormatter, UTCTimeFormatter, 
                Progress, Cancel);
        }

        /// <summary>
        /// Экспорт заданных параметров в CSV-файл
        /// </summary>
        /// <param name="DPC">Исходный файл данных</param>
        /// <param name="OutputFile">Выходной файл</param>
        /// <param name="Parameters">Список параметров для выгрузки</param>
        /// <param name="Tmin">Время старта выгрузки (от начала записи)</param>
        /// <param name="Tmax">Время конца выгрузки  (от начала записи)</param>
        /// <param name="dt">Дискретизация по времени</param>
        /// <param name="Interpolation">Метод интерполяции</param>
        /// <param name="Delimiter">Сепаратор</param>
        /// <param name="PrintHeader">Выводить строку заголовка</param>
        /// <param name="AddUTCTime">Выводить поле времени в формате UTC</param>
        /// <param name="AddUnitsRow">Выводить в заголовке единицы измерения</param>
        /// <param name="AddInterpolationMark">Выводить в заголовке метку (i) для параметров с линейной интерполяцией</param>
        /// <param name="Precision">Число десятичных знаков</param>
        /// <param name="AddDatabaseInfo">Выводить в файл строку с информацией о базе данных</param>
        /// <param name="AddSourceFileInfo">Выводить в файл строку с информацией об исходном файле данных</param>
        /// <param name="Encoding">Кодировка</param>
        /// <param name="ParameterHeaderFormatter">Функция для формирования заголовка параметра</param>
        /// <param name="ParameterValueFormatter">Функция для вывода значения параметра</param>
        /// <param name="TimeFormatter"></param>
        /// <param name="UTCTimeFormatter"></param>
        /// <param name="Progress">Отсчёт прогресса выполнения</param>
        /// <param name="Cancel">Токен отмены операции</param>
        /// <returns>Выходной файл</returns>
        public static async Task<FileInfo> ExportCSVToAsync(this ParametersContainer DPC, FileInfo OutputFile,
            IReadOnlyList<Parameter> Parameters, double? Tmin = null, double? Tmax = null, double dt = 1,
            Interpolation Interpolation = Interpolation.ZeroOrder, string Delimiter = ";", bool PrintHeader = true,
            bool AddUTCTime = false, bool AddUnitsRow = false, bool AddInterpolationMark = false, 
            int Precision = 3, bool AddDatabaseInfo = false, bool AddSourceFileInfo = false,
            Encoding Encoding = null, Func<Parameter, string> ParameterHeaderFormatter = null,
            Func<double, Parameter, string> ParameterValueFormatter = null, 
            Func<double, string> TimeFormatter = null, 
            Func<TimeSpan, string> UTCTimeFormatter = null, 
            IProgress<double> Progress = null,  CancellationToken Cancel = default)
        {
            // ReSharper disable once PossibleNullReferenceException
            using (var file_stream = OutputFile.Create())
            {
                // The export runs while the created file stream is still open, and the using block
                // closes it afterwards.
                await DPC.ExportCSVToAsync(file_stream, Parameters, Tmin, Tmax, dt, Interpolation, Delimiter, 
                    PrintHeader, AddUTCTime, AddUnitsRow, AddInterpolationMark, Precision, AddDatabaseInfo, AddSourceFileInfo,
                    Encoding, ParameterHeaderFormatter, ParameterValueFormatter, TimeFormatter, UTCTimeFormatter, 
                    Progress, Cancel)
                .ConfigureAwait(false);
                // FileInfo caches its file data, so it is refreshed before being returned to show
                // the written file.
                OutputFile.Refresh();
                return OutputFile;
            }
        }

        /// <summary>
        /// Экспорт заданных параметров в CSV-файл
        /// </summary>
        /// <param name="DPC">Исходный файл данных</param>
        /// <param name="DataStream">Выходной поток</param>
        /// <param name="Parameters">Список параметров для выгрузки</param>
        /// <param name="Tmin">Время старта выгрузки (от начала записи)</param>
        /// <param name="Tmax">Время конца выгрузки  (от начала записи)</param>
        /// <param name="dt">Дискретизация по времени</param>
        /// <param name="Interpolation">Метод интерполяции</param>
        /// <param name="Delimiter">Сепаратор</param>
        /// <param name="PrintHeader">Выводить строку заголовка</param>
        /// <param name="AddUTCTime">Выводить поле времени в формате UTC</param>
        /// <param name="AddUnitsRow">Выводить в заголовке единицы измерения</param>
        /// <param name="AddInterpolationMark">Выводить в заголовке метку (i) для параметров с линейной интерполяцией</param>
        /// <param name="Precision">Число десятичных знаков</param>
        /// <param name="AddDatabaseInfo">Выводить в файл строку с информацией о базе данных</param>
        /// <param name="AddSourceFileInfo">Выводить в файл строку с информацией о исходному файле данных</param>
        /// <param name="Encoding">Кодировка</param>
        /// <param name="ParameterHeaderFormatter">Функция для формирования заголовка параметра</param>
        /// <param name="ParameterValueFormatter">Функция для вывода значения параметра</param>
        /// <param name="TimeFormatter"></param>
        /// <param name="UTCTimeFormatter"></param>
        /// <param name="Progress">Отсчёт прогресса выполнения</param>
        /// <param name="Cancel">Токен отмены операции</param>
        /// <returns></returns>
        public static async Task ExportCSVToAsync(this ParametersContainer DPC, Stream DataStream,
            IReadOnlyList<Parameter> Parameters, double? Tmin = null, double? Tmax = null, double dt = 1,
            Interpolation Interpolation = Interpolation.ZeroOrder, 
            string Delimiter = ";", bool PrintHeader = true,
            bool AddUTCTime = false, bool AddUnitsRow = false, bool AddInterpolationMark = false, 
            int Precision = 3, bool AddDatabaseInfo = false, bool AddSourceFileInfo = false,
            Encoding Encoding = null, Func<Parameter, string> ParameterHeaderFormatter = null,
            Func<double, Parameter, string> ParameterValueFormatter = null, 
            Func<double, string> TimeFormatter = null, 
            Func<TimeSpan, string> UTCTimeFormatter = null, 
            IProgress<double> Progress = null, 
            CancellationToken Cancel = default)
        {
            // The writer is created without leaveOpen, so disposing it at the end of this block
            // also closes the caller's stream. UTF-8 is the default encoding.
            using (var writrer = new StreamWriter(DataStream, Encoding ?? Encoding.UTF8, 1024, false))
            {
                // The TextWriter overload takes AddUnitsRow, AddInterpolationMark and AddUTCTime
                // in that order, which differs from the order in this method's signature.
                await DPC.ExportCSVToAsync(writrer, Parameters, Tmin, Tmax, dt, 
                    Interpolation, Delimiter, PrintHeader, AddUnitsRow, AddInterpolationMark, AddUTCTime,
                    Precision, AddDatabaseInfo, AddSourceFileInfo, ParameterHeaderFormatter,
                    ParameterValueFormatter, TimeFormatter, UTCTimeFormatter,
                    Progress, Cancel).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Экспорт заданных параметров в CSV-файл
        /// </summary>
        /// <param name="DPC">Исходный файл данных</param>
        /// <param name="Writer">Выходной поток</param>
        /// <param name="Parameters">Список параметров для выгрузки</param>
        /// <param name="Tmin">Время старта выгрузки (от начала записи)</param>
        /// <param name="Tmax">Время конца выгрузки  (от начала записи)</param>
        /// <param name="dt">Дискретизация по времени</param>
        /// <param name="Interpolation">Метод интерполяции</param>
        /// <param name="Delimiter">Сепаратор</param>
        /// <param name="PrintHeader">Выводить строку заголовка</param>
        /// <param name="AddUnitsRow">Выводить в заголовке единицы измерения</param>
        /// <param name="AddInterpolationMark">Выводить в заголовке метку (i) для параметров с линейной интерполяцией</param>
        /// <param name="AddUTCTime">Выводить поле времени в формате UTC</param>
        /// <param name="Precision">Число десятичных знаков</param>
        /// <param name="AddDatabaseInfo">Выводить в файл строку с информацией о базе данных</param>
        /// <param name="AddSourceFileInfo">Выводить в файл строку с информацией о исходном файле</param>
        /// <param name="ParameterHeaderFormatter">Функция для формирования заголовка параметра</param>
        /// <param name="ParameterValueFormatter">Функция для вывода значения параметра</param>
        /// <param name="TimeFormatter"></param>
        /// <param name="UTCTimeFormatter"></param>
        /// <param name="Progress">Отсчёт прогресса выполнения</param>
        /// <param name="Cancel">Токен отмены операции</param>
        /// <returns></returns>
        public static async Task ExportCSVToAsync(this ParametersContainer DPC, TextWriter Writer, 
            IReadOnlyList<Parameter> Parameters, double? Tmin = null, double? Tmax = null, double dt = 1,
            Interpolation Interpolation = Interpolation.ZeroOrder, 
            string Delimiter = ";", bool PrintHeader = true,
            bool AddUnitsRow = false, bool AddInterpolationMark = false, bool AddUTCTime = false,
            int Precision = 3,  bool AddDatabaseInfo = false, bool AddSourceFileInfo = false,
            Func<Parameter, string> ParameterHeaderFormatter = null,
            Func<double, Parameter, string> ParameterValueFormatter = null, 
            Func<double, string> TimeFormatter = null, 
            Func<TimeSpan, string> UTCTimeFormatter = null,  
            IProgress<double> Progress = null, CancellationToken Cancel = default)
        {
            // Only the writer and the list are checked here. A null container fails later, when
            // MaxSeconds or the parameters are read.
            if(Writer == null)
                throw new ArgumentNullException(nameof(Writer));
            if(Parameters == null)
                throw new ArgumentNullException(nameof(Parameters));
            double t_min = Tmin ?? 0;
            // Omitted bounds default to the whole recording, from 0 to the container's MaxSeconds.
            double t_max = Tmax ?? DPC.MaxSeconds;
            // An empty window (t_min equal to t_max) is allowed and yields a single row.
            if (t_max < t_min) 
                throw new ArgumentOutOfRangeException(nameof(t_max), (t_min, t_max),
                    "Инверсия интервала времени (максимум меньше минимума)");
            // The step must be strictly above 0.001. This keeps the row count below from dividing
            // by zero or by a negative number.
            if (dt <= 0.001)
                throw new ArgumentOutOfRangeException(nameof(dt), dt, 
                    "Шаг по времени должен быть больше 0.001");
            var ParametersCount = Parameters.Count;
            // An empty parameter list returns before anything is read or written, so not even the
            // info or header lines appear.
            if (ParametersCount == 0) return;

            //Culture нужно для вывода double в строку с разделением по ","
            var Culture = CurrentLanguage.English 
                ? CultureInfo.InvariantCulture 
                : CultureInfo.GetCultureInfo(SupportedLanguages.ru_Ru.GetDescription());

            // Columns use the container's own parameter objects, looked up by ID, in the order the
            // caller listed them.
            var parameters = Parameters.Select(p => DPC[p.ID]).ToArray();
            // All selected parameters are read before any text is written. Read progress, an int
            // percentage, is divided by 200, so 0..100 maps to 0..0.5 of the overall progress.
            await DPC.ReadParamsAsync(parameters, Progress.Select(((int, string) p) => p.Item1 / 200.0), Cancel);
            
            // Decimal format with optional digits. Precision 3 gives "0.###", so 2.5 prints as
            // "2.5" and 2.34567 prints as "2.346". Precision 0 or less gives "0", which rounds to
            // an integer.
            var format = Precision < 1 ? "0" : "0." + new string('#', Precision);
            if (ParameterHeaderFormatter == null)
                ParameterHeaderFormatter = p => p.Name;

            if (AddDatabaseInfo)
            {
                // The info lines come before the header and use the same delimiter, so they read
                // as extra rows of the table.
                string db_path = "Location:  " + DPC.DatabaseFilePath;
                await Writer.WriteLineAsync(String.Join(Delimiter, "Database:", DPC.Name, db_path));
            }
            if (AddSourceFileInfo)
            {
                string src_path = "Location:  " + DPC.CurrentFileName;
                await Writer.WriteLineAsync(String.Join(Delimiter, "Source file:",
                    Path.GetFileName(DPC.CurrentFileName), src_path));
            }
            if (PrintHeader)
            {
                await Writer.WriteAsync("Time" + Delimiter);
                if (AddUTCTime)
                    await Writer.WriteAsync("UTC" + Delimiter);
                // A header formatter that returns null or an empty string falls back to the
                // parameter name, so no header cell is ever blank.
                await Writer.WriteLineAsync(String.Join(Delimiter, 
                        parameters.Select(p => ParameterHeaderFormatter(p) is string lab && lab.Length > 0 ? lab : p.Name)))
                    .ConfigureAwait(false);
                if (AddUnitsRow)
                {
                    // A unit text that contains the delimiter is quoted so it stays one cell. The
                    // leading empty cell sits under the Time column.
                    var unitStrs =
                        parameters.Select(p => 
                            p.PhUnit.Contains(Delimiter) ? '\"' + p.PhUnit + '\"' : p.PhUnit)
                        .Prepend("");
                    // One more empty cell keeps the units aligned when the UTC column is present.
                    // Both prepended cells are empty, so their order does not matter.
                    if(AddUTCTime)
                        unitStrs = unitStrs.Prepend("");
                    await Writer.WriteLineAsync(unitStrs.ToSeparatedStr(Delimiter)).ConfigureAwait(false);
                }
                // This row is written only for linear export. It marks with "i" the parameters
                // that have NeedInterpolate set.
                if (Interpolation == Interpolation.Linear & AddInterpolationMark)
                {
                    var needInterpolate =
                        parameters.Select(p => p.NeedInterpolate ? "i" : "")
                            .Prepend(String.Empty);
                    // As with the units row, an extra empty cell sits under the UTC column.
                    if (AddUTCTime)
                        needInterpolate = needInterpolate.Prepend("");
                    await Writer.WriteLineAsync(needInterpolate.ToSeparatedStr(Delimiter)).ConfigureAwait(false);
                }
            }

            // Times use the same culture as the values, so the decimal separator follows the
            // chosen language.
            TimeFormatter ??= t => t.ToString(Culture);
            Func<double, Parameter, string> default_value_formatter = (Value, parameter) => 
                !Double.IsNaN(Value) ? Value.ToString(format, Culture) : "nan";
            ParameterValueFormatter ??= default_value_formatter;

            // Writing progress fills the second half of the range: a fraction p in 0..1 is
            // reported as (p + 1) / 2, so it runs from 0.5 to 1.
            IProgress<double> writing_progress = Progress.Select((double p) => (p + 1) / 2.0);
            UTCTimeFormatter ??= time => ParametersContainer.GetTimeStr(time, 4);
            // Number of rows, including both ends of the window, with the division truncated.
            // Example: t_min 0, t_max 10, dt 0.5 gives 20 + 1 = 21 rows at 0, 0.5, …, 10. With dt
            // 3 it gives 3 + 1 = 4 rows, and the last row is at 9, not 10.
            var count = (int) ((t_max - t_min) / dt) + 1;
            switch (Interpolation)
            {
                // Вывод только отсчётов, чтение значений без интерполяции
                case Interpolation.None:
                    for (int i = 0; i < count; i++)
                    {
                        var t = t_min + i * dt;
                        // Cancellation is checked once per row. Rows written before it stay in the
                        // writer.
                        Cancel.ThrowIfCancellationRequested();
                        await Writer.WriteAsync(TimeFormatter(t)).ConfigureAwait(false);
                        // The UTC cell always follows the relative time cell and comes before any
                        // parameter cell, matching the header order.
                        if (AddUTCTime)
                            await Writer.WriteAsync(Delimiter + UTCTimeFormatter(DPC.GetTimeSpan(t, AddUTCTime)))
                                .ConfigureAwait(false);
                        foreach (var parameter in parameters)
                        {
                            await Writer.WriteAsync(Delimiter).ConfigureAwait(false);
                            var reg = parameter.Values.GetRegistrationAtTimeDiscret(t);
                            var reg_time_shift = t - reg.Time;
                            // A cell gets a value only when the registration found for t lies at t
                            // or less than dt before it. An older registration leaves the cell
                            // empty, but the delimiter is already written so the columns stay aligned.
                            if (reg_time_shift < 0 || reg_time_shift >= dt) continue;
                            // A custom formatter that returns null falls back to the default
                            // formatting, so the cell still gets a number or "nan".
                            var value = ParameterValueFormatter((float)reg, parameter) 
                                ?? default_value_formatter((float)reg, parameter);
                            await Writer.WriteAsync(value).ConfigureAwait(false);
                        }

                        // Each row is ended even when all of its parameter cells are empty.
                        await Writer.WriteLineAsync().ConfigureAwait(false);
                        writing_progress?.Report((i + 1.0) / count);
                    }
                    break;
                // Отсчёты дискритизаций только при наличии регистраций в файле данных
                case Interpolation.RejectRepeats:
                    for (int i = 0; i < count; i++)
                    {
                        var t = t_min + i * dt;
                        Cancel.ThrowIfCancellationRequested();
                        await Writer.WriteAsync(TimeFormatter(t)).ConfigureAwait(false);
                        if (AddUTCTime)
                            await Writer.WriteAsync(Delimiter + UTCTimeFormatter(DPC.GetTimeSpan(t, AddUTCTime)))
                                .ConfigureAwait(false);
                        foreach (var parameter in parameters)
                        {
                            await Writer.WriteAsync(Delimiter).ConfigureAwait(false);
                            var reg = parameter.Values.GetLastRegistredValue(t);
                            // The last registration at or before t is used only if it lies within
                            // dt of t; otherwise the cell stays empty. This is what keeps repeated
                            // old values out of the output.
                            if (Math.Abs(t -reg.Time) >= dt) continue;
                            var value = ParameterValueFormatter((float)reg, parameter);
                            await Writer.WriteAsync(value).ConfigureAwait(false);
                        }

                        await Writer.WriteLineAsync().ConfigureAwait(false);
                        writing_progress?.Report((i + 1.0) / count);
                    }
                    break;
                // Экспорт значений доступных и каждого отсчёта
                case Interpolation.ZeroOrder:
                    for (int i = 0; i < count; i++)
                    {
                        var t = t_min + i * dt;
                        Cancel.ThrowIfCancellationRequested();
                        await Writer.WriteAsync(TimeFormatter(t)).ConfigureAwait(false);
                        if (AddUTCTime)
                            await Writer.WriteAsync(Delimiter + UTCTimeFormatter(DPC.GetTimeSpan(t, AddUTCTime)))
                                .ConfigureAwait(false);
                        foreach (var parameter in parameters)
                        {
                            await Writer.WriteAsync(Delimiter).ConfigureAwait(false);
                            // Zero-order hold: every cell gets the last registered value at or
                            // before t, however old, so there are no empty cells.
                            var value = ParameterValueFormatter(parameter.Values.GetLastRegistredValue(t).Value, parameter);
                            await Writer.WriteAsync(value).ConfigureAwait(false);
                        }

                        await Writer.WriteLineAsync().ConfigureAwait(false);
                        writing_progress?.Report((i + 1.0) / count);
                    }
                    break;
                // Экспорт интерполированных значений на отстчёты дискретизации (вывод в файл с значениями NaN)
                case Interpolation.Linear:
                    for (int i = 0; i < count; i++)
                    {
                        var t = t_min + i * dt;
                        Cancel.ThrowIfCancellationRequested();
                        await Writer.WriteAsync(TimeFormatter(t)).ConfigureAwait(false);
                        if (AddUTCTime)
                            await Writer.WriteAsync(Delimiter + UTCTimeFormatter(DPC.GetTimeSpan(t, AddUTCTime)))
                                .ConfigureAwait(false);
                        foreach (var parameter in parameters)
                        {
                            await Writer.WriteAsync(Delimiter).ConfigureAwait(false);
                            // The value comes from the parameter's time indexer, and the default
                            // formatter writes NaN as "nan".
                            await Writer.WriteAsync(ParameterValueFormatter(parameter[t], parameter));
                        }

                        await Writer.WriteLineAsync().ConfigureAwait(false);
                        writing_progress?.Report((i + 1.0) / count);
                    }
                    break;
                // Any value outside the four defined modes is rejected. This happens after the
                // header has already been written.
                default:
                    throw new ArgumentOutOfRangeException(nameof(Interpolation), Interpolation, null);
            }


        }

    }


}
