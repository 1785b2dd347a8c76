/*
 * Reads a binary recording made of fixed-size subframes of 16-bit words, each starting with one of
 * four sync words, and turns chosen words into time-stamped parameter values. Open or OpenAsync
 * detects the rose format from the second byte and computes FileDuration, and later reads use both
 * values. CheckFileValidity samples sync words to judge whether the given subframe size fits the
 * file. ReadParameters and its async twin attach per-subframe delegates and feed DataLoaders in
 * one pass, while the EnumValues methods yield Registration values lazily. A superframe counter
 * parameter, read as frames go by, decides which superframe-specific parameters apply to each
 * subframe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MathCore;
using MathCore.Annotations;

// ReSharper disable UseNameofExpression
// ReSharper disable InconsistentNaming

namespace FendeVel.ContainerCore.Readers;

using DataLoader = RegistrationSequence.DataLoader;

/// <summary>
/// Time is measured in subframes throughout: a value at word w of subframe n gets time n + w /
/// WordsInSubframe.
/// </summary>
public class Arinc717Reader
{
    #region Fields

    /// <summary>
    /// Counter whose value, read from its own words, selects which superframe-specific parameters
    /// apply; it is loaded alongside ordinary parameters but filtered out of the caller's list.
    /// </summary>
    private readonly Arinc717Parameter _SuperframeParameter;
    private readonly String _FilePath;

    #endregion

    #region Properties

    /// <summary>
    /// Every buffer size, frame time and word filter is derived from this, so changing it after
    /// Open leaves FileDuration stale.
    /// </summary>
    public Int32 WordsInSubframe { get; set; }

    public Boolean IsRoseFile { get; set; }

    /// <summary>
    /// Length of the file in subframes rather than seconds; it is passed to LoadData as the time
    /// horizon.
    /// </summary>
    public Double FileDuration { get; private set; }

    #endregion

    #region Constructos

    /// <summary>
    /// FilePath is only stored; nothing is opened until a read method runs.
    /// </summary>
    public Arinc717Reader(String FilePath, Int32 WordsInSubframe, Parameter SuperframeParameter)
    {
        _FilePath = FilePath;
        this.WordsInSubframe = WordsInSubframe;
        // Without a superframe counter in the catalogue no frame selects superframe parameters.
        _SuperframeParameter = SuperframeParameter as Arinc717Parameter ?? new Arinc717Parameter { Subframes = new bool[4] };
    }

    #endregion

    private BinaryReader GetFileReader(Int32 BufferLength = 0) => new BinaryReader(GetFileStream(BufferLength));

    /// <summary>
    /// Each call opens a new handle owned by the caller. Rose files are wrapped with the subframe
    /// size in bytes; other files are buffered only when a positive size is given.
    /// </summary>
    internal Stream GetFileStream(Int32 BufferLength = 0) => IsRoseFile
        ? new RoseFrameStream(File.OpenRead(_FilePath), WordsInSubframe * 2)
        : BufferLength <= 0
        ? File.OpenRead(_FilePath)
        : new BufferedStream(File.OpenRead(_FilePath), BufferLength);

    public void Open()
    {
        using var file = GetFileReader();
        // The first byte is skipped; only the second byte decides the format.
        file.ReadByte();
        var sv = file.ReadByte();
        IsRoseFile = sv is RoseSeparator.HiByte0 or RoseSeparator.HiByte1;
        // Rose files carry two extra words per subframe, hence the added 2. Example: a plain
        // 51,200-byte file with 256 words per subframe gives 51200 / 256 / 2 = 100 subframes.
        FileDuration = (Double)file.BaseStream.Length / (WordsInSubframe + (IsRoseFile ? 2 : 0)) / 2;
    }

    public async Task OpenAsync(CancellationToken Cancel = default)
    {
        using var file = GetFileStream();
        var data = new Byte[2];
        // Only the first two bytes are needed; the format test mirrors Open.
        await file.ReadAsync(data, 0, data.Length, Cancel).ConfigureAwait(false);
        IsRoseFile = data[1] is RoseSeparator.HiByte0 or RoseSeparator.HiByte1;
        FileDuration = (Double)file.Length / (WordsInSubframe + (IsRoseFile ? 2 : 0)) / 2;
    }

    /// <summary>
    /// Samples up to 100 sync words one subframe apart and counts pairs that follow the 1-2-3-4-1
    /// cycle. Returns true when 100 minus that count is below Treshold; with the default 50, more
    /// than 50 in-order pairs are needed. The first comparison is against zero, so at most 99 pairs
    /// can count.
    /// </summary>
    public Boolean CheckFileValidity(Int32 Treshold = 50)
    {
        var last_sync = (UInt16)0;
        var consequent_subframes_count = 0;
        // The sync word is read on its own, so the rest of a subframe is its byte size minus two.
        var bytes_to_read = WordsInSubframe * 2 - 2;
        var subframe_buffer = new Byte[bytes_to_read];
        var sync_word_buffer = new Byte[2];
        using (var flight_data_file = GetFileStream(WordsInSubframe * 200))
        {
            // After skipping the first word and reading the remaining bytes, the stream sits on
            // the next subframe's sync word.
            flight_data_file.Seek(2, SeekOrigin.Current); // сдвиг на одно слово

            var random_read = flight_data_file.Read(subframe_buffer, 0, bytes_to_read);
            for (var index = 0; random_read == bytes_to_read && index < 100; index++)
            {
                // если осталось мало данных - выход
                if (flight_data_file.Length - flight_data_file.Position < bytes_to_read + 4) break;
                // Reads the next sync word; the tail read below then brings the stream to the
                // following one.
                flight_data_file.Read(sync_word_buffer, 0, 2);
                var current_sync = BitConverter.ToUInt16(sync_word_buffer, 0);

                if (SubframesConsequent(last_sync, current_sync))
                    consequent_subframes_count++;

                last_sync = current_sync;
                // перемещаемся на следующий кадр
                random_read = flight_data_file.Read(subframe_buffer, 0, bytes_to_read);
            }
        }
        // A file only a few subframes long breaks out early with a low count and is reported
        // invalid.
        return 100 - consequent_subframes_count < Treshold;
    }

    /// <summary>
    /// Same sampling as CheckFileValidity, with cancellation passed to every read and progress
    /// given as the fraction of the 100 samples done.
    /// </summary>
    public async Task<Boolean> CheckFileValidityAsync(
        Int32 Treshold = 50,
        IProgress<double> Progress = null,
        CancellationToken Cancel = default)
    {
        var previous_sync = (UInt16)0;
        var consequent_subframes_count = 0;
        var bytes_to_read = WordsInSubframe * 2 - 2;
        var subframe_buffer = new Byte[bytes_to_read];
        var sync_word_buffer = new Byte[2];
        using var flight_data_file = GetFileStream(WordsInSubframe * 200);
        flight_data_file.Seek(2, SeekOrigin.Current); // сдвиг на одно слово

        var random_read = await flight_data_file.ReadAsync(subframe_buffer, 0, bytes_to_read, Cancel)
            .ConfigureAwait(false);

        for (var index = 0; random_read == bytes_to_read && index < 100; index++)
        {
            // если осталось мало данных - выход
            if (flight_data_file.Length - flight_data_file.Position < bytes_to_read + 4) break;

            await flight_data_file.ReadAsync(sync_word_buffer, 0, 2, Cancel).ConfigureAwait(false);
            var current_sync = BitConverter.ToUInt16(sync_word_buffer, 0);

            if (SubframesConsequent(previous_sync, current_sync))
                consequent_subframes_count++;

            previous_sync = current_sync;

            // перемещаемся на следующий кадр

            random_read = await flight_data_file.ReadAsync(subframe_buffer, 0, bytes_to_read, Cancel)
                .ConfigureAwait(false);

            // The last report is 0.99, made at index 99.
            Progress?.Report(index / 100d);
        }
        return 100 - consequent_subframes_count < Treshold;
    }

    #region ReadParameters

    /// <summary>
    /// Keeps only Arinc717Parameter instances and drops the superframe counter, whose loader the
    /// reader adds on its own.
    /// </summary>
    [NotNull]
    private static Arinc717Parameter[] FilterParameters([NotNull] IEnumerable<Parameter> Parameters, Arinc717Parameter SuperframeParameter)
        => Parameters.OfType<Arinc717Parameter>().Where(parameter => parameter != SuperframeParameter).ToArray();

    /// <summary>
    /// Fills a four-slot array of multicast delegates, slot i run for subframes with sync index i.
    /// The counter is attached first, so its Load runs first in every slot it shares; its loader is
    /// also in the returned sequence so it is disposed with the rest.
    /// </summary>
    [NotNull]
    private static IEnumerable<DataLoader> CreatePeriodicParameterLoaders(
        Arinc717Parameter SuperframeCounterParameter,
        [NotNull] IEnumerable<Arinc717Parameter> Parameters,
        Double MaxTime,
        Int32 SubframeWordsCount,
        [NotNull] out DataLoader SuperframeLoader,
        [NotNull] out ParameterLoader[] PeriodicLoaderActions)
    {
        // A slot stays null until some parameter occupies that subframe, which is why callers test
        // it before invoking.
        var periodic_parameter_loader = PeriodicLoaderActions = new ParameterLoader[4];

        DataLoader AddActions(Arinc717Parameter parameter)
        {
            var loader = parameter.LoadData(MaxTime);
            var subframes = parameter.Subframes;
            // Words past the subframe end are dropped so FrameWords[step] stays in range; sorting
            // keeps each subframe's registrations in rising time.
            var parameter_words = parameter.Words.Where(w => w < SubframeWordsCount).OrderBy(w => w).ToArray();

            for (var i = 0; i < subframes.Length; i++)
            {
                if (subframes[i]) periodic_parameter_loader[i] += Load;
            }

            return loader;
            void Load(UInt16[] FrameWords, Int32 FrameIndex)
            {
                for (var i = 0; i < parameter_words.Length; i++)
                {
                    var step = parameter_words[i];
                    // Example: with 256-word subframes, word 64 of subframe 10 is stored at time
                    // 10 + 64 / 256 = 10.25.
                    loader.Add(FrameIndex + (Double)step / FrameWords.Length, parameter.GetValueFromDataWord(FrameWords[step]));
                }
            }
        }

        SuperframeLoader = AddActions(SuperframeCounterParameter);

        // ToArray runs AddActions at once, so every delegate is attached before the first frame is
        // read. Parameters with SuperFrame above zero are left to
        // CreateSuperframeParameterLoaders.
        return Parameters.Where(static p => p.SuperFrame <= 0).Select(AddActions).InsertBefore(SuperframeLoader).ToArray();
    }

    /// <summary>
    /// Loaders are keyed by (counter value, subframe index). SuperFrame is one-based, so a
    /// parameter with SuperFrame 3 and Subframes[1] set lands under key (2, 1).
    /// </summary>
    [NotNull]
    private static IEnumerable<DataLoader> CreateSuperframeParameterLoaders(
        [NotNull] IEnumerable<Arinc717Parameter> Parameters,
        Double MaxTime,
        Int32 SubframeWordsCount,
        [NotNull] out Dictionary<(int SuperframeIndex, int Subframe), ParameterLoader> AperiodicLoaderActions)
    {
        var parameter_loader_actions = new DictionaryKeySafe<(Int32 SuperframeIndex, Int32 Subframe), ParameterLoader>();

        AperiodicLoaderActions = parameter_loader_actions;
        // An iterator: delegates are attached only while it is enumerated, which the final ToArray
        // forces.
        IEnumerable<DataLoader> LoadAperiodic(Int32 SuperframeIndex, IEnumerable<Arinc717Parameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                var parameter_words = parameter.Words.Where(w => w < SubframeWordsCount).OrderBy(w => w).ToArray();
                var loader = parameter.LoadData(MaxTime);

                for (var s = 0; s < parameter.Subframes.Length; s++)
                {
                    // Parameters sharing a superframe and subframe combine into one multicast
                    // delegate under the same key.
                    if (parameter.Subframes[s]) parameter_loader_actions[(SuperframeIndex - 1, s)] += Load;
                }
                yield return loader;

                void Load(UInt16[] FrameWords, Int32 FrameIndex)
                {
                    for (var i = 0; i < parameter_words.Length; i++)
                    {
                        var step = parameter_words[i];
                        loader.Add(FrameIndex + (Double)step / FrameWords.Length, parameter.GetValueFromDataWord(FrameWords[step]));
                    }
                }
            }
        }

        return Parameters
            .Where(static p => p.SuperFrame > 0)
            .GroupBy(static p => p.SuperFrame)
            .Select(pp => LoadAperiodic(pp.Key, pp))
            .SelectMany(static p => p)
            .ToArray();
    }

    #region Синхронный метод

    /// <summary>Чтение параметров</summary>
    /// <param name="Parameters">Перечень параметров для чтения</param>
    /// <param name="Progress">Метод уведомления о прогрессе</param>
    public Boolean ReadParameters([NotNull] IEnumerable<Parameter> Parameters, [CanBeNull] Action<Double> Progress = null)
    {
        if (Parameters is null) throw new ArgumentNullException(nameof(Parameters));
        var file_duration = FileDuration;

        var parameters = FilterParameters(Parameters, _SuperframeParameter);

        // Only the counter, or nothing, to read: returns at once without calling ReadingComplete.
        if (parameters.Length == 0) return true;

        // One subframe per read; its bytes are copied into frame_words, whose element 0 is the
        // sync word.
        var buffer_length = WordsInSubframe * 2;
        var frame_buffer = new Byte[buffer_length];
        var frame_words = new UInt16[WordsInSubframe];

        // superframe_loader is the counter's own loader; its LastValue later picks the superframe
        // key.
        var periodic_loaders = CreatePeriodicParameterLoaders(_SuperframeParameter, parameters, file_duration, frame_words.Length, out var superframe_loader, out var subframe_parameters);
        var superframe_loaders = CreateSuperframeParameterLoaders(parameters, file_duration, frame_words.Length, out var superframe_parameters);

        // Disposing the group disposes every loader, the counter's included, whether the loop ends
        // normally or throws.
        using (periodic_loaders.Concat<IDisposable>(superframe_loaders).AsDisposableGroup())
        using (var file = GetFileStream(buffer_length * 200))
        {
            var frame_index = 0;
            var previous = 0d;
            // Fraction of the stream one subframe represents; progress is frame_index times this.
            var buffer_rel = (Double)buffer_length / file.Length;
            // Without superframe parameters the lighter overload skips the counter lookup.
            if (superframe_parameters.Count > 0)
            {
                while (file.Read(frame_buffer, 0, buffer_length) == buffer_length)
                {
                    // BlockCopy moves raw bytes, so word values follow the host byte order.
                    Buffer.BlockCopy(frame_buffer, 0, frame_words, 0, buffer_length);
                    ReadSubframeData(frame_index++, superframe_loader, frame_words, subframe_parameters, superframe_parameters);

                    if (Progress is null) continue;
                    var new_progress = frame_index * buffer_rel;
                    // Reports only after progress grows by at least 0.001, so at most about a
                    // thousand callbacks per read.
                    if (new_progress - previous < 0.001) continue;
                    Progress(previous = new_progress);
                }
            }
            else
            {
                while (file.Read(frame_buffer, 0, buffer_length) == buffer_length)
                {
                    Buffer.BlockCopy(frame_buffer, 0, frame_words, 0, buffer_length);
                    ReadSubframeData(frame_index++, frame_words, subframe_parameters);

                    if (Progress is null) continue;
                    var new_progress = frame_index * buffer_rel;
                    if (new_progress - previous < 0.001) continue;
                    Progress(previous = new_progress);
                }
            }
        }
        // Counter and parameters are finalized only after the whole stream is read and the loaders
        // disposed.
        ReadingComplete(parameters);
        Progress?.Invoke(1);
        return true;
    }

    /// <summary>
    /// The counter is finalized too, since it was loaded in the same pass.
    /// </summary>
    private void ReadingComplete([NotNull] IEnumerable<Arinc717Parameter> parameters)
    {
        _SuperframeParameter.ReadingComplete();
        foreach (var parameter in parameters)
            parameter.ReadingComplete();
    }

    #endregion

    #region Асинхронный метод

    /// <summary>
    /// Асинхронное чтение всех параметров
    /// </summary>
    /// <param name="Parameters">Перечень параметров для чтения</param>
    /// <param name="Progress">Объект для учета прогресса</param>
    /// <param name="Cancel">Токен отмены асинхронной операции</param>
    [NotNull]
    public async Task<Boolean> ReadParametersAsync(
        [NotNull] IEnumerable<Parameter> Parameters,
        [CanBeNull] IProgress<Double> Progress = null,
        CancellationToken Cancel = default)
    {
        Cancel.ThrowIfCancellationRequested();

        if (Parameters is null) throw new ArgumentNullException(nameof(Parameters));
        var file_duration = FileDuration;
        var parameters = FilterParameters(Parameters, _SuperframeParameter);

        if (parameters.Length == 0) return true;

        var buffer_length = WordsInSubframe * 2;
        var frame_buffer = new Byte[buffer_length];
        var frame_words = new UInt16[WordsInSubframe];

        var periodic_loaders = CreatePeriodicParameterLoaders(_SuperframeParameter, parameters, file_duration, frame_words.Length, out var frame_loader, out var subframe_parameters);
        var superframe_loaders = CreateSuperframeParameterLoaders(parameters, file_duration, frame_words.Length, out var superframe_parameters);

        using (periodic_loaders.Concat<IDisposable>(superframe_loaders).AsDisposableGroup())
        using (var file = GetFileStream(buffer_length * 200))
        {
            var frame_index = 0; // переменная, хранящая индекс текущего подкадра
            var previous = 0d;

            // The first read starts before the loop; each pass awaits it, copies the bytes out,
            // then starts the next read so decoding overlaps I/O.
            var read_task = file.ReadAsync(frame_buffer, 0, buffer_length, Cancel);
            var buffer_rel = (Double)buffer_length / file.Length;
            Cancel.ThrowIfCancellationRequested();

            if (superframe_parameters.Count > 0)
            {
                while (await read_task.ConfigureAwait(false) == buffer_length)
                {
                    // Cancellation ends the loop; the check after the using block then throws, so
                    // ReadingComplete is skipped and progress never reaches 1.
                    if (Cancel.IsCancellationRequested)
                        break;

                    Buffer.BlockCopy(frame_buffer, 0, frame_words, 0, frame_buffer.Length);
                    // The copy above must come first, because this read writes into frame_buffer
                    // while the current frame is decoded from frame_words.
                    read_task = file.ReadAsync(frame_buffer, 0, buffer_length, Cancel);
                    ReadSubframeData(frame_index++, frame_loader, frame_words, subframe_parameters, superframe_parameters);

                    if (Progress is null) continue;
                    var new_progress = frame_index * buffer_rel;
                    if (new_progress - previous < 0.001) continue;
                    Progress.Report(previous = new_progress);
                }
            }
            else
            {
                while (await read_task.ConfigureAwait(false) == buffer_length)
                {
                    if (Cancel.IsCancellationRequested)
                        break;

                    Buffer.BlockCopy(frame_buffer, 0, frame_words, 0, frame_buffer.Length);
                    read_task = file.ReadAsync(frame_buffer, 0, buffer_length, Cancel);
                    ReadSubframeData(frame_index++, frame_words, subframe_parameters);

                    if (Progress is null) continue;
                    var new_progress = frame_index * buffer_rel;
                    if (new_progress - previous < 0.001) continue;
                    Progress.Report(previous = new_progress);
                }
            }
        }
        Cancel.ThrowIfCancellationRequested();
        ReadingComplete(parameters);
        Progress?.Report(1);
        return true;
    }

    #endregion

    /// <summary>Чтение данных из подкадра</summary>
    private static void ReadSubframeData(
        Int32 Time,
        [NotNull] DataLoader SuperFrameIndexLoader,
        [NotNull] UInt16[] Frame,
        [NotNull] ParameterLoader[] Parameters,
        [NotNull] Dictionary<(Int32 SuperFrameIndex, Int32 Subframe), ParameterLoader> Superframe)
    {
        // определяем индекс подкадра по слову синхронизации
        var subframe_index = GetSubframe(in Frame[0]);
        // Periodic loaders run first, so a counter value read in this very subframe already
        // selects the superframe loaders below.
        if (subframe_index >= 0)
            Parameters[subframe_index]?.Invoke(Frame, Time);

        // загрузчики параметров текущего сверхкадра для этого подкадра
        // Until a counter value is read (NaN) no superframe is selected.
        var superframe_index = SuperFrameIndexLoader.LastValue is var last && float.IsNaN(last) ? -1 : (Int32)last;
        // Keys hold only non-negative values, so an unrecognized sync word or an unread counter,
        // both -1, finds nothing. A counter value of 2.7 is truncated to 2.
        if (Superframe.TryGetValue((superframe_index, subframe_index), out var parameter_loader))
            parameter_loader(Frame, Time);
    }

    /// <summary>
    /// Variant without superframe selection: runs the slot for a recognized sync word when any
    /// parameter occupies it.
    /// </summary>
    private static void ReadSubframeData(int Time, UInt16[] Frame, ParameterLoader[] Parameters)
    {
        if (GetSubframe(Frame[0]) is var subframe_index and >= 0 &&
            Parameters[subframe_index] is { } parameter_loader)
            parameter_loader(Frame, Time);
    }

    #endregion

    /// <summary>Определение индекса подкадры от заданного его слова синхронизации</summary>
    /// <param name="SyncWord">Слово синхронизации подкадры</param>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    internal static int GetSubframe(in UInt16 SyncWord) => SyncWord switch
    {
        Sync.Word1 => 0,
        Sync.Word2 => 1,
        Sync.Word3 => 2,
        Sync.Word4 => 3,
        _ => -1 // если слово синхронизации не распознано, то возвращаем -1
    };

    /// <summary>Определение индекса подкадры от ее слова синхронизации</summary>
    /// <param name="Frame">Кадр, по которому нужно определить номер подкадры</param>
    internal static int GetFrameIndex(in Byte[] Frame) => (Frame[0], Frame[1]) switch
    {
        (Sync.Byte01, Sync.Byte02) => 0,
        (Sync.Byte11, Sync.Byte12) => 1,
        (Sync.Byte21, Sync.Byte22) => 2,
        (Sync.Byte31, Sync.Byte32) => 3,
        _ => -1 // если слово синхронизации не распознано, то возвращаем -1
    };

    /// <summary>
    /// True only when the second sync word follows the first in the cycle, the fourth wrapping to
    /// the first; any unrecognized word gives false.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    private static bool SubframesConsequent(in UInt16 SyncWord1, in UInt16 SyncWord2) => SyncWord1 switch
    {
        Sync.Word1 when SyncWord2 is Sync.Word2 => true,
        Sync.Word2 when SyncWord2 is Sync.Word3 => true,
        Sync.Word3 when SyncWord2 is Sync.Word4 => true,
        Sync.Word4 when SyncWord2 is Sync.Word1 => true,
        _ => false
    };

    #region EnumValues

    /// <summary>Перечисление регистраций параметра</summary>
    /// <param name="Parameter">Параметр, регистрации которого нужно обработать</param>
    /// <param name="StartFrame">Начальная подкадра чтения данных</param>
    /// <param name="FramesCount">Количество подкадр, которые нужно обработать. Если указано отрицательное значение, то будут обработаны все подкадры</param>
    public IEnumerable<Registration> EnumValues(Arinc717Parameter Parameter, Int32 StartFrame = 0, Int32 FramesCount = -1)
    {
        // Superframe-specific parameters need the counter tracked, so they go to the heavier
        // enumerator.
        return Parameter.SuperFrame > 0
            ? EnumSuperFrameValues(Parameter, StartFrame, FramesCount)
            : EnumSubFrameValues(Parameter, StartFrame, FramesCount);
    }

    /// <summary>
    /// Lazily reads subframes from StartFrame and yields Parameter's values in the subframes it
    /// occupies. The stream stays open until enumeration ends or the enumerator is disposed.
    /// </summary>
    private IEnumerable<Registration> EnumSubFrameValues(Arinc717Parameter Parameter, Int32 StartFrame = 0, Int32 FramesCount = -1)
    {
        // A negative FramesCount never equals frames_read, so every remaining subframe is read.
        if (FramesCount == 0) yield break;

        var buffer_length = WordsInSubframe * 2;
        var buffer = new Byte[buffer_length];
        var words_count = WordsInSubframe;
        var frame_words = new UInt16[words_count];

        using var file = GetFileStream(buffer_length * 4);
        // Non-seekable streams are skipped by reading; running out before StartFrame yields
        // nothing.
        if (StartFrame > 0)
        {
            if (file.CanSeek)
                file.Seek(StartFrame * buffer_length, SeekOrigin.Begin);
            else
                for (var i = 0; i < StartFrame; i++)
                    if (file.Read(buffer, 0, buffer_length) != buffer_length)
                        yield break;
        }

        // Times start at StartFrame so they match those of a read from the start.
        var frame_index = StartFrame;
        var subframes = Parameter.Subframes;
        var subframes_count = subframes.Length;
        var parameter_words = Parameter.Words.Where(w => w < WordsInSubframe).OrderBy(w => w).ToArray();
        var parameter_words_count = parameter_words.Length;

        var frames_read = 0;
        while (file.Read(buffer, 0, buffer_length) == buffer_length)
        {
            // Tested after a read, so with FramesCount 2 the third subframe is read but not
            // processed.
            if (frames_read++ == FramesCount) yield break;

            Buffer.BlockCopy(buffer, 0, frame_words, 0, buffer_length);
            var subframe_index = GetSubframe(in frame_words[0]);
            if (subframe_index < 0)
            {
                // Unrecognized subframes still advance the index, keeping times aligned with file
                // position.
                frame_index++;
                continue;
            }

            // Sync indexes beyond the Subframes array are ignored.
            if (subframe_index < subframes_count && subframes[subframe_index])
                for (var i = 0; i < parameter_words_count; i++)
                {
                    var word = parameter_words[i];
                    yield return new Registration(frame_index + (Double)word / words_count, Parameter.GetValueFromDataWord(in frame_words[word]));
                }

            frame_index++;
        }
    }

    /// <summary>
    /// Same walk as EnumSubFrameValues, but values are yielded only while the last counter value
    /// read equals SuperFrame minus one.
    /// </summary>
    private IEnumerable<Registration> EnumSuperFrameValues(Arinc717Parameter Parameter, Int32 StartFrame = 0, Int32 FramesCount = -1)
    {
        if (FramesCount == 0) yield break;

        var buffer_length = WordsInSubframe * 2;
        var buffer = new Byte[buffer_length];
        var words_count = WordsInSubframe;
        var frame_words = new UInt16[words_count];

        using var file = GetFileStream(buffer_length * 4);
        if (StartFrame > 0)
        {
            if (file.CanSeek)
                file.Seek(StartFrame * buffer_length, SeekOrigin.Begin);
            else
                for (var i = 0; i < StartFrame; i++)
                    if (file.Read(buffer, 0, buffer_length) != buffer_length)
                        yield break;
        }

        var frame_index = StartFrame;
        // Stays -1 until the counter is first read, so earlier subframes yield nothing.
        var superframe_index = -1;

        var superframe_parameter = _SuperframeParameter;
        var superframe_subframes = superframe_parameter.Subframes;
        var superframe_subframes_count = superframe_subframes.Length;
        var superframe_words = superframe_parameter.Words.Where(w => w < WordsInSubframe).OrderBy(w => w).ToArray();
        var superframe_words_count = superframe_words.Length;

        var parameter_superframe = Parameter.SuperFrame - 1;
        var subframes = Parameter.Subframes;
        var subframes_count = subframes.Length;
        var parameter_words = Parameter.Words.Where(w => w < WordsInSubframe).OrderBy(w => w).ToArray();
        var parameter_words_count = parameter_words.Length;

        var frames_read = 0;
        while (file.Read(buffer, 0, buffer_length) == buffer_length)
        {
            if (frames_read++ == FramesCount) yield break;

            Buffer.BlockCopy(buffer, 0, frame_words, 0, buffer_length);
            var subframe_index = GetSubframe(in frame_words[0]);
            if (subframe_index < 0)
            {
                frame_index++;
                continue;
            }

            // The counter is updated before the parameter test, so a value read in this subframe
            // already applies to it.
            if (subframe_index < superframe_subframes_count && superframe_subframes[subframe_index])
                for (var i = 0; i < superframe_words_count; i++)
                    superframe_index = (Int32)superframe_parameter.GetValueFromDataWord(in frame_words[superframe_words[i]]);

            if (superframe_index == parameter_superframe && subframe_index < subframes_count && subframes[subframe_index])
                for (var i = 0; i < parameter_words_count; i++)
                {
                    var word = parameter_words[i];
                    yield return new Registration(frame_index + (Double)word / words_count, Parameter.GetValueFromDataWord(in frame_words[word]));
                }

            frame_index++;
        }
    }

    /// <summary>
    /// Reads all given parameters in one pass, yielding (parameter, registration) pairs in file
    /// order; superframe parameters are filtered by the counter as in EnumSuperFrameValues.
    /// </summary>
    public IEnumerable<(Parameter, Registration)> EnumValues(IEnumerable<Arinc717Parameter> Parameters, Int32 StartFrame = 0, Int32 FramesCount = -1)
    {
        if (FramesCount == 0) yield break;

        // Avoids enumerating Parameters twice; an empty collection makes the Max below throw
        // InvalidOperationException.
        var parameters = Parameters as ICollection<Arinc717Parameter> ?? Parameters.ToArray();

        // One list per subframe slot, as many slots as the longest Subframes array.
        var subframe_words = Enumerable
            .Range(0, parameters.Max(p => p.Subframes.Length))
            .ToArray(_ => new List<(Int32 Word, Arinc717Parameter Parameter)>());

        foreach (var parameter in parameters)
            for (var s = 0; s < parameter.Subframes.Length; s++)
                if (parameter.Subframes[s])
                    subframe_words[s].AddRange(parameter.Words.Where(w => w < WordsInSubframe).Select(w => (w, parameter)));

        // Sorting by word orders each subframe's output by time; List.Sort is unstable, so
        // parameters sharing a word may come in either order.
        foreach (var words in subframe_words)
            words.Sort((f1, f2) => f1.Word - f2.Word);

        var buffer_length = WordsInSubframe * 2;
        var buffer = new Byte[buffer_length];

        using var file = GetFileStream(buffer_length * 4);
        if (StartFrame > 0)
        {
            if (file.CanSeek)
                file.Seek(StartFrame * buffer_length, SeekOrigin.Begin);
            else
                for (var i = 0; i < StartFrame; i++)
                    if (file.Read(buffer, 0, buffer_length) != buffer_length)
                        yield break;
        }

        var words_count = WordsInSubframe;
        var frame_words = new UInt16[words_count];
        var frame_index = StartFrame;
        var superframe_index = -1;

        var superframe_parameter = _SuperframeParameter;
        var superframe_subframes = superframe_parameter.Subframes;
        var superframe_subframes_count = superframe_subframes.Length;
        var superframe_words = superframe_parameter.Words.Where(w => w < WordsInSubframe).OrderBy(w => w).ToArray();
        var superframe_words_count = superframe_words.Length;

        var frames_read = 0;
        while (file.Read(buffer, 0, buffer_length) == buffer_length)
        {
            if (frames_read++ == FramesCount) yield break;

            Buffer.BlockCopy(buffer, 0, frame_words, 0, buffer_length);
            var subframe_index = GetSubframe(in frame_words[0]);
            if (subframe_index < 0)
            {
                frame_index++;
                continue;
            }

            if (subframe_index < superframe_subframes_count && superframe_subframes[subframe_index])
                for (var i = 0; i < superframe_words_count; i++)
                    superframe_index = (Int32)superframe_parameter.GetValueFromDataWord(in frame_words[superframe_words[i]]);

            // As in the single-parameter enumerators, words beyond WordsInSubframe and subframes
            // beyond the layout are skipped.
            if (subframe_index < subframe_words.Length)
            foreach (var (word, parameter) in subframe_words[subframe_index])
            {
                var superframe = parameter.SuperFrame;
                // Periodic parameters (SuperFrame <= 0) always pass; others only when the counter
                // equals SuperFrame minus one.
                if (superframe > 0 && superframe_index != superframe - 1) continue;

                var value = parameter.GetValueFromDataWord(in frame_words[word]);
                yield return (parameter, new Registration(frame_index + (Double)word / words_count, value));
            }

            frame_index++;
        }
    }

    #endregion

    /// <summary>
    /// Receives a subframe's words and its index, which becomes the integer part of each
    /// registration time.
    /// </summary>
    private delegate void ParameterLoader(UInt16[] Words, Int32 SubFrameIndex);

    /// <summary>
    /// Compared with the file's second byte in Open and OpenAsync to detect the rose format.
    /// </summary>
    private static class RoseSeparator
    {
        public const Byte HiByte0 = 64;
        public const Byte HiByte1 = 65;
    }

    /// <summary>
    /// Sync words of the four subframes, as 16-bit values for GetSubframe and as byte pairs for
    /// GetFrameIndex.
    /// </summary>
    private static class Sync
    {
        public const UInt16 Word1 = 583;
        public const UInt16 Word2 = 1464;
        public const UInt16 Word3 = 2631;
        public const UInt16 Word4 = 3512;

        public const Byte Byte01 = 71;
        public const Byte Byte02 = 2;
        public const Byte Byte11 = 184;
        public const Byte Byte12 = 5;
        public const Byte Byte21 = 71;
        public const Byte Byte22 = 10;
        public const Byte Byte31 = 184;
        public const Byte Byte32 = 13;
    }
}
