/*
 * Builds a ParametersContainer from a text configuration file, in a blocking and an asynchronous
 * form that read the same layout. The first line holds comma-separated options, of which
 * HandleOptions and GetIntOption read only the words-per-subframe count. The next two lines give
 * Russian and English group names, paired by position. A fourth line is skipped. Each later line,
 * up to the first blank one, becomes an Arinc717Parameter, except that lines marked PARTED are
 * added as surrogate derived parameters that add their two halves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVel.ContainerCore.ContainerLoaders
{
    internal static class Arinc717LoaderCfg
    {
        /// <summary>
        /// A null name throws here, before a FileInfo is built, so both overloads report a missing
        /// argument the same way.
        /// </summary>
        public static ParametersContainer LoadFromCfg(String FileName) => LoadFromCfg(new FileInfo(FileName ?? throw new ArgumentNullException(nameof(FileName))));
        public static ParametersContainer LoadFromCfg(FileInfo file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            // A missing file fails before any container is created or any trace is written.
            if (!file.Exists)
                throw new FileNotFoundException("Файл конфигурации контейнера не найден", file.FullName);
            // Defaults are set before reading: both names are the file name, and WordsInSubframe
            // keeps 256 unless the options line supplies a parsable value.
            var DPC = new ParametersContainer
            {
                Parameters = new List<Parameter>(),
                Groups = new ObservableCollection<ParameterGroup>(),
                DatabaseFilePath = file.FullName,
                NameRus = file.Name,
                NameEng = file.Name,
                DescriptionRus = String.Empty,
                DescriptionEng = String.Empty,
                WordsInSubframe = 256,
                SuperframeID = 412,
            };
            try
            {
                using (var sr = file.OpenText())
                {
                    System.Diagnostics.Trace.WriteLine("Trying to initialize RPContainer object [" + file.FullName + "].");
                    // An empty file gives null here and stops loading with
                    // InvalidOperationException. A first line that exists but is empty is accepted
                    // and leaves the defaults.
                    var Options = sr.ReadLine() ?? throw new InvalidOperationException("Получена пустая строка вместо строки настроек");
                    HandleOptions(DPC, Options);

                    // The prefix is removed wherever it occurs and the rest is split on commas, so
                    // "GroupNames=A,B" gives {"A","B"}. A line without the prefix is split as it
                    // stands.
                    var groups = sr.ReadLine()?.Replace("GroupNames=", String.Empty)?.Split(',')?.ToArray();
                    var groups_eng = sr.ReadLine()?.Replace("GroupNamesEng=", String.Empty)?.Split(',')?.ToArray();
                    if (groups is not null && groups.Length > 0 && groups_eng is not null && groups_eng.Length > 0)
                    {
                        // Names are paired by index only up to the shorter list, so with three
                        // Russian and two English names the third Russian name is dropped.
                        for (var gr_index = 0; gr_index < groups.Length && gr_index < groups_eng.Length; gr_index++)
                            DPC.Groups.Add(new ParameterGroup
                            {
                                NameRus = groups[gr_index],
                                NameEng = groups_eng[gr_index]
                            });
                    }
                    // The fourth line is read and discarded, so parameter lines start on the
                    // fifth.
                    sr.ReadLine();
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine()?.Trim();
                        // The first blank or whitespace-only line ends parsing, so nothing after
                        // it is loaded even if more lines follow.
                        if (line is null || line.Length <= 0) break;

                        // Every line is parsed as an Arinc717Parameter first, so a PARTED line
                        // must also be in the format that constructor accepts.
                        var p = new Arinc717Parameter(line);
                        // The marker may appear anywhere in the line. Such a line is replaced by a
                        // surrogate DerivedParameter that copies the parsed data and whose
                        // algorithm adds the two parts: for NameRus "ALT" the algorithm is
                        // "ALT_LSD + ALT_MSD".
                        if (line.Contains("PARTED"))
                        {
                            var d_p = new DerivedParameter(p.ID, ParameterType.Surrogate, p.Name, p.Comment, p.PhUnit);
                            d_p.CopyFrom(p);
                            d_p.GroupID = p.GroupID;
                            d_p.Algorithm = p.NameRus + "_LSD + " + p.NameRus + "_MSD";
                            DPC.AddParameter(d_p);
                        }
                        else
                            DPC.AddParameter(p);
                    }
                }

            }
            catch (FileNotFoundException ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message + "\nHe удается открыть файл инициализации.");
                // Only FileNotFoundException is logged and rethrown here. Other failures, such as
                // a parse error in a parameter line, propagate without this trace.
                throw;
            }
            System.Diagnostics.Trace.WriteLine($"Successfully initialized {DPC.Parameters.Count} parameters.\n");
            return DPC;
        }

        /// <summary>
        /// Reads the same layout as LoadFromCfg, checking cancellation before each read and closing
        /// the reader as soon as the token fires.
        /// </summary>
        public static async Task<ParametersContainer> LoadFromCfgAsync(FileInfo file, CancellationToken Cancel = default)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (!file.Exists)
                throw new FileNotFoundException("Файл конфигурации контейнера не найден", file.FullName);
            Cancel.ThrowIfCancellationRequested();
            var DPC = new ParametersContainer
            {
                Parameters = new List<Parameter>(),
                Groups = new ObservableCollection<ParameterGroup>(),
                DatabaseFilePath = file.FullName,
                NameRus = file.Name,
                NameEng = file.Name,
                DescriptionRus = String.Empty,
                DescriptionEng = String.Empty,
                WordsInSubframe = 256,
                SuperframeID = 412,
            };
            try
            {
                using var sr = file.OpenText();
                // For a token that can be cancelled, a registration disposes the reader on
                // cancellation so that a pending read ends at once. The registration is released
                // when the block ends. For a token that cannot be cancelled, null is used, which
                // the using statement accepts.
                using (Cancel.CanBeCanceled ? (IDisposable)Cancel.Register(r => ((StreamReader)r).Dispose(), sr) : null)
                {
                    System.Diagnostics.Trace.WriteLine("Trying to initialize RPContainer object [" + file.FullName + "].");
                    Cancel.ThrowIfCancellationRequested();
                    var Options = await sr.ReadLineAsync().ConfigureAwait(false);
                    HandleOptions(DPC, Options);

                    var groups = (await sr.ReadLineAsync())?.Replace("GroupNames=", String.Empty)?.Split(',')?.ToArray();
                    var groups_eng = (await sr.ReadLineAsync())?.Replace("GroupNamesEng=", String.Empty)?.Split(',')?.ToArray();
                    // Split always returns at least one element, so this null check alone matches
                    // the length test in the blocking overload.
                    if (groups is not null && groups_eng is not null)
                        for (var gr_index = 0; gr_index < groups.Length && gr_index < groups_eng.Length; gr_index++)
                            DPC.Groups.Add(new ParameterGroup
                            {
                                NameRus = groups[gr_index],
                                NameEng = groups_eng[gr_index],
                            });
                    Cancel.ThrowIfCancellationRequested();
                    await sr.ReadLineAsync();
                    while (!sr.EndOfStream)
                    {
                        Cancel.ThrowIfCancellationRequested();
                        var line = (await sr.ReadLineAsync())?.Trim();
                        if (line == null || line.Length <= 0) break;

                        var p = new Arinc717Parameter(line);
                        if (line.Contains("PARTED"))
                        {
                            var d_p = new DerivedParameter(p.ID, ParameterType.Surrogate, p.Name, p.Comment, p.PhUnit);
                            d_p.CopyFrom(p);
                            d_p.GroupID = p.GroupID;
                            d_p.Algorithm = p.NameRus + "_LSD + " + p.NameRus + "_MSD";
                            DPC.AddParameter(d_p);
                        }
                        else
                            DPC.AddParameter(p);
                    }
                }
            }
            catch(ObjectDisposedException) when(Cancel.IsCancellationRequested)
            {
                // A read cut short by the registered Dispose surfaces as ObjectDisposedException.
                // It is turned into OperationCanceledException here only when the token is
                // cancelled; otherwise it passes on unchanged.
                Cancel.ThrowIfCancellationRequested();
            }
            catch (FileNotFoundException ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message + "\nHe удается открыть файл инициализации.");
                throw;
            }
            System.Diagnostics.Trace.WriteLine($"Successfully initialized {DPC.Parameters.Count} parameters.\n");
            // A cancellation that arrives after the last line has been read still discards the
            // finished container.
            Cancel.ThrowIfCancellationRequested();
            return DPC;
        }

        /// <summary>
        /// Only WordsInSubframe is taken from the options line; any other option in it is ignored.
        /// </summary>
        private static void HandleOptions(ParametersContainer DPC, String Options)
        {
            DPC.WordsInSubframe = GetIntOption(Options, nameof(DPC.WordsInSubframe), 256);
        }

        private static Int32 GetIntOption(String OptionsString, String OptionName, Int32 DefaultValue)
        {
            // Each comma-separated entry that contains the option name, ignoring case, matches,
            // and the text after its first '=' is taken. An entry without '=' is taken whole,
            // because IndexOf returns -1. For "WordsInSubframe=512,Mode=2" this yields "512".
            foreach (var opt in OptionsString.Split(',').Where(opt => opt.IndexOf(OptionName, StringComparison.OrdinalIgnoreCase) >= 0).Select(opt =>
            {
                var option = opt;
                return option.Substring(option.IndexOf('=') + 1, option.Length - (option.IndexOf('=') + 1));
            }))
            {
                // Only the first matching entry counts: a parsable value is returned, and an
                // unparsable one is logged and yields DefaultValue without trying later matches.
                try
                {
                    return Int32.Parse(opt);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Arinc717LoaderCfg.GetIntOption error: {0}", ex);
                    return DefaultValue;
                }
            }
            // Reached when no entry contains the option name.
            return DefaultValue;
        }
    }
}
