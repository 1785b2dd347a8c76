/*
 * Turns a derived parameter's algorithm text into a compiled DLL with Roslyn, caches that DLL on
 * disk beside a saved ".algo" copy of the source, and loads it to create the parameter's
 * calculator object. CompileAsync and InitializeAsync build the same folder and file paths from
 * the cleaned parameter name. Both then ask FileObsolensceAsync whether the cached DLL can be
 * reused, have the translator generate its code file, and compile that file through Compile and
 * GetCompilation. InitializeAsync then loads the DLL from bytes, using a process-wide cache keyed
 * by ParameterAssemblyHash, and stores the instance in CalcInstance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using MathCore.Annotations;

using Microsoft.CodeAnalysis;

using CodeAnalysis = Microsoft.CodeAnalysis;

using static System.Array;
using static System.Environment;
using static System.IO.File;

namespace FendeVel.ContainerCore.InterpreterCore;

/// <summary>
/// Holds one translator per derived parameter; CalcInstance is only set after a successful
/// InitializeAsync or load call, so it stays null until then.
/// </summary>
public sealed class AssemblyMaker : IDisposable
{
    #region Hearder fields

    /// <summary>
    /// Four metadata references given to every compilation: netstandard, System.Runtime, the core
    /// library holding object, and the assembly that defines ParametersContainer, so generated code
    /// can use that type.
    /// </summary>
    public static readonly IReadOnlyList<string> ReferencedAssemblies = [Assembly.Load("netstandard").Location,
      Assembly.Load("System.Runtime").Location,
      typeof(object).Assembly.Location,
      ParameterContainerAssemblyPath];
    private static string ParameterContainerAssemblyPath => typeof(ParametersContainer).Assembly.Location;
    /// <summary>
    /// A cached DLL whose last write time is earlier than this container assembly's is treated as
    /// stale and rebuilt. The value is read once, when the type is first used.
    /// </summary>
    public static DateTime MaxLastWriteTime { get; } = GetLastWriteTime(ParameterContainerAssemblyPath);

    #endregion

    #region Properties

    private AlgorithmProgram _CalcInstance = null!;
    /// <summary>
    /// Kept only to reach the type Calculator.Program after loading; Dispose clears it.
    /// </summary>
    private Assembly? _Assembly;

    public AlgorithmTranslator Translator { get; }

    /// <summary>
    /// One log file per interpreter folder, shared by all parameters of the container; each compile
    /// or initialize deletes it first, so it holds only the latest failure.
    /// </summary>
    public string LogFile { get; }

    public AlgorithmProgram CalcInstance
    {
        get => _CalcInstance;
        private set => _CalcInstance = value;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Only builds the translator and the log path; nothing is compiled or loaded until
    /// CompileAsync or InitializeAsync runs.
    /// </summary>
    public AssemblyMaker(InterpreterLanguage Language, DerivedParameter Parameter)
    {
        Translator = new(Language, Parameter);
        LogFile = Path.Combine(Parameter.DPC.InterpterFolderPath, "Log.txt");
    }

    #endregion

    /// <summary>
    /// The platform's invalid file-name characters, cached once for ClearParameterName.
    /// </summary>
    private static readonly char[] __InvalidPathChars = Path.GetInvalidFileNameChars();

    /// <summary>
    /// Replaces both slash kinds and every invalid file-name character with '_', so "A/B" becomes
    /// "A_B" on any platform. CompileAsync and InitializeAsync use RemoveInvalidChars instead,
    /// which replaces the same set of characters.
    /// </summary>
    [NotNull]
    public static string ClearParameterName([NotNull] string ParameterName) =>
        __InvalidPathChars.Aggregate(ParameterName
                                    .Replace('/', '_')
                                    .Replace('\\', '_'),
                                    (path, c) => path.Replace(c, '_'));

    /// <summary>
    /// Returns null when the cached DLL is current and Forced is false. Otherwise it rewrites the
    /// .algo file, regenerates and compiles the code, and returns the result. On failure the result
    /// has Success false and the errors are appended to LogFile.
    /// </summary>
    public async Task<CompilationResult?> CompileAsync([NotNull] string GlobalVariableDefinition,
                                                      [NotNull] string InitializeAlgorithm,
                                                      [NotNull] string Algorithm,
                                                      [NotNull] string AlgorithmReadinessDrop,
                                                      [NotNull] string ParameterName,
                                                      InterpreterLanguage Language,
                                                      bool Forced = false,
                                                      CancellationToken Cancel = default)
    {
        if (Algorithm is null) throw new ArgumentNullException(nameof(Algorithm));

        // The cleaned name is both the folder name and the file stem, so "A/B" gives folder "A_B"
        // holding "A_B.dll" and "A_B.algo".
        var parameter_name_clear = RemoveInvalidChars(ParameterName);

        var parameter_folder     = Path.Combine(Translator.Parameter.DPC.InterpterFolderPath, parameter_name_clear);
        var assembly_file        = Path.Combine(parameter_folder, parameter_name_clear + ".dll");
        // The comparison text joins the algorithm and the readiness drop under fixed headers, so a
        // change to either one marks the DLL as stale.
        var algorithm_source     = GetAlgoFileContent(Algorithm, AlgorithmReadinessDrop);
        var algorithm_file       = Path.Combine(parameter_folder, parameter_name_clear + ".algo");
        // With Forced the check is skipped entirely, so a stale DLL is not deleted here; Compile
        // recreates the file anyway.
        var full_obsolensce_test = Forced || await FileObsolensceAsync(parameter_name_clear,
                                                                       assembly_file,
                                                                       algorithm_file,
                                                                       algorithm_source, Cancel)
                                            .ConfigureAwait(false);
        if (full_obsolensce_test)
        {
            var algorithm_file_info = new FileInfo(algorithm_file);
            if (!algorithm_file_info.Directory.Exists) algorithm_file_info.Directory.Create();
            // The .algo file is saved in UTF-16 before compiling, because IsAlgorithmChanged reads
            // it back with the same encoding to compare it on later calls.
            using var writer = new StreamWriter(algorithm_file_info.Create(), Encoding.Unicode);
            await writer.WriteAsync(algorithm_source).ConfigureAwait(false);
        }
        else return null;

        var log_file = LogFile;

        // Removing the old log means a successful compile leaves no error text from an earlier
        // run.
        if (Exists(log_file)) Delete(log_file);

        // The code file must be generated before compiling, because Compile reads
        // Translator.PathOfTranslatedAlgorithm from disk.
        await Translator.GenerateCodeFileAsync(true, Cancel).ConfigureAwait(false);
        await AlgorithmTranslator.WriteTranslatedAlgorithmAsync(algorithm_file, algorithm_source, Cancel).ConfigureAwait(false);

        var compile_result = Compile(Translator.PathOfTranslatedAlgorithm, assembly_file, Language);
        if (compile_result.Success) return compile_result;

        // The log records the raw Algorithm argument, not the combined text with the drop section.
        await WriteErrorLogAsync(log_file, Algorithm, compile_result, Cancel).ConfigureAwait(false);

        return compile_result;
    }

    /// <summary>
    /// The header lines are part of the comparison text, so changing them makes every saved .algo
    /// differ and forces a rebuild of every DLL.
    /// </summary>
    [NotNull]
    private static string GetAlgoFileContent(string Algorithm, string AlgorithmReadinessDrop) =>
        "------------------------ Algorithm ----------------------" +
        NewLine +
        Algorithm +
        NewLine +
        "--------------------- Algorithm drop --------------------" +
        NewLine +
        AlgorithmReadinessDrop;

    /// <summary>
    /// A character class built from the invalid file-name characters plus both slashes; each match
    /// is replaced by '_'.
    /// </summary>
    private static readonly Regex __RemoveInvalidChars =
        new($"[{Regex.Escape(string.Join("", Path.GetInvalidFileNameChars().Append('\\').Append('/')))}]");

    [NotNull]
    internal static string RemoveInvalidChars([NotNull] in string str) =>
        __RemoveInvalidChars.Replace(str, "_");

    /// <summary>
    /// Returns true once CalcInstance is created, or false if no DLL exists at load time. It throws
    /// InvalidOperationException when compilation fails.
    /// </summary>
    public async ValueTask<bool> InitializeAsync(CancellationToken Cancel = default)
    {
        #region Name paths

        // The same folder and file names as CompileAsync: RemoveInvalidChars of the Russian name.
        var parameter_name = RemoveInvalidChars(Translator.Parameter.NameRus);
        var dpc            = Translator.Parameter.DPC;
        var language       = Translator.Language;
        var folder_path    = Path.Combine(dpc.InterpterFolderPath, parameter_name);
        var assembly_file  = Path.Combine(folder_path, parameter_name + ".dll");

        var parameter_algorithm = Translator.Parameter.Algorithm;
        var algorithm_source    = GetAlgoFileContent(parameter_algorithm, Translator.Parameter.AlgorithmReadinessDrop);
        var algorithm_file      = Path.Combine(folder_path, parameter_name + ".algo");
        // Only the side effect is wanted here: a stale DLL is deleted, so the Exists check below
        // decides whether to rebuild.
        _ = await FileObsolensceAsync(parameter_name, assembly_file, algorithm_file, algorithm_source, Cancel)
           .ConfigureAwait(false);

        var log_file_path = LogFile;
        if (Exists(log_file_path)) Delete(log_file_path);

        #endregion

        await Translator.GenerateCodeFileAsync(true, Cancel).ConfigureAwait(false);

        // A current DLL is loaded as it is, without compiling again.
        if (Exists(assembly_file)) return await LoadAssemblyAsync(assembly_file, dpc, Cancel).ConfigureAwait(false);

        Trace.TraceInformation("Файл сборки параметра {0} отсутствует. Компилирую сборку.", parameter_name);

        // Throws on compile errors before the .algo file is written, so a failed build never saves
        // source text that would later make a broken DLL look current.
        CompileAndBuildAssembly(parameter_name, assembly_file, log_file_path, parameter_algorithm, language);
        WriteAllText(algorithm_file, algorithm_source, Encoding.Unicode);

        return await LoadAssemblyAsync(assembly_file, dpc, Cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Synchronous form of FileObsolensceAsync with no result. Unlike that method, it keeps a
    /// zero-length DLL when its timestamp and .algo still match.
    /// </summary>
    private static void FileObsolensce([NotNull] string ParameterName,
                                     [NotNull] string AssemblyPath,
                                     [NotNull] string AlgorithmPath,
                                     [NotNull] string AlgorithmSource)
    {
        if (!Exists(AssemblyPath)) return;

        // The DLL is kept only when it is not older than the container assembly and the saved
        // source equals the current one.
        if (GetLastWriteTime(AssemblyPath) >= MaxLastWriteTime && !IsAlgorithmChanged(AlgorithmPath, AlgorithmSource))
            return;

        Trace.TraceInformation("Файл сборки параметра {0} устарел. Удаляю файл.", ParameterName);
        // Up to three delete attempts, 100 ms apart; the third IO or access failure is rethrown to
        // the caller.
        for (var i = 1; i <= 3; i++)
            try
            {
                Delete(AssemblyPath);
                break;
            }
            catch (IOException e)
            {
                Trace.TraceWarning("Ошибка {0}/3 доступа к файлу {1}\r\n{2}", i, AssemblyPath, e);
                if (i == 3) throw;
                Thread.Sleep(100);
            }
            catch (UnauthorizedAccessException e)
            {
                Trace.TraceWarning("Ошибка {0}/3  получения прав доступа к файлу {1}\r\n{2}", i, AssemblyPath, e);
                if (i == 3) throw;
                Thread.Sleep(100);
            }
    }

    /// <summary>
    /// Returns true when the DLL must be rebuilt: it is missing, empty, or was just deleted as
    /// stale. Returns false when it can be reused.
    /// </summary>
    private static async Task<bool> FileObsolensceAsync([NotNull] string ParameterName,
                                                       [NotNull] string AssemblyPath,
                                                       [NotNull] string AlgorithmPath,
                                                       [NotNull] string AlgorithmSource,
                                                       CancellationToken Cancel = default)
    {
        var file = new FileInfo(AssemblyPath);
        // An empty DLL, such as one left by a failed emit, always counts as stale; it is not
        // deleted here because Compile overwrites it.
        if (!file.Exists || file.Length == 0) return true;

        // The .algo file is only read when the timestamp test passes, which avoids a file read for
        // DLLs that are stale anyway.
        var result = GetLastWriteTime(AssemblyPath) >= MaxLastWriteTime;
        if (result)
            result = !await IsAlgorithmChangedAsync(AlgorithmPath, AlgorithmSource, Cancel).ConfigureAwait(false);

        if (result) return false;

        Trace.TraceInformation("Файл сборки параметра {0} устарел. Удаляю файл.", ParameterName);
        // Same retry scheme as the synchronous version. Cancelling during a delay throws
        // OperationCanceledException instead of retrying.
        for (var i = 1; i <= 3; i++)
            try
            {
                file.Delete();
                break;
            }
            catch (IOException e)
            {
                Trace.TraceWarning("Ошибка {0}/3 доступа к файлу {1}\r\n{2}", i, AssemblyPath, e);
                if (i == 3) throw;
                await Task.Delay(100, Cancel).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException e)
            {
                Trace.TraceWarning("Ошибка {0}/3  получения прав доступа к файлу {1}\r\n{2}", i, AssemblyPath, e);
                if (i == 3) throw;
                await Task.Delay(100, Cancel).ConfigureAwait(false);
            }

        return true;
    }

    /// <summary>
    /// A missing .algo file counts as changed. string.Equals compares ordinally, so any difference
    /// in case or whitespace forces a rebuild.
    /// </summary>
    private static bool IsAlgorithmChanged([NotNull] string AlgorithmFile, [NotNull] string Algorithm)
    {
        if (!Exists(AlgorithmFile)) return true;
        var saved_algorithm = ReadAllText(AlgorithmFile, Encoding.Unicode);
        return !string.Equals(saved_algorithm, Algorithm);
    }

    /// <summary>
    /// Throws at once if already cancelled. Otherwise it reads the whole file in UTF-16 and
    /// compares it ordinally with the current text.
    /// </summary>
    private static async Task<bool> IsAlgorithmChangedAsync([NotNull] string AlgorithmFile,
                                                           [NotNull] string Algorithm,
                                                           CancellationToken Cancel = default)
    {
        Cancel.ThrowIfCancellationRequested();

        if (!Exists(AlgorithmFile)) return true;
        using var reader          = new StreamReader(AlgorithmFile, Encoding.Unicode);
        var       saved_algorithm = await reader.ReadToEndAsync().WithCancellation(Cancel).ConfigureAwait(false);
        return !string.Equals(saved_algorithm, Algorithm);
    }

    private static string GetErrorString(CompilationResult Result) => string
       .Join(",", Result.ErrorInfos.Select(e => $"Error {e.Id}[{e.Line + 1}:{e.Column + 1}] - {e.Description}"));

    /// <summary>
    /// Synchronous compile used by InitializeAsync; it turns failure into an exception after
    /// logging, where CompileAsync returns the failed result.
    /// </summary>
    private void CompileAndBuildAssembly([NotNull] string                   ParameterName,
                                       [NotNull] string                   AssemblyPath,
                                       [NotNull] string                   LogFilePath,
                                       [NotNull] string                   Algorithm,
                                       in InterpreterLanguage             Language)
    {
        var compile_result = Compile(Translator.PathOfTranslatedAlgorithm, AssemblyPath, Language);
        if (compile_result.Success) return;
        WriteErrorLog(LogFilePath, Algorithm, compile_result);
        // GetErrorString already returns one joined string, so the outer Join only passes that
        // string through.
        throw new InvalidOperationException("Ошибка сборки файла библиотеки параметра " + ParameterName + ":" +
                                            NewLine + " " + string.Join(NewLine, GetErrorString(compile_result)));
    }

    /// <summary>
    /// Emits straight into the DLL path, creating or truncating it, and wraps the emit result in a
    /// CompilationResult tied to that path.
    /// </summary>
    [NotNull]
    private static CompilationResult Compile([NotNull] string SourcePath, [NotNull] string AssemblyPath, in InterpreterLanguage Language)
    {
        var info        = new FileInfo(AssemblyPath);
        var source_code = ReadAllText(SourcePath);
        var precompile  = GetCompilation(Language, AssemblyPath, source_code);
        Microsoft.CodeAnalysis.Emit.EmitResult? emit_result;
        // The stream is closed before the length check below, so the final file size is known when
        // it is read.
        using (var dll = info.Create())
            emit_result = precompile.Emit(dll);

        var result = new CompilationResult(emit_result, AssemblyPath);
        if (result.Success)
        {
            Trace.TraceInformation("Компиляция {0} выполнена успешно", Path.GetFileName(AssemblyPath));
            return result;
        }

        // Refresh is needed because FileInfo caches the length from before the emit; without it an
        // empty file could be missed.
        info.Refresh();
        // Only an empty file is removed; a failed emit that wrote bytes leaves the file, and
        // FileObsolensceAsync later judges it by timestamp and .algo.
        if (info.Length == 0) info.Delete();
        Trace.TraceWarning("Ошибки при компиляции {0}:{1}{2}",
                  Path.GetFileName(AssemblyPath),
                  Environment.NewLine,
                  GetErrorString(result));

        return result;
    }

    /// <summary>
    /// The assembly name comes from the DLL file name without its extension, so "A_B.dll" compiles
    /// as assembly "A_B". Both languages build a Debug-optimized library against
    /// ReferencedAssemblies.
    /// </summary>
    private static Compilation GetCompilation(InterpreterLanguage Language, string AssemblyPath, string SourceCode)
    {
        // Deferred LINQ: the reference files are read when the compilation enumerates them, not on
        // this line.
        var references           = ReferencedAssemblies.Select(r => MetadataReference.CreateFromFile(r!));
        var assembly_file_name   = Path.GetFileNameWithoutExtension(AssemblyPath);

        switch (Language)
        {
            case InterpreterLanguage.CSharp:
                {
                    var source_tree = CodeAnalysis
                       .CSharp
                       .CSharpSyntaxTree
                       .ParseText(SourceCode);
                    var compilation_option = new CodeAnalysis
                       .CSharp
                       .CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Debug);
                    return CodeAnalysis
                       .CSharp
                       .CSharpCompilation
                       .Create(assembly_file_name, [source_tree], references, compilation_option);
                }

            case InterpreterLanguage.VisualBasic:
                {
                    var source_tree = CodeAnalysis
                       .VisualBasic
                       .VisualBasicSyntaxTree
                       .ParseText(SourceCode);
                    var compilation_option = new CodeAnalysis
                       .VisualBasic
                       .VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                                                      optimizationLevel: OptimizationLevel.Debug);
                    return CodeAnalysis
                       .VisualBasic
                       .VisualBasicCompilation
                       .Create(assembly_file_name, [source_tree], references, compilation_option);
                }

            // Any other language value throws before a DLL file is created.
            default: throw new ArgumentOutOfRangeException(nameof(Language), Language, null);
        }
    }

    /// <summary>
    /// Appends in UTF-16; because callers delete LogFile first, the file normally holds one
    /// compile's errors.
    /// </summary>
    private static void WriteErrorLog([NotNull] string FileName, [NotNull] string Algorithm, [NotNull] CompilationResult Result)
    {
        using var writer = new StreamWriter(FileName, true, Encoding.Unicode);
        writer.WriteLine("Error in compilation of algorithm: {0}", Algorithm);
        writer.WriteLine("Compile time: {0}", DateTime.Now);
        writer.WriteLine(new string('-', 20));
        foreach (var error in Result.Errors)
        {
            writer.WriteLine(error);
            writer.WriteLine();
        }
    }

    /// <summary>
    /// Same layout as WriteErrorLog. Cancellation is checked before each error, and a cancelled
    /// write deletes the partial log and rethrows.
    /// </summary>
    private static async Task WriteErrorLogAsync([NotNull] string             FileName,
                                               [NotNull] string             Algorithm,
                                               [NotNull] CompilationResult  Result,
                                               CancellationToken            Cancel = default)
    {
        try
        {
            using var log = new StreamWriter(FileName, true, Encoding.Unicode);
            await log.WriteLineAsync("Error in compilation of algorithm: " + Algorithm).ConfigureAwait(false);
            await log.WriteLineAsync(string.Format("Compile time: {0}", DateTime.Now)).ConfigureAwait(false);
            await log.WriteLineAsync(new string('-', 20));

            foreach (var error in Result.Errors)
            {
                Cancel.ThrowIfCancellationRequested();
                await log.WriteLineAsync(error).ConfigureAwait(false);
                await log.WriteLineAsync().ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            File.Delete(FileName);
            throw;
        }
    }

    /// <summary>
    /// Convenience overloads that reject a null path and pass on a FileInfo.
    /// </summary>
    [NotNull]
    public static Assembly LoadAssemblyThroughMemory([NotNull] string AssemblyPath) =>
        LoadAssemblyThroughMemory(new FileInfo(AssemblyPath ?? throw new ArgumentNullException(nameof(AssemblyPath))));

    [NotNull]
    [ItemNotNull]
    public static ValueTask<Assembly> LoadAssemblyThroughMemoryAsync([NotNull] string AssemblyPath, CancellationToken Cancel = default) =>
        LoadAssemblyThroughMemoryAsync(new FileInfo(AssemblyPath ?? throw new ArgumentNullException(nameof(AssemblyPath))), Cancel);

    /// <summary>
    /// Process-wide cache shared by all instances: a DLL whose path and content digest match an
    /// earlier load reuses that Assembly instead of loading it again.
    /// </summary>
    private static readonly ConcurrentDictionary<ParameterAssemblyHash, Assembly> __ParameterAssemblies = new();

    /// <summary>
    /// Looks up the cache first, otherwise reads the file into a byte array and loads from the
    /// bytes, so the DLL file stays free to be deleted or rewritten.
    /// </summary>
    [NotNull]
    public static Assembly LoadAssemblyThroughMemory([NotNull] FileInfo AssemblyFile)
    {
        if (AssemblyFile == null) throw new ArgumentNullException(nameof(AssemblyFile));

        // Building the key hashes the whole file, so a cache hit still reads the DLL once.
        var assembly_info = new ParameterAssemblyHash(AssemblyFile);
        if (__ParameterAssemblies.TryGetValue(assembly_info, out var assembly)) return assembly;

        // The MemoryStream wraps this fixed-size array, so it cannot grow past the length FileInfo
        // reported.
        var parameter_assembly = new byte[AssemblyFile.Length];
        using (var file_stream = AssemblyFile.OpenRead())
        using (var memory_stream = new MemoryStream(parameter_assembly))
        {
            var buffer = new byte[1024];
            int lenght;
            while ((lenght = file_stream.Read(buffer, 0, 1024)) > 0) memory_stream.Write(buffer, 0, lenght);
        }

        assembly = Assembly.Load(parameter_assembly);
        // If another thread cached the same key first, TryAdd fails and this call returns its own
        // freshly loaded assembly, which is not cached.
        _ = __ParameterAssemblies.TryAdd(assembly_info, assembly);
        return assembly;
    }

    /// <summary>
    /// Async form of the memory load; it also throws FileNotFoundException from GetHashAsync when
    /// the file is missing.
    /// </summary>
    [ItemNotNull]
    public static async ValueTask<Assembly> LoadAssemblyThroughMemoryAsync([NotNull] FileInfo  AssemblyFile,
                                                                         CancellationToken Cancel = default)
    {
        if (AssemblyFile == null) throw new ArgumentNullException(nameof(AssemblyFile));
        var assembly_info = await ParameterAssemblyHash.GetHashAsync(AssemblyFile).ConfigureAwait(false);
        if (__ParameterAssemblies.TryGetValue(assembly_info, out var assembly)) return assembly;

        var assembly_data = new byte[AssemblyFile.Length];
        using (var file_stream = AssemblyFile.OpenRead())
        using (var memory_stream = new MemoryStream(assembly_data))
        {
            var buffer = new byte[1024];
            int count;
            while ((count = await file_stream
                           .ReadAsync(buffer, 0, 1024, Cancel)
                           .ConfigureAwait(false)) > 0)
                await memory_stream.WriteAsync(buffer, 0, count, Cancel).ConfigureAwait(false);
        }

        assembly = Assembly.Load(assembly_data);
        _ = __ParameterAssemblies.TryAdd(assembly_info, assembly);
        return assembly;
    }

    /// <summary>
    /// Creates Calculator.Program with DPC as its constructor argument and casts it to
    /// AlgorithmProgram. A missing file only logs a warning and returns false.
    /// </summary>
    private bool LoadAssembly([NotNull] string AssemblyFile, ParametersContainer DPC)
    {
        if (!Exists(AssemblyFile))
        {
            Trace.TraceWarning("Отсутствует файл сборки параметра {0}", AssemblyFile);
            return false;
        }
        _Assembly = LoadAssemblyThroughMemory(AssemblyFile);
        var instance = ((AlgorithmProgram)Activator.CreateInstance(_Assembly.GetType("Calculator.Program"), DPC))
           .NotNull("Не удалось создать объект алгоритма " + AssemblyFile);
        CalcInstance = instance;
        return true;
    }

    /// <summary>
    /// Async form used by InitializeAsync; it sets _Assembly and CalcInstance the same way.
    /// </summary>
    private async ValueTask<bool> LoadAssemblyAsync([NotNull] string AssemblyFile,
                                                   ParametersContainer DPC,
                                                   CancellationToken Cancel = default)
    {
        if (!Exists(AssemblyFile))
        {
            Trace.TraceWarning("Отсутствует файл сборки параметра {0}", AssemblyFile);
            return false;
        }
        var assembly = await LoadAssemblyThroughMemoryAsync(AssemblyFile, Cancel);
        _Assembly = assembly;
        var instance = ((AlgorithmProgram)Activator.CreateInstance(_Assembly.GetType("Calculator.Program"), DPC))
           .NotNull("Не удалось создать объект алгоритма " + AssemblyFile);
        CalcInstance = instance;
        return true;
    }

    #region Implementation of IDisposable

    /// <summary>
    /// Makes Dispose idempotent: a second call does not dispose the translator again.
    /// </summary>
    private bool _Disposed;

    /// <summary>
    /// Only clears this instance's reference; the static cache still holds the Assembly, and
    /// CalcInstance is not reset.
    /// </summary>
    public void Dispose()
    {
        if (_Disposed) return;
        Translator.Dispose();
        _Assembly = null;

        _Disposed = true;
    }

    /// <summary>
    /// Cache key built from a DLL's path and content digest. Equality and hashing use only the
    /// combined int, and the path is kept just for conversion back to FileInfo.
    /// </summary>
    private readonly struct ParameterAssemblyHash : IEquatable<ParameterAssemblyHash>, IStructuralEquatable
    {
        [NotNull] private readonly string _FullPath;
        private readonly int _FileHash;

        /// <summary>
        /// After yielding, it computes the digest synchronously and folds it the same way as the
        /// constructor, so both paths give equal keys for the same file.
        /// </summary>
        public static async Task<ParameterAssemblyHash> GetHashAsync([NotNull] FileInfo file)
        {
            if (file is null) throw new ArgumentNullException(nameof(file));
            if (!file.Exists) throw new FileNotFoundException(file.FullName);
            await Task.Yield().ConfigureAwait(false);
            var md5 = file.ComputeMD5();
            // Folds the digest bytes: starting from byte 0, each next byte is mixed in as result *
            // 397 XOR byte. Bytes 2 then 5 give 2 * 397 = 794, and 794 ^ 5 = 799.
            var result = (int)md5[0];
            for (var i = 1; i < md5.Length; i++)
            {
                result *= 397;
                result ^= md5[i];
            }
            // The path's string hash is mixed in last, so identical DLLs in different folders get
            // different keys. String hashes differ between processes, so keys are only meaningful
            // inside one process.
            result = result * 397 ^ file.FullName.GetHashCode();
            var path = file.FullName;
            return new(in path, in result);
        }

        /// <summary>
        /// Unlike GetHashAsync, it does not check that the file exists first.
        /// </summary>
        public ParameterAssemblyHash([NotNull] FileInfo file)
        {
            if (file is null) throw new ArgumentNullException(nameof(file));
            _FullPath = file.FullName;
            var md5 = file.ComputeMD5();
            var hash = (int)md5[0];
            for (var i = 1; i < md5.Length; i++)
            {
                hash *= 397;
                hash ^= md5[i];
            }
            _FileHash = hash * 397 ^ _FullPath.GetHashCode();
        }

        private ParameterAssemblyHash([NotNull] in string FullPath, in int FileHash)
        {
            _FullPath = FullPath ?? throw new ArgumentNullException(nameof(FullPath));
            _FileHash = FileHash;
        }

        public override bool Equals(object obj) => obj is ParameterAssemblyHash hash && base.Equals(hash);
        /// <summary>
        /// Two keys are equal when their folded ints match; the stored paths are not compared.
        /// </summary>
        public bool Equals(ParameterAssemblyHash other) => _FileHash == other._FileHash;
        public bool Equals(object other, IEqualityComparer comparer) =>
            other is ParameterAssemblyHash hash && hash._FileHash == _FileHash;
        public override int GetHashCode() => _FileHash;
        public int GetHashCode(IEqualityComparer comparer) => _FileHash;

        /// <summary>
        /// Lets a FileInfo be used directly where a key is expected; each conversion hashes the
        /// file's contents.
        /// </summary>
        public static implicit operator ParameterAssemblyHash([NotNull] FileInfo file) => new(file);

        /// <summary>
        /// Rebuilds a FileInfo from the stored full path, giving a fresh object each time.
        /// </summary>
        [NotNull]
        public static implicit operator FileInfo(ParameterAssemblyHash info) => new(info._FullPath);
    }

    #endregion
}
