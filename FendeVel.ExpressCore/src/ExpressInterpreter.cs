using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;

using MathCore.Annotations;

using FendeVel.ContainerCore;
using FendeVel.ContainerCore.InterpreterCore;
using FendeVel.ExpressCore.Extensions;

using static System.IO.Path;

namespace FendeVel.ExpressCore
{
    /// <summary>Класс физической реализации алгоритма вычислений</summary>
    public class ExpressInterpreter
    {
        /// <summary>Текущий контейнер параметров экспресс-каталога</summary>
        [NotNull] private readonly ParametersContainer _DPC;
        /// <summary>Экспресс-каталог алгоритмов</summary>
        [NotNull] private readonly Express _Express;
        /// <summary>Имя файла экспресс-каталога</summary>
        [NotNull] private readonly String _ExpressFilePath;

        /// <summary>Объект, содержащий алгоритмы экспресс-анализа</summary>
        [CanBeNull] private Object _CalcInstance;

        /// <summary>Тип - класс объдержащий алгоритмы экспресс-анализа</summary>
        [CanBeNull] private Type _InstanceType;

        /// <summary>Транслированные события</summary>
        [CanBeNull, ItemNotNull] private TranslatorResult[] _TranslatedEvents;

        /// <summary>
        /// These are the only references given to the compiler, so generated VB code can use the
        /// base library and ParametersContainer and nothing else. The same list also drives cache
        /// invalidation through MaxLastWriteTime.
        /// </summary>
        public static readonly IReadOnlyList<String> ReferencedAssemblies = new[]
        {
            Assembly.Load("netstandard").Location,
            Assembly.Load("System.Runtime").Location,
            typeof(Object).Assembly.Location,
            typeof(ParametersContainer).Assembly.Location
        };

        /// <summary>
        /// This is the newest write time among the referenced assemblies. It is computed once per
        /// process, so a change to a referenced file after start-up is not noticed until restart.
        /// </summary>
        public static DateTime MaxLastWriteTime { get; } = ReferencedAssemblies.Max(File.GetLastWriteTime);

        /// <summary>Соответствие номера строки файла код интерпретатора и события для которого была сгенерирована эта строка</summary>
        /// <remarks>Используется для получения соответствия между ошибкой компилятора (например, в строке 1937) и событием, в котором эта строка была сгенерирована</remarks>
        [NotNull] private readonly Dictionary<Int32, Event> _CodeLineToEvent = new Dictionary<Int32, Event>();

        #region ctor

        /// <summary>Инициализирует новый экземпляр класса <see cref="ExpressInterpreter"/>, который содержит интерпретатор алгоритмов для экспресс-каталога <paramref name="Express"/></summary>
        /// <param name="ExpressFilePath">Путь к файлу экспресс-каталога</param>
        /// <param name="DPC">Контейнер параметров, открытый для формирования экспресс-каталога</param>
        /// <param name="Express">Экспресс-каталог алгоритмов</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="ExpressFilePath"/>/<paramref name="DPC"/>/<paramref name="Express"/> - <see langword="null"/></exception>
        public ExpressInterpreter([NotNull] String ExpressFilePath, [NotNull] ParametersContainer DPC, [NotNull] Express Express)
        {
            _ExpressFilePath = ExpressFilePath ?? throw new ArgumentNullException(nameof(ExpressFilePath));
            _DPC             = DPC             ?? throw new ArgumentNullException(nameof(DPC));
            _Express         = Express         ?? throw new ArgumentNullException(nameof(Express));
        }

        #endregion

        #region Create\Clear Library

        /// <summary>Метод создает алгоритм по экспресс-каталогу</summary>
        /// <exception cref="InvalidOperationException">Ошибка компиляции или построения сборки</exception>
        /// <exception cref="Exception">и др. внутренние ошибки.</exception>
        public Boolean CreateLibrary()
        {
            #region Create new translator

            //Создаем транслятор экспресс-каталога
            var translator = new ExpressTranslator(_DPC);

            #endregion

            #region Translate events to VB.NET source code

            //Транслируем все события экспресс-каталога
            _TranslatedEvents = _Express.Events
                .Select(f =>
                        {
                            // Error state is reset before translation, so markings left by an
                            // earlier compile do not survive into this run. ConvertErrors fills
                            // them in again only if compilation fails.
                            f.HasError    = false;
                            f.ErrorString = String.Empty;
                            return translator.TranslateAlgorithm(f);
                        })
                .ToArray();

            #endregion

            #region Check, compile and load assembly

            var directory = GetDirectoryName(_ExpressFilePath);
            var file_name = GetFileNameWithoutExtension(_ExpressFilePath);
            var bin       = Combine(directory, "bin");
            if(!Directory.Exists(bin))
                Directory.CreateDirectory(bin);
            // The .vb and .dll sit side by side in a "bin" folder next to the catalogue, named
            // like the catalogue without its extension, as the async build and ClearLibrary do.
            var source_path        = Combine(bin, file_name + ".vb");
            var assembly_file_path = Combine(bin, file_name + ".dll");

            var source_code = GenerateSourceFile(_TranslatedEvents);

            // Before deciding whether to rebuild, the cached assembly is discarded when its
            // recorded source differs from the freshly generated code, or when its timestamp is
            // older than AssemblyMaker.MaxLastWriteTime.
            if(File.Exists(assembly_file_path) && IsAlgorithmChanged(source_path, source_code) || File.GetLastWriteTime(assembly_file_path) < AssemblyMaker.MaxLastWriteTime)
            {
                Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} устарел. Удаляю файл.", GetFileNameWithoutExtension(assembly_file_path));
                File.Delete(assembly_file_path);
            }

            //Если файл сборки не существует, то собираем сборку
            if(!File.Exists(assembly_file_path))
            {
                Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} не найден. Компилирую сборку.", GetFileNameWithoutExtension(assembly_file_path));

                //Записываем код сборки в файл
                WriteSourceToFile(source_code, source_path);

                //Компилируем и собираем сборку по сорс-коду
                if(!CompileAndBuildAssembly(source_path, assembly_file_path))
                    throw new InvalidOperationException("Ошибка компиляции сборки алгоритмов экспресс-анализа " + assembly_file_path);
            }

            //Если не удалось загрузить сборку алгоритма, то выходим из метода с ошибкой
            if(!InitializeAssembly(assembly_file_path))
                throw new InvalidOperationException("Не удалось загрузить сборку алгоритма экспресс-анализа " + GetFileNameWithoutExtension(assembly_file_path));

            #endregion

            #region Get functions from interpreter object

            // Delegates are bound only after the assembly has loaded and Initialize has run,
            // because GetFailFunction needs _CalcInstance.
            foreach(var ev in _Express.Events)
            {
                // A blank main algorithm is rejected as a format error, even though translation
                // and compilation have already succeeded at this point.
                if(String.IsNullOrWhiteSpace(ev.Algorithm))
                    throw new FormatException($"В алгоритме {ev.Name} отсутствует текст основного алгоритма");

                ev.EventFunction = GetFailFunction(ev.Id, 1);
                if(ev.EventFunction is null)
                    throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует основная функция");

                if(!String.IsNullOrEmpty(ev.Algorithm2))
                {
                    ev.EventFunction2 = GetFailFunction(ev.Id, 2);
                    if(ev.EventFunction2 is null)
                        throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует вторичная функция");
                }

                if(!String.IsNullOrEmpty(ev.Algorithm3))
                {
                    ev.EventFunction3 = GetFailFunction(ev.Id, 3);
                    if(ev.EventFunction3 is null)
                        throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует третья функция");
                }
            }

            #endregion

            return true;
        }

        /// <summary>Метод транслирует все события <paramref name="Events"/> используя транслятор <paramref name="Translator"/></summary>
        /// <param name="Translator">Транслятор экспресс-каталогов для событий <paramref name="Events"/></param>
        /// <param name="Events">Список событий для трансляции</param>
        /// <param name="DPC">Контейнер параметров, использующихся в каталоге</param>
        /// <param name="Async">Вспомогательные параметры: прогресс и токен отмены операции</param>
        /// <returns>Массив результатов трансляции каждого события <paramref name="Events"/></returns>
        [NotNull]
        private static TranslatorResult[] TranslateEvents([NotNull] ExpressTranslator Translator, [NotNull] IReadOnlyList<Event> Events, [NotNull] ParametersContainer DPC, (IProgress<(Int32 percent, String event_description)> Progress, CancellationToken Cancel) Async)
        {
            // Produces one result per event, in the same order as the events.
            var result = new TranslatorResult[Events.Count];
            var count  = result.Length;
            for(var i = 0; i < count; i++)
            {
                // Cancellation is checked once per event, so a long catalogue can be stopped
                // between translations but not in the middle of one.
                Async.Cancel.ThrowIfCancellationRequested();

                var e = Events[i];
                // Progress is an integer percentage. For example, with 8 events at i = 3, 300 / 8
                // gives 37. With no events the loop body never runs, so there is no division by
                // zero, and only the final 100 is reported.
                Async.Progress?.Report(((i * 100) / count, "Формирование алгоритмов: " + e.Name));
                e.HasError    = false;
                e.ErrorString = String.Empty;
                result[i]     = Translator.TranslateAlgorithm(e);
            }
            Async.Progress?.Report((100, "Формирование алгоритмов: завершено"));
            return result;
        }

        /// <summary>Метод создает алгоритм по экспресс-каталогу</summary>
        /// <exception cref="InvalidOperationException">Ошибка компиляции или построения сборки</exception>
        /// <exception cref="Exception">и др. внутренние ошибки.</exception>
        [NotNull]
        public async Task<Boolean> CreateLibraryAsync([CanBeNull] IProgress<(Int32 percent, String event_description)> Progress = null, CancellationToken Cancel = default)
        {
            #region Create new translator

            //Создаем транслятор экспресс-каталога
            var translator_event_data = (Progress, Cancel);
            // The translator is disposed once translation finishes. The tuple passes progress and
            // cancellation into TranslateEvents.
            _TranslatedEvents = await new ExpressTranslator(_DPC).DisposeAfterAsync(_Express.Events, _DPC, translator_event_data, TranslateEvents, Cancel)
                                                                 .ConfigureAwait(false);

            #endregion

            #region Check, compile and load assembly

            var path = GetDirectoryName(_ExpressFilePath);
            // GetDirectoryName returns null for a root path or a bare file name. This is rejected
            // explicitly so the path is not combined with null.
            if(path is null) throw new InvalidOperationException($"Не удалось определить путь к дирректории алгоритма экспресс-анализа для \"{_ExpressFilePath}\"");
            // The extension is stripped: for a catalogue "a.exp" this gives bin/a.vb and bin/a.dll.
            var file_name = GetFileNameWithoutExtension(_ExpressFilePath);
            var bin       = Combine(path, "bin");
            if(!Directory.Exists(bin))
                Directory.CreateDirectory(bin);
            var source_path        = Combine(bin, file_name + ".vb");
            var assembly_file_path = ChangeExtension(source_path, ".dll");

            var source_code = GenerateSourceFile(_TranslatedEvents);

            if(File.Exists(assembly_file_path))
            {
                // An assembly written no later than the newest referenced assembly is treated as
                // stale, so updating a referenced library forces a rebuild.
                if(File.GetLastWriteTime(assembly_file_path) <= MaxLastWriteTime)
                {
                    Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} устарел. Удаляю файл.", GetFileNameWithoutExtension(assembly_file_path));
                    File.Delete(assembly_file_path);
                }
                else if(File.Exists(source_path) &&
                        await IsAlgorithmChangedAsync(source_path, source_code).ConfigureAwait(false))
                {
                    Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} устарел (изменился алгоритм). Удаляю файл.", GetFileNameWithoutExtension(assembly_file_path));
                    File.Delete(assembly_file_path);
                }
                else if(File.GetLastWriteTime(assembly_file_path) <= AssemblyMaker.MaxLastWriteTime)
                {
                    Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} устарел. Удаляю файл.", GetFileNameWithoutExtension(assembly_file_path));
                    File.Delete(assembly_file_path);
                }
            }

            //Если файл сборки не существует, то собираем сборку
            if(!File.Exists(assembly_file_path))
            {
                Trace.TraceInformation("Файл сборки алгоритмов экспресс-анализа {0} не найден. Компилирую сборку.", GetFileNameWithoutExtension(assembly_file_path));

                //Записываем код сборки в файл
                await WriteSourceToFileAsync(source_code, source_path).ConfigureAwait(false);

                //Компилируем и собираем сборку по сорс-коду
                if(!await CompileAndBuildAssemblyAsync(source_path, assembly_file_path).ConfigureAwait(false))
                    throw new InvalidOperationException("Ошибка компиляции сборки алгоритмов экспресс-анализа " + assembly_file_path);
            }

            //Если не удалось загрузить сборку алгоритма, то выходим из метода с ошибкой
            if(!await InitializeAssemblyAsync(assembly_file_path).ConfigureAwait(false))
                throw new InvalidOperationException("Не удалось загрузить сборку алгоритма экспресс-анализа " + GetFileNameWithoutExtension(assembly_file_path));

            #endregion

            #region Get functions from interpreter object

            foreach(var ev in _Express.Events)
            {
                if(string.IsNullOrWhiteSpace(ev.Algorithm))
                    throw new FormatException($"В алгоритме {ev.Name} отсутствует текст основного алгоритма");

                ev.EventFunction = GetFailFunction(ev.Id, 1) ?? throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует основная функция");

                if(!string.IsNullOrEmpty(ev.Algorithm2))
                    ev.EventFunction2 = GetFailFunction(ev.Id, 2) ?? throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует вторичная функция");

                if(!string.IsNullOrEmpty(ev.Algorithm3))
                    ev.EventFunction3 = GetFailFunction(ev.Id, 3) ?? throw new InvalidOperationException("В алгоритме экспресс-анализа " + ev.Name + " отсутствует третья функция");
            }

            #endregion

            return true;
        }

        /// <summary>Метод удаляет алгоритм по экспресс-каталогу</summary>
        // Removes the bin/<name>.* files both builds write; false when there is no bin folder.
        public Boolean ClearLibrary() => new ExpressCalculation(_DPC, _ExpressFilePath).ClearLibrary();
        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Boolean IsAlgorithmChanged([NotNull] String FilePath, [CanBeNull] String Algorithm) =>
            File.ReadAllText(FilePath) != Algorithm;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static async Task<Boolean> IsAlgorithmChangedAsync([NotNull] String FilePath, [CanBeNull] String Algorithm) => 
            await File.OpenText(FilePath)
                .DisposeAfterAsync
                (
                    Algorithm, 
                    async (reader, algorithm) => await reader.ReadToEndAsync().ConfigureAwait(false) != algorithm
                ).ConfigureAwait(false);

        /// <summary>
        /// Builds the method name shared by the generated VB source and the delegate lookup, so
        /// both sides must keep this exact format. The id is zero-padded to at least four digits,
        /// and larger ids are not cut. For example, id 7 at level 2 gives "fail_0007_2", and id
        /// 12345 at level 1 gives "fail_12345_1".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [NotNull]
        private static String EventFunctionName(in Int32 id, in Int32 level) => $"fail_{id:0000}_{level}";

        #region Generate source code

        /// <summary>Создает код на языке <see cref="VisualBasicSyntaxTree"/>, классов динамиески загружаемой сборки</summary>
        [NotNull]
        private String GenerateSourceFile([NotNull, ItemNotNull] IEnumerable<TranslatorResult> TranslatedEvents)
        {
            #region Create bazis source code

            //Создаем базовый исходный код для сборки
            var source_code_totally = new StringBuilder(@"
Imports System
Imports FendeVel.ContainerCore

Imports System.Math

Namespace FendeVel.ExpressCore
    Public Class DynamicExpressFunctionality

        Dim DPC As ParametersContainer

        ###Parameters###

        Public Sub Initialize(ByRef container As ParametersContainer)
            DPC = container

            ###ParametersInit###

        End Sub

");

            //Число строк базового кода
            var first_part_length = @"
Imports System
Imports FendeVel.ContainerCore

Imports System.Math

Namespace FendeVel.ExpressCore
    Public Class DynamicExpressFunctionality

        Dim DPC As ParametersContainer

        ###Parameters###

        Public Sub Initialize(ByRef container As ParametersContainer)
            DPC = container

            ###ParametersInit###

        End Sub

".Count(c => c == '\n');

            #endregion

            #region spool all intepreter source code

            //Создаем очишт источника алгоритмов экспресс-анализа
            var spool     = new StringBuilder();
            // Maps each variable key to its VB field name and parameter. Merging across all events
            // means a parameter used by several events is declared and initialised only once in
            // the generated class.
            var variables = new Dictionary<String, (String Name, Parameter Parameter)>();

            //Для всех транслированных событий выполняем
            foreach(var e in TranslatedEvents)
            {
                // Merge runs before the event's functions are emitted, so the declarations
                // gathered here cover every parameter any emitted function refers to.
                variables.Merge(e.Parameters);
                var event_id = e.Event.Id;
                // Level 1 is always emitted. The binding loop in CreateLibrary requires it and
                // throws when fail_NNNN_1 cannot be bound.
                spool.Append(@"
        Public Function ###function_name###(ByVal time As Double) As Boolean
            Return ###Algoritm###
        End Function
".Replace("###function_name###", EventFunctionName(event_id, 1))
                  .Replace("###Algoritm###", e.TranslatedAlgorithm));

                // Levels 2 and 3 are emitted only when their translation is non-empty.
                // CreateLibrary binds them only when Algorithm2 or Algorithm3 is non-empty, so the
                // two conditions must stay in step, or delegate binding fails.
                if(!String.IsNullOrEmpty(e.TranslatedAlgorithm2))
                    spool.Append(@"
        Public Function ###function_name###(ByVal time As Double) As Boolean
            Return ###Algoritm###
        End Function
".Replace("###function_name###", EventFunctionName(event_id, 2))
                        .Replace("###Algoritm###", e.TranslatedAlgorithm2));

                if(!String.IsNullOrEmpty(e.TranslatedAlgorithm3))
                    spool.Append(@"
        Public Function ###function_name###(ByVal time As Double) As Boolean
            Return ###Algoritm###
        End Function
".Replace("###function_name###", EventFunctionName(event_id, 3))
                        .Replace("###Algoritm###", e.TranslatedAlgorithm3));

                #region Get lines numbers of spool

                //Переводим в строковое представление пул исходников алгоритмов
                var src = spool.ToString();
                //Очищаем пул
                spool.Clear();
                //Считаем сколько строк занимает этот пул
                var count = src.Count(c => c == '\n');
                //Заполняем словарь соответствий строчек интерпретатора и событий
                for(var i = 0; i < count; i++)
                    _CodeLineToEvent[first_part_length + i] = e.Event;

                //Суммируем данные для отслеживания номера строки кода интерпретатора
                first_part_length += count;

                #endregion

                //Добавляем пул с исходниками алгоритмов в общий пул
                source_code_totally.Append(src);
            }

            #endregion

            //Добавляем в общий пул заключительные строки
            source_code_totally.Append(@"
End Class
End Namespace");

            //Создаем строку, содержащую весь сгенерированный код для сборки
            var src_code = source_code_totally.ToString();

            //Получаем код описание и инициализации переменных
            var (vars, inits) = GetParameterDefinitions(variables);
            vars  = vars.Trim();
            inits = inits.Trim();

            // The two placeholders expand to several lines, so every event's lines move down by
            // that many before compiler errors are matched to events.
            var shift = vars.Count(c => c == '\n') + inits.Count(c => c == '\n');
            var event_lines = _CodeLineToEvent.ToArray();
            _CodeLineToEvent.Clear();
            foreach(var (line, ev) in event_lines)
                _CodeLineToEvent[line + shift] = ev;

            //Обновляем код, заменяя \Sub Initialize\ и константные описания переменных
            return src_code.Replace("###Parameters###", vars).Replace("###ParametersInit###", inits);
        }

        /// <summary>Метод формирует описания переменных и код их инициализации по словарю <paramref name="Parameters"/></summary>
        private static (String Variables, String Initializations) GetParameterDefinitions(Dictionary<String, (String Name, Parameter Parameter)> Parameters)
        {
            // Each field gets a VB XML doc comment carrying the parameter id and its Russian name.
            // The second format argument is passed empty and is not referenced by either template.
            const String pars_template = "        '''<summary>[id:{2}]{3}</summary>\r\n        Private {0} As Parameter\r\n";
            // The generated initialiser indexes the container by parameter ID and assigns the
            // result to the field inside Initialize, after DPC has been set there.
            const String init_template = @"            {0} = DPC({2}) '{3}";

            var vars = new StringBuilder();
            var init = new StringBuilder();
            foreach(var (_, (name, parameter)) in Parameters)
            {
                vars.AppendLine(String.Format(pars_template, name, "", parameter.ID, parameter.NameRus));
                init.AppendLine(String.Format(init_template, name, "", parameter.ID, parameter.NameRus));
            }
            return (vars.ToString(), init.ToString());
        }

        #endregion

        #region Export VB.NET sours on vb file

        /// <summary>Метод записывает исходный код на языке VB.NET содержащийся в строке <paramref name="Code"/> в файл <paramref name="FileName"/></summary>
        /// <param name="Code">Исходный код</param>
        /// <param name="FileName">Имя файла, куда будет записан исходный код</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="Code"/>/<paramref name="FileName"/> - <see langword="null"/></exception>
        /// <exception cref="ArgumentException">Длина строки <paramref name="Code"/> = 0</exception>
        private static void WriteSourceToFile([NotNull] String Code, [NotNull] String FileName)
        {
            if(Code is null) throw new ArgumentNullException(nameof(Code));
            if(String.IsNullOrEmpty(Code)) throw new ArgumentException("Попытка записать файл исходного кода нулевой длины", nameof(Code));
            if(FileName is null) throw new ArgumentNullException(nameof(FileName));

            // Written as UTF-16. IsAlgorithmChanged reads the file back with encoding detection,
            // so the text compares equal only if the round trip preserves it.
            using(var writer = new StreamWriter(FileName, false, Encoding.Unicode))
                writer.Write(Code);
        }

        [NotNull]
        private static async Task WriteSourceToFileAsync([NotNull] String Code, [NotNull] String FileName)
        {
            if(Code is null) throw new ArgumentNullException(nameof(Code));
            if(String.IsNullOrEmpty(Code)) throw new ArgumentException("Попытка записать файл исходного кода нулевой длины", nameof(Code));
            if(FileName is null) throw new ArgumentNullException(nameof(FileName));

            // File.CreateText writes UTF-8, unlike the synchronous writer. The comparison works on
            // decoded text, so either encoding reads back to the same string.
            await File.CreateText(FileName).DisposeAfterAsync(Code, (writer, code) => writer.WriteAsync(code)).ConfigureAwait(false);
        }

        #endregion

        #region Compile and build assembly

        /// <summary>Метод компилирует код содержащийся в файле с именем <paramref name="SourceFileName"/> и собирает сборку в файле с именем <paramref name="AssemblyFileName"/></summary>
        /// <param name="SourceFileName">Файл исходного кода</param>
        /// <param name="AssemblyFileName">Файл сборки, которая будет собрана</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="SourceFileName"/>/<paramref name="AssemblyFileName"/> является <see langword="null"/></exception>
        /// <exception cref="InvalidOperationException">Ошибка компиляции сборки <paramref name="AssemblyFileName"/></exception>
        private Boolean CompileAndBuildAssembly([NotNull] String SourceFileName, [NotNull] String AssemblyFileName) => CompileAndBuildAssemblyAsync(SourceFileName, AssemblyFileName).Result;

        /// <summary>Метод компилирует код содержащийся в файле с именем <paramref name="SourceFileName"/> и собирает сборку в файле с именем <paramref name="AssemblyFileName"/></summary>
        /// <param name="SourceFileName">Файл исходного кода</param>
        /// <param name="AssemblyFileName">Файл сборки, которая будет собрана</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="SourceFileName"/>/<paramref name="AssemblyFileName"/> является <see langword="null"/></exception>
        /// <exception cref="InvalidOperationException">Ошибка компиляции сборки <paramref name="AssemblyFileName"/></exception>
        [NotNull]
        private async Task<Boolean> CompileAndBuildAssemblyAsync([NotNull] String SourceFileName, [NotNull] String AssemblyFileName)
        {
            //Если имя файла исходного кода пустое, то выходим из метода
            if(SourceFileName is null)
                throw new ArgumentNullException(nameof(SourceFileName));
            //Если имя файла сборки пустое, то выходим из метода
            if(AssemblyFileName is null)
                throw new ArgumentNullException(nameof(AssemblyFileName));

            //Компилируем код используя компилятор
            var result = await CompileAsync(SourceFileName, AssemblyFileName).ConfigureAwait(false);

            //Если компиляция прошла успешно, то выходим из метода
            if(result.Success)
                return true;
            // A failed emit leaves an empty file behind; it is removed so that the next build
            // compiles again and reports the errors instead of loading it.
            File.Delete(AssemblyFileName);
            // Reached only on failure. The diagnostics are wrapped so that ConvertErrors can map
            // each error line back to the event that produced it.
            var errors = new CompilationResult(result, AssemblyFileName);

            // This must run before logging and before the exception is built, because both read
            // the HasError and ErrorString values that ConvertErrors sets.
            ConvertErrors(errors);

            //Печатаем лог ошибок
            await PrintErrorsAsync(AssemblyFileName.Replace(".dll", ".log"), errors).ConfigureAwait(false);

            //После вывода ошибок засоряющих весь интерфейс вываливаем единую ошибку описывающую все события вызвавшие ошибку компилятора
            var catalog_exception = new ExpressInterpreterCatalogException("Ошибка компиляции сборки алгоритмов экспресс-анализа " + AssemblyFileName);
            // Each failing event is added to the exception's Data, keyed by IdStr, so callers can
            // see every failing event at once, not only the first.
            foreach(var error_event in _Express.Events.Where(e => e.HasError))
            {
                catalog_exception.Data[error_event.IdStr] = error_event.Name + " - " + error_event.ErrorString;
                Trace.TraceError("Ошибка компиляции каталога алгоритмов экспресс-анализа [{0}]{1} - {2}", error_event.IdStr, error_event.Name, error_event.ErrorString);
            }

            catalog_exception.CatalogName = AssemblyFileName;
            throw catalog_exception;
        }

        [NotNull]
        private static async Task<EmitResult> CompileAsync(String SourceFilePath, String AssemblyPath)
        {
            Microsoft.CodeAnalysis.Compilation compilation;
            using(var reader = File.OpenText(SourceFilePath))
            {
                var source_code = await reader.ReadToEndAsync().ConfigureAwait(false);
                var references = ReferencedAssemblies.Select(r => Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(r));
                var syntax_tree = VisualBasicSyntaxTree.ParseText(source_code);
                // Builds a class library. Its name is the .dll file name, so two catalogues with
                // the same name get assemblies with the same identity.
                var options = new VisualBasicCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, scriptClassName: "Script");
                compilation = VisualBasicCompilation.Create(GetFileName(AssemblyPath), new[] { syntax_tree }, references, options);
            }
            // The output file is created only after parsing and reading have finished. If emit
            // fails, CompileAndBuildAssemblyAsync deletes the file and throws rather than
            // returning false.
            using var stream = File.Create(AssemblyPath);
            return compilation.Emit(stream);
        }

        private void ConvertErrors([NotNull, ItemNotNull] CompilerErrorCollection errors)
        {
            foreach(CompilerError error in errors)
            {
                // Lines that fall outside any event's range, such as the header or the parameter
                // declarations, cannot be attributed to an event and are only traced.
                if(_CodeLineToEvent.ContainsKey(error.Line))
                {
                    _CodeLineToEvent[error.Line].HasError      =  true;
                    // Messages are appended, so an event with several errors collects all of them
                    // in one string with no separator.
                    _CodeLineToEvent[error.Line].ErrorString += error.ErrorText;
                }
                else
                    Trace.TraceError(string.Format("Строка ошибки не определена ({0}): {1}", error.Line, error.ErrorText));
            }
        }

        private void ConvertErrors([NotNull] CompilationResult result)
        {
            foreach(var error in result.ErrorInfos)
            {
                if(_CodeLineToEvent.ContainsKey(error.Line))
                {
                    _CodeLineToEvent[error.Line].HasError      =  true;
                    _CodeLineToEvent[error.Line].ErrorString += error.Description;
                }
                else
                    Trace.TraceError(string.Format("Строка ошибки не определена ({0}): {1}", error.Line, error.Description));
            }
        }

        /// <summary>Печатает ошибки в файл с именем <paramref name="FilePath"/></summary>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="FilePath"/> - <see langword="null"/></exception>
        /// <exception cref="UnauthorizedAccessException">Нет доступа к записи</exception>
        private void PrintErrors([NotNull] String FilePath)
        {
            using var log = new StreamWriter(FilePath, false, Encoding.Unicode);
            log.WriteLine(DateTime.Now);
            log.WriteLine();
            foreach(var e in _Express.Events)
                if(e.HasError)
                {
                    log.WriteLine($"Event {e.Id}: {e.ErrorString}");
                    log.WriteLine();
                }
        }

        [NotNull]
        private async Task PrintErrorsAsync([NotNull] String FilePath, CompilerErrorCollection CompilerErrors)
        {
            using var log = new StreamWriter(FilePath, false, Encoding.Unicode);
            // The log is overwritten on every failed build. It starts with a local timestamp,
            // followed by one entry per failing event and then the raw diagnostics.
            await log.WriteLineAsync(DateTime.Now.ToString(log.FormatProvider)).ConfigureAwait(false);
            await log.WriteLineAsync().ConfigureAwait(false);
            foreach(var e in _Express.Events.Where(e => e.HasError))
            {
                await log.WriteLineAsync($"Event {e.Id}: {e.ErrorString}").ConfigureAwait(false);
                Trace.TraceError("Ошибка компиляции экспресс-анализа: Event {1}[id:{0}] - {2}", e.Id, e.Name, e.ErrorString);
            }

            foreach(CompilerError e in CompilerErrors)
            {
                await log.WriteLineAsync($"Error {e}").ConfigureAwait(false);
                Trace.TraceError("Ошибка компиляции экспресс-анализа: {0}", e);
            }
        }

        [NotNull]
        private async Task PrintErrorsAsync([NotNull] String FilePath, [NotNull] CompilationResult Result)
        {
            using var log = new StreamWriter(FilePath, false, Encoding.Unicode);
            await log.WriteLineAsync(DateTime.Now.ToString(log.FormatProvider)).ConfigureAwait(false);
            await log.WriteLineAsync().ConfigureAwait(false);
            foreach(var e in _Express.Events.Where(e => e.HasError))
            {
                await log.WriteLineAsync($"Event {e.Id}: {e.ErrorString}").ConfigureAwait(false);
                Trace.TraceError("Ошибка компиляции экспресс-анализа: Event {1}[id:{0}] - {2}", e.Id, e.Name, e.ErrorString);
            }

            foreach(var e in Result.ErrorInfos)
            {
                await log.WriteLineAsync($"Error {e}").ConfigureAwait(false);
                Trace.TraceError("Ошибка компиляции экспресс-анализа: {0}", e);
            }
        }

        #endregion

        #region Initialize assembly

        /// <summary>Метод загружает сборку, скомпилированную по коду экспресс-каталога из файла <paramref name="AssemblyFilePath"/> и получает из нее исполняемый интерпретатор и функции отдельных событий экспресс-анализа</summary>
        /// <param name="AssemblyFilePath">Путь к файлу сборки, откомпилированной по коду экспресс-каталога</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="AssemblyFilePath"/> - <see langword="null"/></exception>
        /// <exception cref="InvalidOperationException">Не удалось загрузить сборку, найти класс алгоритма экспресс-анализа или его методы</exception>
        private Boolean InitializeAssembly([NotNull] String AssemblyFilePath)
        {
            //Если имя файла сборки не определено, то выходим из метода
            if(AssemblyFilePath is null)
                throw new ArgumentNullException(nameof(AssemblyFilePath));
            //Если файл сборки не найден, то выходим из метода
            if(!File.Exists(AssemblyFilePath))
                throw new InvalidOperationException("Ошибка загрузки файла сборки " + AssemblyFilePath, new FileNotFoundException("Не найден файл сборки " + AssemblyFilePath));

            //Загружаем сборку по имени файла
            var assembly = AssemblyMaker.LoadAssemblyThroughMemory(AssemblyFilePath);

            // The type and namespace names must match the header template in GenerateSourceFile
            // exactly.
            _InstanceType = assembly.GetType("FendeVel.ExpressCore.DynamicExpressFunctionality");
            if(_InstanceType == null)
                throw new InvalidOperationException("Класс алгоритмов экспресс-анализа FendeVel.ExpressCore.DynamicExpressFunctionality в сборке " + AssemblyFilePath + " не найден");
            var init_method = _InstanceType.GetMethod("Initialize");
            if(init_method is null)
                throw new InvalidOperationException("Метод инициализации Initialize в классе экспресс-анализа FendeVel.ExpressCore.DynamicExpressFunctionality в сборке " + AssemblyFilePath + " не найден");
            // CreateInstance uses the public parameterless constructor, which the generated class
            // gets implicitly.
            _CalcInstance = assembly.CreateInstance("FendeVel.ExpressCore.DynamicExpressFunctionality");

            if(_CalcInstance == null) throw new InvalidOperationException("Не удалось создать алгоритм экспресс-анализа из сборки " + AssemblyFilePath);

            // Initialize stores the container and runs the parameter assignments. It must run
            // before any event function is called, or the parameter fields stay Nothing.
            init_method.Invoke(_CalcInstance, new object[] { _DPC });

            return true;
        }

        /// <summary>Метод загружает сборку, скомпилированную по коду экспресс-каталога из файла <paramref name="AssemblyFilePath"/> и получает из нее исполняемый интерпретатор и функции отдельных событий экспресс-анализа</summary>
        /// <param name="AssemblyFilePath">Путь к файлу сборки, откомпилированной по коду экспресс-каталога</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="AssemblyFilePath"/> - <see langword="null"/></exception>
        /// <exception cref="InvalidOperationException">Не удалось загрузить сборку, найти класс алгоритма экспресс-анализа или его методы</exception>
        [NotNull]
        private async Task<Boolean> InitializeAssemblyAsync([NotNull] String AssemblyFilePath)
        {
            //Если имя файла сборки не определено, то выходим из метода
            if(AssemblyFilePath is null)
                throw new ArgumentNullException(nameof(AssemblyFilePath));
            //Если файл сборки не найден, то выходим из метода
            if(!File.Exists(AssemblyFilePath))
                throw new InvalidOperationException("Ошибка загрузки файла сборки " + AssemblyFilePath, new FileNotFoundException("Не найден файл сборки " + AssemblyFilePath));

            //Загружаем сборку по имени файла
            var assembly = await AssemblyMaker.LoadAssemblyThroughMemoryAsync(AssemblyFilePath).ConfigureAwait(false);

            _InstanceType = assembly.GetType("FendeVel.ExpressCore.DynamicExpressFunctionality");
            if(_InstanceType == null)
                throw new InvalidOperationException("Класс алгоритмов экспресс-анализа FendeVel.ExpressCore.DynamicExpressFunctionality в сборке " + AssemblyFilePath + " не найден");
            var init_method = _InstanceType.GetMethod("Initialize");
            if(init_method is null)
                throw new InvalidOperationException("Метод инициализации Initialize в классе экспресс-анализа FendeVel.ExpressCore.DynamicExpressFunctionality в сборке " + AssemblyFilePath + " не найден");
            _CalcInstance = assembly.CreateInstance("FendeVel.ExpressCore.DynamicExpressFunctionality");

            if(_CalcInstance == null) throw new InvalidOperationException("Не удалось создать алгоритм экспресс-анализа из сборки " + AssemblyFilePath);

            // Initialize is run through the Async helper with the same single container argument
            // as the synchronous path.
            await init_method.Async(_CalcInstance, _DPC, (method, instance, dpc) => method.Invoke(instance, new object[] { dpc }))
                             .ConfigureAwait(false);

            return true;
        }
        #endregion

        /// <summary>Получить функцию экспресс-анализа, которая надо будет выполнить для получения значения события по его номеру <paramref name="id"/> и уровню события <paramref name="level"/></summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CanBeNull]
        private EventAlgorithmDelegate GetFailFunction(in Int32 id, in Int32 level) => (EventAlgorithmDelegate)Delegate.CreateDelegate(typeof(EventAlgorithmDelegate), _CalcInstance ?? throw new InvalidOperationException(), EventFunctionName(id, level));
    }
}
