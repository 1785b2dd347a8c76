/*
 * Turns a derived parameter's algorithm texts into C# or Visual Basic source for a class that
 * inherits AlgorithmProgram, and writes that source to disk. Each algorithm text is split into
 * tokens. Names the parameter container knows are rewritten to generated fields indexed by time,
 * "DPC." references become container calls, and fixed special names become attribute lookups.
 * GetSourceCode runs the initialization, main and readiness-drop texts through the translators,
 * merges their dependencies and fills the placeholders of a language template. GenerateCodeFile
 * and GenerateCodeFileAsync write that source and record the output paths, and translation also
 * updates the ParameterDependencies and TimeDependency properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MathCore.Annotations;
using FendeVel.Utilities;

namespace FendeVel.ContainerCore.InterpreterCore
{
    /// <summary>Класс-транслятор алгоритмов рассчетов параметров </summary>
    public class AlgorithmTranslator : IDisposable
    {
        /// <summary>Коллекция токенов разделителей</summary>
        [NotNull, ItemNotNull]
        private static readonly HashSet<String> __Delimiters = new HashSet<String>(new[] { ";", " ", "\n", "\r", "\t", "(", ")", "=", "[", "]", " + ", " - ", " / ", " * " });

        /// <summary>
        /// Splits at the zero-width boundaries before and after every semicolon, whitespace
        /// character, parenthesis, equals sign, square bracket or comma. Each of these becomes a
        /// token of its own, and joining the tokens gives back the exact text. Operators such as +
        /// or * are not split points, so in "Mass*2" the name is not a separate token and is not
        /// recognized. Example: "x = Mass;" gives "x", " ", "=", " ", "Mass", ";".
        /// </summary>
        private static readonly Regex __TokensRegex          = new Regex(@"(?<=[;\s()=\[\],])|(?=[;\s()=\[\],])", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches every character other than a Latin or Cyrillic letter, digit or underscore; Ё
        /// and ё are listed separately because they lie outside the А-я range.
        /// </summary>
        private static readonly Regex __DisallowedSymbols    = new Regex("[^A-Za-zА-ЯЁа-яё0-9_]",                  RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Captures the run of word characters and dots right after "DPC." without the prefix
        /// itself, so in "-DPC.Mass.Max" the match is "Mass.Max" and its index is four characters
        /// past the start of "DPC.".
        /// </summary>
        private static readonly Regex __ContainerValueRegex  = new Regex(@"(?<=DPC\.)[.\w]+",                      RegexOptions.Compiled | RegexOptions.CultureInvariant);

        #region properties

        /// <summary> Параметр для которого производится перевод алгоритма</summary>
        private DerivedParameter _Parameter;

        /// <summary>
        /// Filled by the instance translators and not emptied between calls, so after GetSourceCode
        /// it holds the parameters found in all three algorithms; only Dispose clears it.
        /// </summary>
        private readonly HashSet<Parameter> _ParameterDependencies = new HashSet<Parameter>();

        /// <summary>Коллекция параметров, от которых зависит алгоритм</summary>
        public IReadOnlyCollection<Parameter> ParameterDependencies { get => _ParameterDependencies; }

        /// <summary>Параметр зависимости от времени</summary>
        [CanBeNull]
        public Parameter TimeDependency { get; private set; }

        /// <summary>Язык, на котором выполняется интерпретация алгоритма</summary>
        public InterpreterLanguage Language { get => _Language; }

        /// <summary>Язык программирования, на котором осуществляется вычисление алгоритма</summary>
        private readonly InterpreterLanguage _Language;

        /// <summary>Параметр для которого производится перевод алгоритма</summary>
        [NotNull]
        public DerivedParameter Parameter { get => _Parameter; }

        /// <summary>Признак освобождения ресурсов</summary>
        private Boolean _Disposed;

        /// <summary>Для отладки, адрес каталога в который был записан код транслированного алгоритма</summary>
        public String AlgorithmDirectoryPath { get; private set; }

        /// <summary>Для отладки, путь к файлу с кодом интерпретации алгоритма</summary>
        public String PathOfTranslatedAlgorithm { get; private set; }
        #endregion

        /// <summary>Инициализация нового экземпляра класса <see cref="AlgorithmTranslator"/> </summary>
        /// <param name="Language">Язык, на котором будет выполнена интерпретация алгоритма</param>
        /// <param name="Parameter"></param>
        public AlgorithmTranslator(InterpreterLanguage Language, [NotNull] DerivedParameter Parameter)
        {
            // The language is stored as given; an unsupported value shows up later as an exception
            // from the language switches in the translators and generators.
            _Language = Language;
            // The translated parameter supplies the container for name lookups, the name used in
            // "DPC." calls and the algorithm texts, so it must be present from the start.
            _Parameter = Parameter ?? throw new ArgumentNullException(nameof(Parameter));
        }

        /// <summary>
        /// Makes a name usable as an identifier by replacing each disallowed character with an
        /// underscore, so the result keeps the input's length; e.g. "Va-1" becomes "Va_1".
        /// </summary>
        [NotNull]
        private static String GetParameterName([NotNull] String ParameterName) => __DisallowedSymbols.Replace(ParameterName, "_");

        /// <summary>
        /// Static form of the time algorithm translation that takes the container, the name for
        /// "DPC." calls and the language as arguments, and does not add to ParameterDependencies.
        /// It returns the code, a map from each name as written to its generated variable and
        /// parameter, and the parameter last marked with '#', or null.
        /// </summary>
        public static (String Code, Dictionary<String, (String VarName, Parameter Parameter)> Dependencies, Parameter TimeDependency)
            TranslateAlgorithmWithTime([CanBeNull] String Algorithm, Boolean ForceDoubleResult, String ParameterName, ParametersContainer DPC, InterpreterLanguage Language)
        {
            var Source = Algorithm?.Trim();
            // Null, empty or whitespace-only input gives empty code, an empty map and no time
            // dependency; past this check Source is not null.
            if (String.IsNullOrWhiteSpace(Algorithm))
                return (String.Empty, new Dictionary<String, (String VarName, Parameter Parameter)>(), default);

            // The zero-width split can leave empty pieces at the ends, so only non-empty tokens
            // are kept.
            var Tokens = __TokensRegex.Split(Source).Where(s => s.Length > 0).ToArray();
            var ParametersDependenciesDict = new Dictionary<String, (String VarName, Parameter Parameter)>();
            Parameter TimeDependency = null;
            for (var i = 0; i < Tokens.Length; i++)
            {
                var CurrentToken = Tokens[i];
                // Delimiter tokens are left in place so the joined result keeps the original
                // layout and line breaks.
                if (__Delimiters.Contains(CurrentToken) || __Delimiters.Contains(CurrentToken.Trim()))
                    continue;
                var ContainerMatch = __ContainerValueRegex.Match(CurrentToken);
                // A container reference is rewritten and skips the parameter lookup below, even if
                // its text also names a parameter.
                if (ContainerMatch != null && ContainerMatch.Success)
                {
                    var ParameterValue = ContainerMatch.Value;
                    // Index - 4 steps back over "DPC.", so text before it in the same token is
                    // kept. Example: "-DPC.Mass" becomes "-" followed by a
                    // GetAlgorithmParameterValue call with ParameterName, "Mass" and time, and any
                    // text after the match is appended.
                    Tokens[i] = CurrentToken.Substring(0, ContainerMatch.Index - 4)
                        + $"DPC.GetAlgorithmParameterValue(\"{ParameterName}\", \"{ParameterValue}\", time)"
                        + CurrentToken.Substring(ContainerMatch.Index + ContainerMatch.Length);
                    continue;
                }

                // A leading '#' marks the parameter as the time dependency; Trim('#') removes the
                // marks at both ends before the lookup.
                var HasHashTag = CurrentToken.StartsWith("#");
                var ParameterNameRus = CurrentToken.Trim();
                if (HasHashTag)
                    ParameterNameRus = ParameterNameRus.Trim('#');
                // Tokens that the container does not know as parameter names, such as keywords,
                // numbers or local variables, stay unchanged.
                if (!DPC.TryGetParameterRus(ParameterNameRus, out var P)) continue;
                // In "var X = ..." the space token sits between "var" and X, so "var" is two
                // tokens back. A local declared with a parameter's name is therefore not
                // rewritten. The check only applies from index 2 on.
                if ((i >= 2) && (Tokens[i - 2] == "var")) continue;
                // When several tokens carry '#', the last one in the text wins.
                if (HasHashTag) TimeDependency = P;
                // The map is keyed by the name as written, so repeated uses of one parameter share
                // the variable created on its first use.
                if (!ParametersDependenciesDict.TryGetValue(ParameterNameRus, out var V))
                {
                    var VarName = GetParameterName(P.NameRus);
                    // A Russian name made only of disallowed characters turns into underscores
                    // alone, or is empty, so the English name is used instead; e.g. "%%" gives
                    // "__" and falls back.
                    if (!VarName.Any(c => c != '_')) VarName = GetParameterName(P.NameEng);
                    ParametersDependenciesDict.Add(ParameterNameRus, V = ($"_P_{VarName}", P));
                }
                // C# indexes the field with [time] and Visual Basic calls it with (time); e.g.
                // "Mass" becomes "_P_Mass[time]" or "_P_Mass(time)".
                Tokens[i] = Language switch
                {
                    InterpreterLanguage.CSharp => $"{V.VarName}[time]",
                    InterpreterLanguage.VisualBasic => $"{V.VarName}(time)",
                    _ => throw new ArgumentOutOfRangeException(nameof(_Language), Language, null),
                };
            }
            // Joining with no separator restores the original spacing, because delimiters are
            // tokens of their own.
            var TranslatedAlgorithm = String.Join(String.Empty, Tokens);
            // Works on the joined text, because the indexer added to one token and the author's
            // bracket that follows are separate tokens until now.
            TranslatedAlgorithm = RemoveRedundancy(Language, TranslatedAlgorithm);
            TranslatedAlgorithm = TranslateSpecialTokens(Language, TranslatedAlgorithm);
            if (ForceDoubleResult && TranslatedAlgorithm != string.Empty)
                TranslatedAlgorithm =
                    Language switch
                    {
                        InterpreterLanguage.CSharp when !TranslatedAlgorithm.Contains(";") && !TranslatedAlgorithm.Contains("return") => $"result = Convert.ToDouble({TranslatedAlgorithm});",
                        InterpreterLanguage.VisualBasic when !TranslatedAlgorithm.Contains("\n") && !TranslatedAlgorithm.Contains("return") => $"result = Convert.ToDouble({TranslatedAlgorithm})",
                        _ => TranslatedAlgorithm
                    };
            // Each run of eight spaces becomes twelve, so lines indented eight spaces reach the
            // twelve-space depth of the template's method bodies; a sixteen-space run becomes
            // twenty-four.
            TranslatedAlgorithm = TranslatedAlgorithm.Replace("        ", "            ");
            return (TranslatedAlgorithm, ParametersDependenciesDict, TimeDependency);
        }

        /// <summary>
        /// Произвести трансляцию алгоритма
        /// </summary>
        /// <param name="Algorithm">Исходный код алгоритма</param>
        /// <param name="ForceDoubleResult">Признак, что алгоритм должен обязательно возвращать значение</param>
        /// <returns></returns>
        public (String Code, Dictionary<String, (String VarName, Parameter Parameter)> Dependencies, Parameter TimeDependency)
            TranslateTimeAlgorithm([CanBeNull] String Algorithm, Boolean ForceDoubleResult)
        {
            // Works like TranslateAlgorithmWithTime, but the container and the name in "DPC."
            // calls come from the translated parameter, and every matched parameter is also added
            // to ParameterDependencies.
            var Source = Algorithm?.Trim();
            if (String.IsNullOrWhiteSpace(Algorithm))
                return (String.Empty, new Dictionary<String, (String VarName, Parameter Parameter)>(), default);

            var Tokens = __TokensRegex.Split(Source).Where(s => s.Length > 0).ToArray();
            var ParametersDependenciesDict = new Dictionary<String, (String VarName, Parameter Parameter)>();
            Parameter TimeDependency = null;
            for (var i = 0; i < Tokens.Length; i++)
            {
                var CurrentToken = Tokens[i];
                if (__Delimiters.Contains(CurrentToken) || __Delimiters.Contains(CurrentToken.Trim()))
                    continue;
                var ContainerMatch = __ContainerValueRegex.Match(CurrentToken);
                if (ContainerMatch != null && ContainerMatch.Success)
                {
                    var ParameterValue = ContainerMatch.Value;
                    // The first argument is the translated parameter's Russian name, so the
                    // container knows which derived parameter asks for the value.
                    Tokens[i] = CurrentToken.Substring(0, ContainerMatch.Index - 4)
                        + $"DPC.GetAlgorithmParameterValue(\"{_Parameter.NameRus}\", \"{ParameterValue}\", time)"
                        + CurrentToken.Substring(ContainerMatch.Index + ContainerMatch.Length);
                    continue;
                }

                var HasHashTag = CurrentToken.StartsWith("#");
                var ParameterNameRus = CurrentToken.Trim();
                if (HasHashTag)
                    ParameterNameRus = ParameterNameRus.Trim('#');
                if (!_Parameter.DPC.TryGetParameterRus(ParameterNameRus, out var P)) continue;
                // As in the static version, a name declared after "var" two tokens back is treated
                // as a local and left alone.
                if ((i >= 2) && (Tokens[i - 2] == "var")) continue;
                if (HasHashTag)
                    TimeDependency = P;
                // Added before the map check, and the set persists across calls, so it gathers
                // parameters from every algorithm translated by this instance.
                _ParameterDependencies.Add(P);
                if (!ParametersDependenciesDict.TryGetValue(ParameterNameRus, out var V))
                {
                    var VarName = GetParameterName(P.NameRus);
                    if (!VarName.Any(c => c != '_')) VarName = GetParameterName(P.NameEng);
                    ParametersDependenciesDict.Add(ParameterNameRus, V = ($"_P_{VarName}", P));
                }
                // Rewrites the token with the instance language; an unsupported language throws
                // here, on the first recognized parameter.
                Tokens[i] = _Language switch
                {
                    InterpreterLanguage.CSharp => $"{V.VarName}[time]",
                    InterpreterLanguage.VisualBasic => $"{V.VarName}(time)",
                    _ => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
                };
            }
            var TranslatedAlgorithm = String.Join(String.Empty, Tokens);
            // The instance overloads pass the stored language to the static helpers.
            TranslatedAlgorithm = RemoveRedundancy(TranslatedAlgorithm);
            TranslatedAlgorithm = TranslateSpecialTokens(TranslatedAlgorithm);
            // Same wrapping rule as the static version: only a single expression without "return"
            // is converted to a result assignment.
            if (ForceDoubleResult && TranslatedAlgorithm != string.Empty)
                TranslatedAlgorithm =
                    _Language switch
                    {
                        InterpreterLanguage.CSharp when !TranslatedAlgorithm.Contains(";") && !TranslatedAlgorithm.Contains("return") => $"result = Convert.ToDouble({TranslatedAlgorithm});",
                        InterpreterLanguage.VisualBasic when !TranslatedAlgorithm.Contains("\n") && !TranslatedAlgorithm.Contains("return") => $"result = Convert.ToDouble({TranslatedAlgorithm})",
                        _ => TranslatedAlgorithm
                    };
            TranslatedAlgorithm = TranslatedAlgorithm.Replace("        ", "            ");
            return (TranslatedAlgorithm, ParametersDependenciesDict, TimeDependency);
        }

        /// <summary>
        /// Произвести трансляцию алгоритма
        /// </summary>
        /// <param name="Algorithm">Исходный код алгоритма</param>
        /// <returns></returns>
        public (String Code, Dictionary<String, (String VarName, Parameter Parameter)> Dependencies, Parameter TimeDependency)
            TranslateInitAlgorithm([CanBeNull] String Algorithm)
        {
            var Source = Algorithm?.Trim();
            if (String.IsNullOrWhiteSpace(Algorithm))
                return (String.Empty, new Dictionary<String, (String VarName, Parameter Parameter)>(), default);

            var Tokens = __TokensRegex.Split(Source).Where(s => s.Length > 0).ToArray();
            var ParametersDependenciesDict = new Dictionary<String, (String VarName, Parameter Parameter)>();
            Parameter TimeDependency = null;
            for (var i = 0; i < Tokens.Length; i++)
            {
                var CurrentToken = Tokens[i];
                if (__Delimiters.Contains(CurrentToken) || __Delimiters.Contains(CurrentToken.Trim()))
                    continue;
                var ContainerMatch = __ContainerValueRegex.Match(CurrentToken);
                if (ContainerMatch != null && ContainerMatch.Success)
                {
                    var ParameterValue = ContainerMatch.Value;
                    // No time argument is passed because the template's Initialize method has no
                    // time value in scope.
                    Tokens[i] = CurrentToken.Substring(0, ContainerMatch.Index - 4)
                        + $"DPC.GetAlgorithmParameterValue(\"{_Parameter.NameRus}\", \"{ParameterValue}\")"
                        + CurrentToken.Substring(ContainerMatch.Index + ContainerMatch.Length);
                    continue;
                }

                var HasHashTag = CurrentToken.StartsWith("#");
                var ParameterNameRus = CurrentToken.Trim();
                if (HasHashTag)
                    ParameterNameRus = ParameterNameRus.Trim('#');
                if (!_Parameter.DPC.TryGetParameterRus(ParameterNameRus, out var P)) continue;
                // The same "var" rule as in the time translators, written as a positive condition;
                // tokens at index 0 or 1 always count as uses.
                if ((i < 2) || (Tokens[i - 2] != "var"))
                {
                    if (HasHashTag)
                        TimeDependency = P;
                    _ParameterDependencies.Add(P);
                    if (!ParametersDependenciesDict.TryGetValue(ParameterNameRus, out var _))
                        ParametersDependenciesDict.Add(ParameterNameRus, ($"_P_{GetParameterName(P.NameRus)}", P));
                }
            }
            var TranslatedAlgorithm = String.Join(String.Empty, Tokens);
            TranslatedAlgorithm = RemoveRedundancy(TranslatedAlgorithm);
            TranslatedAlgorithm = TranslateSpecialTokens(TranslatedAlgorithm);
            // The same eight-to-twelve-space reindent, since this text goes into the Initialize
            // body at the same depth.
            TranslatedAlgorithm = TranslatedAlgorithm.Replace("        ", "            ");
            return (TranslatedAlgorithm, ParametersDependenciesDict, TimeDependency);
        }

        /// <summary>
        /// Instance shortcut that applies the translator's own language.
        /// </summary>
        [NotNull]
        private String RemoveRedundancy([NotNull] String Algorithm) => RemoveRedundancy(_Language, Algorithm);

        /// <summary>
        /// An author's own index right after a rewritten name would leave two indexers, so they are
        /// collapsed. Example: "Speed[i-1]" becomes "_P_Speed[time][i-1]" and then "_P_Speed[i-1]";
        /// "(time)(" is collapsed the same way in Visual Basic.
        /// </summary>
        [NotNull]
        private static String RemoveRedundancy(InterpreterLanguage Language, [NotNull] String Algorithm) => Language switch
        {
            InterpreterLanguage.CSharp => Algorithm.Replace("[time][", "["),
            InterpreterLanguage.VisualBasic => Algorithm.Replace("(time)(", "("),
            _ => throw new ApplicationException("Unknown language type"),
        };

        /// <summary>
        /// Instance shortcut that applies the translator's own language.
        /// </summary>
        [NotNull]
        private String TranslateSpecialTokens([NotNull] String Algorithm) => TranslateSpecialTokens(Language, Algorithm);

        [NotNull]
        private static String TranslateSpecialTokens(InterpreterLanguage Language, [NotNull] String Algorithm)
        {
            // Every replacement is a plain substring replacement over the whole text, so any
            // identifier or string that contains one of these names is changed as well.
            switch (Language)
            {
                case InterpreterLanguage.CSharp:
                    // Longer names must be replaced before their prefixes. If TRANSITION_ALTITUDE
                    // went first, "TRANSITION_ALTITUDE_LANDING" would become the takeoff lookup
                    // followed by "_LANDING". Each nullable attribute falls back to 0 through ??.
                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE_TAKEOFF", "(DPC.Attributes.TakeoffTransitionAltitude ?? 0)");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL_TAKEOFF", "(DPC.Attributes.TakeoffTransitionLevel ?? 0)");

                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE_LANDING", "(DPC.Attributes.LandingTransitionAltitude ?? 0)");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL_LANDING", "(DPC.Attributes.LandingTransitionLevel ?? 0)");

                    // Without a suffix these names take the takeoff values, and the suffixed forms
                    // are already gone by this point.
                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE", "(DPC.Attributes.TakeoffTransitionAltitude ?? 0)");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL", "(DPC.Attributes.TakeoffTransitionLevel ?? 0)");

                    Algorithm = Algorithm.Replace("H_AIRPORT_TAKEOFF", "(DPC.Attributes.TakeoffAirportElevation ?? 0)");
                    Algorithm = Algorithm.Replace("H_AIRPORT_LANDING", "(DPC.Attributes.LandingAirportElevation ?? 0)");

                    Algorithm = Algorithm.Replace("LATITUDE_LANDING", "(DPC.Attributes.LandingRunwayLattitude ?? 0)");
                    Algorithm = Algorithm.Replace("LONGITUDE_LANDING", "(DPC.Attributes.LandingRunwayLongitude ?? 0)");
                    break;
                case InterpreterLanguage.VisualBasic:
                    // IF(x, 0) is the two-argument Visual Basic form that returns x unless it is
                    // Nothing, matching ?? in the C# branch; the order rule is the same.
                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE_TAKEOFF", "(IF(DPC.Attributes.TakeoffTransitionAltitude, 0))");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL_TAKEOFF", "(IF(DPC.Attributes.TakeoffTransitionLevel, 0))");

                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE_LANDING", "(IF(DPC.Attributes.LandingTransitionAltitude, 0))");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL_LANDING", "(IF(DPC.Attributes.LandingTransitionLevel, 0))");

                    Algorithm = Algorithm.Replace("TRANSITION_ALTITUDE", "(IF(DPC.Attributes.TakeoffTransitionAltitude, 0))");
                    Algorithm = Algorithm.Replace("TRANSITION_LEVEL", "(IF(DPC.Attributes.TakeoffTransitionLevel, 0))");

                    Algorithm = Algorithm.Replace("H_AIRPORT_TAKEOFF", "(IF(DPC.Attributes.TakeoffAirportElevation, 0))");
                    Algorithm = Algorithm.Replace("H_AIRPORT_LANDING", "(IF(DPC.Attributes.LandingAirportElevation, 0))");

                    Algorithm = Algorithm.Replace("LATITUDE_LANDING", "(IF(DPC.Attributes.LandingRunwayLattitude, 0))");
                    Algorithm = Algorithm.Replace("LONGITUDE_LANDING", "(IF(DPC.Attributes.LandingRunwayLongitude, 0))");
                    break;
                default:
                    // Any other language value is rejected before the shared replacements run.
                    throw new InvalidEnumArgumentException(nameof(Language), (int) Language, typeof(InterpreterLanguage));
            }
            // These two apply to both languages and have no fallback to 0, because the attributes
            // are used directly.
            Algorithm = Algorithm.Replace("TAKEOFF_G", "DPC.Attributes.G");
            Algorithm = Algorithm.Replace("TAKEOFF_Xt", "DPC.Attributes.Xt");
            return Algorithm;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Repeated calls return at once, so Dispose can be called more than once.
            if (_Disposed) return;
            // Drops the references to the parameter and its dependencies, and marks the instance
            // as disposed.
            _Parameter = null;
            _ParameterDependencies.Clear();
            TimeDependency = null;
            _Disposed = true;
        }
        #region Code generator

        /// <summary>Сгенерировать файл с кодом алгоритма</summary>
        public void GenerateCodeFile(Boolean ForeDoubleResult = true)
        {
            // The directory is named after the parameter's Russian name with invalid characters
            // removed by AssemblyMaker, and sits under the container's InterpterFolderPath; it is
            // created if missing.
            var directory_name         = AssemblyMaker.RemoveInvalidChars(_Parameter.NameRus);
            var algorithm_directory_path = Path.Combine(_Parameter.DPC.InterpterFolderPath, directory_name);
            if (!Directory.Exists(algorithm_directory_path)) Directory.CreateDirectory(algorithm_directory_path);

            // This version joins the path with a literal backslash, while the async version uses
            // Path.Combine.
            var source_file_path = _Language switch
            {
                InterpreterLanguage.CSharp => $"{algorithm_directory_path}\\{directory_name}.cs",
                InterpreterLanguage.VisualBasic => $"{algorithm_directory_path}\\{directory_name}.vb",
                _ => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
            };
            // The source is built before any write, so translation errors surface before the file
            // is touched; building it also updates TimeDependency and ParameterDependencies.
            var source_code = GetSourceCode(ForeDoubleResult);
            // Up to six attempts 100 ms apart; an IOException on the sixth attempt is rethrown,
            // and any other exception propagates at once.
            for (var retry = 0; retry <= 5; retry++)
            {
                try { WriteTranslatedAlgorithm(source_file_path, source_code); } 
                catch (IOException)
                {
                    System.Diagnostics.Trace.TraceWarning($"Ошибка доступа к файлу {source_file_path}");
                    if (retry >= 5) throw;
                    Thread.Sleep(100);
                    continue;
                }
                // Reached only after a successful write, ending the retry loop.
                break;
            }
            // Set only after the file is written; if every attempt fails, these keep their earlier
            // values.
            AlgorithmDirectoryPath = algorithm_directory_path;
            PathOfTranslatedAlgorithm = source_file_path;
        }

        /// <summary>Сгенерировать файл с кодом алгоритма</summary>
        public async Task GenerateCodeFileAsync(Boolean ForeDoubleResult = true, CancellationToken Cancel = default)
        {
            // Same steps as GenerateCodeFile, but writing and waiting are asynchronous and honor
            // the cancellation token.
            var directory_name           = AssemblyMaker.RemoveInvalidChars(_Parameter.NameRus);
            var algorithm_directory_path = Path.Combine(_Parameter.DPC.InterpterFolderPath, directory_name);
            if (!Directory.Exists(algorithm_directory_path)) Directory.CreateDirectory(algorithm_directory_path);

            var source_file_path = _Language switch
            {
                InterpreterLanguage.CSharp => Path.Combine(algorithm_directory_path, $"{directory_name}.cs"),
                InterpreterLanguage.VisualBasic => Path.Combine(algorithm_directory_path, $"{directory_name}.vb"),
                _ => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
            };
            var source_code = GetSourceCode(ForeDoubleResult);
            for (var retry = 0; retry <= 5; retry++)
            {
                try
                {
                    // The break sits inside the try, so only a successful write leaves the loop; a
                    // failure goes to the catch and the next attempt.
                    await WriteTranslatedAlgorithmAsync(source_file_path, source_code, Cancel).ConfigureAwait(false);
                    break;
                }
                catch (IOException)
                {
                    System.Diagnostics.Trace.TraceWarning($"Ошибка доступа к файлу {source_file_path}");
                    if (retry >= 5) throw;
                    // The delay observes the token, so cancelling during the wait throws
                    // OperationCanceledException instead of retrying.
                    await Task.Delay(100, Cancel).ConfigureAwait(false);
                }
            }
            AlgorithmDirectoryPath = algorithm_directory_path;
            PathOfTranslatedAlgorithm = source_file_path;
        }

        /// <summary>Получить шаблон кода алгоритма</summary>
        /// <returns></returns>
        [NotNull]
        private String GetTemplate() => _Language switch
        {
            InterpreterLanguage.CSharp =>
                @"
using System;
using System.Collections.Generic;

using FendeVel;
using FendeVel.ContainerCore;
using FendeVel.Utilities;

using static System.Math;

namespace Calculator
{
    ###ClassSummary###
    public class Program : FendeVel.ContainerCore.InterpreterCore.AlgorithmProgram
    {
        #region Basic parameters

        ###Parameters###

        #endregion

        #region Global variables

        ###GlobalVariables###

        #endregion

        public Program(ParametersContainer DPC) : base(DPC)
        {
            ###ParametersInit###
        }
        
        public override void Initialize()
        {
            #region Algorithm

            ###InitializeAlgorithm###

            #endregion
        }

        public override double AlgorithmAtTime(double time)
        {
            double result = 0;

            #region Algorithm

            ###Algorithm###

            #endregion

            prevValue = result;
            return result;
        }

        public override double AlgorithmRadynessDropAtTime(double time)
        {
            double result = 0;

            #region Algorithm readiness drop 

            ###Algorithm_RDN_drop###

            #endregion

            return result;
        }

        ###ParametersDispose###
    }
}".Trim(),
            InterpreterLanguage.VisualBasic =>
                @"
Imports System
Imports FendeVel
Imports FendeVel.ContainerCore
Imports FendeVel.Utilities

Imports System.Math

Namespace Calculator
    ###ClassSummary###
    Public Class Program
        Inherits FendeVel.ContainerCore.InterpreterCore.AlgorithmProgram

        ###Parameters###

        ###GlobalVariables###

        Public Sub New(DPC as ParametersContainer)
            MyBase.New(DPC)

            ###ParametersInit###

        End Sub

        Public Overrides Sub Initialize()

            ###InitializeAlgorithm###

        End Sub

        Public Overrides Function AlgorithmAtTime(ByVal time As Double) As Double
            Dim result As Double
            
            ###Algorithm###

            prevValue = result
            Return result
        End Function

        Public Overrides Function AlgorithmRadynessDropAtTime(ByVal time As Double) As Double
            Dim result As Double

            ###Algorithm_RDN_drop###

            Return result
        End Function

        ###ParametersDispose###
        
    End Class
End Namespace".Trim(),
            _ => throw new InvalidEnumArgumentException(nameof(_Language), (int)_Language, typeof(InterpreterLanguage)),
        };

        /// <summary>Получить шаблон краткого описания класса</summary>
        /// <param name="AlgorithmName">Название алгоритма</param>
        /// <returns></returns>
        [NotNull]
        private String GetClassSummary(String AlgorithmName) => (_Language switch
        {
            InterpreterLanguage.CSharp => "///",
            InterpreterLanguage.VisualBasic => "'''",
            _ => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
        } + " <summary>" + AlgorithmName + "</summary>");

        /// <summary>
        /// Получить код класса-наследника с вычислительным алгоритмом
        /// </summary>
        /// <returns></returns>
        private String GetSourceCode(Boolean ForeDoubleResult)
        {
            // The Russian name becomes the generated class's summary comment.
            var Summary = GetClassSummary(_Parameter.NameRus);

            // Global variable definitions are pasted as written, without token translation.
            var GlobalVariables = TranslateGlobalVariables(_Parameter.GlobalVariableDefinition);

            // Order matters for TimeDependency: the initialization mark is set first, and the main
            // algorithm's mark overrides it. The readiness-drop mark wins only when none is set or
            // its Frequency is higher; e.g. with 8 from the main algorithm, 16 wins and 4 does
            // not. Without any mark, the property keeps the value it had before.
            var (Initialize,  InitializeDependencies, TimeDependencyInit) = TranslateInitAlgorithm(_Parameter.InitializeAlgorithm);
            if (TimeDependencyInit != null)
                TimeDependency = TimeDependencyInit;
            var (Compute,     Dependencies,           TimeDependencyInc)  = TranslateTimeAlgorithm(_Parameter.Algorithm, ForeDoubleResult);
            if (TimeDependencyInc != null)
                TimeDependency = TimeDependencyInc;
            // The main algorithm's map is the base; initialization entries are added only for
            // names it lacks, so the main algorithm's variable name wins for a shared key.
            foreach (var (p, (ParamNameInit, ParamInit)) in InitializeDependencies)
                if (!Dependencies.ContainsKey(p))
                    Dependencies.Add(p, (ParamNameInit, ParamInit));

            // The readiness-drop text is translated with the same ForceDoubleResult rule as the
            // main algorithm.
            var (RadynessDrop,    RadynessDropDependencies, TimeDependencyRdn) = TranslateTimeAlgorithm(_Parameter.AlgorithmReadinessDrop, ForeDoubleResult);
            if (TimeDependencyRdn != null)
                if (TimeDependency is null || TimeDependencyRdn.Frequency > TimeDependency.Frequency)
                TimeDependency = TimeDependencyRdn;
            foreach (var (p, (ParamNameRdn, ParamRdn)) in RadynessDropDependencies)
                if (!Dependencies.ContainsKey(p))
                    Dependencies.Add(p, (ParamNameRdn, ParamRdn));

            // One field per generated variable name: two parameters whose names sanitize to the
            // same text, e.g. "Va-1" and "Va/1" both giving "_P_Va_1", produce a single field.
            var Parameters = Dependencies.Values.Select(p => (p.VarName, p.Parameter)).Distinct(p => p.VarName).ToArray();
            
            var Parameters_Declaration = GetParametersDeclaration(Parameters);

            // Each field is loaded from the container by parameter ID, with the Russian name as a
            // trailing comment; CRLF plus twelve spaces matches the constructor body's
            // indentation.
            var ParametersInit = _Language switch
            {
                InterpreterLanguage.CSharp      => Parameters.Select(p => $"{p.VarName} = DPC[{p.Parameter.ID}]; // {p.Parameter.NameRus}").JoinStrings("\r\n            "),
                InterpreterLanguage.VisualBasic => Parameters.Select(p => $"{p.VarName} = DPC({p.Parameter.ID}) ' {p.Parameter.NameRus}").JoinStrings("\r\n            "),
                _                               => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
            };

            // Gets the Dispose override text; it is empty when there are no dependencies.
            var Dispose = GetDisposeSourceCode(Dependencies, Parameters);

            // Chained Replace calls fill each ###name### placeholder of the language template with
            // the matching generated part.
            return GetTemplate().Replace("###ClassSummary###", Summary).Replace("###Parameters###", Parameters_Declaration)
                                .Replace("###GlobalVariables###", GlobalVariables).Replace("###InitializeAlgorithm###", Initialize)
                                .Replace("###ParametersInit###", ParametersInit).Replace("###Algorithm###", Compute)
                                .Replace("###Algorithm_RDN_drop###", RadynessDrop).Replace("###ParametersDispose###", Dispose);
        }

        /// <summary>Преобразовать текст глобальных переменных</summary>
        /// <param name="GlobalVariableDefinition">Текст объявления глобальных переменных</param>
        /// <returns></returns>
        private String TranslateGlobalVariables(String GlobalVariableDefinition)
        {
            // Null, empty or whitespace-only definitions become a placeholder comment; any
            // language other than C# gets the Visual Basic comment form.
            var Temp   = GlobalVariableDefinition?.Trim();
            return (Temp != null && Temp.Length > 0) ? Temp : _Language switch
            {
                InterpreterLanguage.CSharp => "/* Empty */",
                _ => "' Empty",
            };
        }

        /// <summary>
        /// Builds an override that calls the base Dispose first and then, only when disposing, sets
        /// each generated field to null, so the generated class drops its Parameter references. It
        /// returns an empty string when there are no dependencies, which leaves the placeholder
        /// blank.
        /// </summary>
        private String GetDisposeSourceCode(Dictionary<String, (String VarName, Parameter Parameter)> Dependencies, (String VarName, Parameter)[] Parameters)
        {
            if (Dependencies.Count <= 0) return String.Empty;
            switch (Language)
            {
                case InterpreterLanguage.CSharp:
                    // One assignment per deduplicated field, joined with CRLF plus twelve spaces
                    // to match the method body's indentation.
                    var nulls = Parameters.Select(p => p.VarName + " = null;").JoinStrings("\r\n            ");
                    return 
                        "protected override void Dispose(bool disposing)\n" +
                        "        {\n" +
                        "            base.Dispose(disposing);\n" +
                        "            if(!disposing) return;\n\n            " +
                        nulls + "\n\n        }";
                case InterpreterLanguage.VisualBasic:
                    var nothings = Parameters.Select(p => p.VarName + " = Nothing").JoinStrings("\r\n            ");
                    return 
                        "Protected Overrides Sub Dispose(ByVal disposing As Boolean)\n" +
                        "            MyBase.Dispose(disposing)\n" +
                        "            If Not disposing Then Return\n\n            " +
                        nothings + "\n\n        End Sub";
            }
            // Reached only for a language that neither case handles.
            throw new ArgumentOutOfRangeException(nameof(Language), Language, null);
        }

        /// <summary>
        /// Emits a documented private Parameter field; e.g. ID 5 with name Mass gives
        /// "///&lt;summary&gt;[id:5]Mass&lt;/summary&gt;", then a line break, eight spaces and
        /// "private Parameter _P_Mass;".
        /// </summary>
        [NotNull]
        private String GetParameterDeclaration(String Substitution, [NotNull] Parameter Parameter) => _Language switch
        {
            InterpreterLanguage.CSharp => $"///<summary>[id:{Parameter.ID}]{Parameter.NameRus}</summary>\r\n        private Parameter {Substitution};",
            InterpreterLanguage.VisualBasic => $"'''<summary>[id:{Parameter.ID}]{Parameter.NameRus}</summary>\r\n        Private {Substitution} As Parameter",
            _ => throw new ArgumentOutOfRangeException(nameof(_Language), _Language, null),
        };

        /// <summary>
        /// Declarations are separated by a blank line and eight spaces, matching the class-body
        /// indentation of the template.
        /// </summary>
        private String GetParametersDeclaration((String Substitution, Parameter Parameter)[] Parameters) => Parameters.Select(p => GetParameterDeclaration(p.Substitution, p.Parameter)).JoinStrings("\r\n\r\n        ");

        /// <summary>Запись в файл преобразованного алгоритма</summary>
        /// <param name="FilePath">Путь к файлу для записи алгоритма</param>
        /// <param name="SourceCode">Код транслированного алгоритма</param>
        private static void WriteTranslatedAlgorithm([NotNull] String FilePath, [NotNull] String SourceCode) => File.WriteAllText(FilePath, SourceCode, Encoding.Unicode);

        /// <summary>Запись в файл преобразованного алгоритма</summary>
        /// <param name="FilePath">Путь к файлу для записи алгоритма</param>
        /// <param name="SourceCode">Код транслированного алгоритма</param>
        /// <param name="Cancel">Токен отмены ассинхронной задачи</param>
        public static async Task WriteTranslatedAlgorithmAsync([NotNull] String FilePath, [NotNull] String SourceCode, CancellationToken Cancel = default)
        {
            // The token is checked once before the file is opened; the write itself does not
            // receive it, so a started write runs to the end.
            Cancel.ThrowIfCancellationRequested(); 
            // The false argument overwrites any existing file, and Encoding.Unicode writes UTF-16
            // little-endian with a byte-order mark, as File.WriteAllText does in the synchronous
            // version.
            using var writer = new StreamWriter(FilePath, false, Encoding.Unicode);
            // The using declaration disposes the writer when the method ends, which flushes the
            // text to the file.
            await writer.WriteAsync(SourceCode).ConfigureAwait(false);
        }
#endregion
    }
}
