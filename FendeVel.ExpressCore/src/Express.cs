/*
 * Loads an event catalogue from an XML file with XmlSerializer. Load is synchronous, and its
 * failures are traced and give null. LoadAsync first copies the file into memory, and its failures
 * propagate to the caller. Both pass the result through Initialize, which records the full file
 * path and the parameter container. CreateLibrary and CreateLibraryAsync give that path, that
 * container and the catalogue to a new ExpressInterpreter, so they rely on a catalogue obtained
 * through Load or LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using FendeVel.ContainerCore;
using MathCore.Annotations;

namespace FendeVel.ExpressCore
{
    /// <summary>Экспресс-каталог: события и алгоритмы их обнаружения</summary>
    /// <remarks>Файл каталога - XML-образ этого класса, записанный <see cref="XmlSerializer"/></remarks>
    public class Express
    {
        /// <summary>
        /// Built once in the static initializer and reused by every load.
        /// </summary>
        [NotNull] private static readonly XmlSerializer __Serializer = new XmlSerializer(typeof(Express));

        /// <summary>Путь к файлу каталога</summary>
        private string _FilePath;

        /// <summary>Контейнер параметров, для которого строится библиотека алгоритмов</summary>
        private ParametersContainer _DPC;

        /// <summary>События каталога</summary>
        [NotNull, ItemNotNull]
        public List<Event> Events { get; set; } = new List<Event>();

        /// <summary>Загрузить каталог; null, если файл не прочитан</summary>
        [CanBeNull]
        public static Express Load([NotNull] string FilePath, [NotNull] ParametersContainer DPC)
        {
            try
            {
                // A null XmlResolver keeps the reader from resolving external resources that the
                // file refers to.
                using var reader = new XmlTextReader(FilePath) { XmlResolver = null };
                return Initialize((Express)__Serializer.Deserialize(reader), FilePath, DPC);
            }
            catch (Exception e)
            {
                // Any exception, such as a missing file, malformed XML or a null container, is
                // written to the trace and becomes null.
                Trace.TraceError("Ошибка загрузки экспресс-каталога {0}: {1}", FilePath, e);
                return null;
            }
        }

        /// <summary>Загрузить каталог асинхронно</summary>
        [NotNull, ItemNotNull]
        public static async Task<Express> LoadAsync([NotNull] string FilePath, [NotNull] ParametersContainer DPC, CancellationToken Cancel = default)
        {
            // The whole file is read asynchronously into memory, and its handle is closed before
            // the synchronous deserialization runs.
            var buffer = new MemoryStream();
            using (var file = File.OpenRead(FilePath))
                await file.CopyToAsync(buffer, Cancel).ConfigureAwait(false);
            // Rewinds the buffer, since after the copy it stands at its end and the reader would
            // find no data.
            buffer.Position = 0;
            using var reader = new XmlTextReader(buffer) { XmlResolver = null };
            // Unlike Load, errors here are not caught and surface through the returned task.
            return Initialize((Express)__Serializer.Deserialize(reader), FilePath, DPC);
        }

        [NotNull]
        private static Express Initialize([NotNull] Express Express, [NotNull] string FilePath, [NotNull] ParametersContainer DPC)
        {
            // A full path keeps a later change of the working directory from changing which file
            // the interpreter is given.
            Express._FilePath = Path.GetFullPath(FilePath);
            // A null container throws here. Load turns this into null, while LoadAsync passes it
            // to the caller.
            Express._DPC = DPC ?? throw new ArgumentNullException(nameof(DPC));
            return Express;
        }

        /// <summary>Собрать и загрузить библиотеку алгоритмов событий</summary>
        public bool CreateLibrary() => new ExpressInterpreter(_FilePath, _DPC, this).CreateLibrary();

        /// <summary>Асинхронно собрать и загрузить библиотеку алгоритмов событий</summary>
        [NotNull]
        public Task<bool> CreateLibraryAsync([CanBeNull] IProgress<(int, string)> Progress = null, CancellationToken Cancel = default) =>
            new ExpressInterpreter(_FilePath, _DPC, this).CreateLibraryAsync(Progress, Cancel);
    }
}
