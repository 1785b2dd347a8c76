/*
 * Holds a catalogue of flight-data parameters and reads their values from a recorded data file on
 * demand. It keeps several pieces of shared state in step: the parameter list, the group list, the
 * name lookup tables and an ID-to-list-position table. A configuration is loaded first, from XML
 * through Deserialize and HandleHashTables, or from .cfg through a loader, and LoadDataFile then
 * opens an Arinc717Reader over the data file. After that, ReadParams collects the dependencies of
 * derived parameters, locks the set, reads raw parameters from the file, then calculates derived
 * and DLL-based ones. The rest converts file seconds to clock time, packs read values into a zip
 * archive and restores them, and reads single values or value streams straight from the file.
 */
using MathCore;
using MathCore.Annotations;
using Newtonsoft.Json;
using FendeVel.ContainerCore.ContainerLoaders;
using FendeVel.ContainerCore.Containers;
using FendeVel.ContainerCore.InterpreterCore;
using FendeVel.ContainerCore.Readers;
using FendeVel.Utilities;
using FendeVel.ContainerCore.Algorithms;
using FendeVel.ContainerCore.Parameters;
using FendeVel.ContainerCore.Service.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using static System.Math;

#nullable enable
// ReSharper disable InconsistentNaming
// ReSharper disable CoVariantArrayConversion

namespace FendeVel.ContainerCore
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
  public sealed class ParametersContainer : IDisposable
  {
    /// <summary>
    /// Reader for the open data file, assigned only after Open or OpenAsync succeeds. While it is
    /// null, FileDuration is NaN, ReadParamsAsync and the EnumValues methods throw
    /// InvalidOperationException, and the other delegating methods cannot run.
    /// </summary>
    private Arinc717Reader _Arinc717Reader;

    /// <summary>
    /// ID of the shared EmptyParameter. The ID indexer accepts only IDs above zero, so ID 0 never
    /// resolves to a stored parameter.
    /// </summary>
    public const int EmptyParameterID = 0;

    /// <summary>
    /// The ID table stores positions in this list. AddParameter and RemoveParameter keep the
    /// lookups in step, and HandleHashTables rebuilds them after deserialization. Editing the list
    /// any other way leaves the lookups stale.
    /// </summary>
    public List<Parameter> Parameters { get; set; } = new List<Parameter>();

    private ObservableCollection<ParameterGroup> _Groups;

    #region Атрибуты полета

    private FlightAttributes __Attributes = new FlightAttributes();

    /// <summary>
    /// Marked XmlIgnore, so it is not part of the configuration XML. It is filled from the data
    /// file's .xml side file or by LoadAttributesAsync, and it also supplies the "Attributes."
    /// values in GetAlgorithmParameterValue.
    /// </summary>
    [XmlIgnore]
    public FlightAttributes Attributes
    {
      get => __Attributes;
      set => __Attributes = value;
    }

    #endregion


    /// <summary>
    /// Cache of buffered algorithm values keyed by (parameter, value name), created on first use.
    /// Nothing in this class removes entries, so a buffered value, NaN included, is returned again
    /// for the same key from then on.
    /// </summary>
    private readonly Lazy<ConcurrentDictionary<(string, string), double>> _AlgorithmValuesBuffer = new Lazy<ConcurrentDictionary<(string, string), double>>(() => new ConcurrentDictionary<(string, string), double>());

    /// <summary>
    /// Each handler receives the starting value already set in the event arguments (an attribute
    /// value or NaN) and may overwrite it. All handlers share the same arguments object, and the
    /// value left in it after the last handler is the result.
    /// </summary>
    public event EventHandler<ParameterValueRequestEventArgs>? AlgorithmValueInitialize;

    /// <summary>
    /// The starting value comes from the flight attributes when the name has the "Attributes."
    /// prefix, which is 11 characters long. For example, "Attributes.X" looks up "X"; any other
    /// name starts as NaN. With no subscriber, that starting value is returned as is. Otherwise the
    /// handlers decide the result, either on every call or, with Bufferize, once per key.
    /// </summary>
    public double GetAlgorithmParameterValue(string Parameter, string ValueName, bool Bufferize = false)
    {
      // A null name is treated as empty so StartsWith cannot throw, and the starting value becomes
      // NaN.
      if (ValueName is null) ValueName = "";
      var value = ValueName.StartsWith("Attributes.")
          ? FlightAttributes.GetValue(Attributes, ValueName[11..])
          : double.NaN;

      // The delegate is copied once, so an unsubscribe between the null check and the call cannot
      // leave a null to invoke.
      var event_handler = AlgorithmValueInitialize;

      if (event_handler is null)
        return value;

      // GetOrAdd runs the factory only for a key not yet cached. The factory uses the starting
      // value computed for this call. Under concurrent calls the factory can run more than once
      // for a key, and only one result is stored.
      if (Bufferize)
        return _AlgorithmValuesBuffer.Value.GetOrAdd((Parameter, ValueName), v =>
        {
          // If no handler is subscribed when the factory runs, NaN is stored for this key and
          // returned on every later buffered call.
          var inner_event_handler = AlgorithmValueInitialize;
          if (inner_event_handler is null) return double.NaN;

          var (parameter, value_name) = v;

          var e = new ParameterValueRequestEventArgs(parameter, value_name)
          {
              Value = value
          };
          inner_event_handler(this, e);
          return e.Value;
        });

      var args = new ParameterValueRequestEventArgs(Parameter, ValueName)
      {
          Value = value
      };
      event_handler(this, args);
      return args.Value;
    }

    /// <summary>
    /// Same lookup as above, but the request carries a time. It is never buffered, because the
    /// result depends on that time.
    /// </summary>
    public double GetAlgorithmParameterValue(string Parameter, string ValueName, double Time)
    {
      if (ValueName is null) ValueName = "";
      var value = ValueName.StartsWith("Attributes.")
          ? FlightAttributes.GetValue(Attributes, ValueName[11..])
          : double.NaN;

      var event_handler = AlgorithmValueInitialize;

      if (event_handler is null)
        return value;

      var args = new ParameterValueRequestEventArgs(Parameter, ValueName, Time)
      {
          Value = value
      };
      event_handler(this, args);
      return args.Value;
    }

    #region Файлы и пути полученных данных ============================================

    /// <summary>
    /// True only while a data file name is set and the file exists at the moment of the call; the
    /// disk is checked on every read.
    /// </summary>
    [XmlIgnore]
    public bool Initialized => DataFile is { Exists: true };
    #endregion
    #region Наименования =============================================================

    /// <summary>
    /// Chosen on each read from CurrentLanguage.English, so the result follows a language switch
    /// without reloading anything.
    /// </summary>
    public string Name => CurrentLanguage.English ? NameEng : NameRus;

    public string Description => CurrentLanguage.English ? DescriptionEng : DescriptionRus;

    public string NameRus { get; set; }

    public string DescriptionRus { get; set; }

    public string NameEng { get; set; }

    public string DescriptionEng { get; set; }
    #endregion

    #region Пути к файлам ============================================================

    /// <summary>
    /// Set by LoadContainer to the configuration file path for .xml configurations. DatabaseFile
    /// and DatabaseFileName are derived from it on every access.
    /// </summary>
    [XmlIgnore]
    public string DatabaseFilePath { get; set; }

    [XmlIgnore]
    public FileInfo DatabaseFile => new FileInfo(DatabaseFilePath);

    /// <summary>
    /// File name without folder or extension, for example "A320" for "C:\cfg\A320.xml".
    /// LoadContainer uses it to name this configuration's interpreter folder.
    /// </summary>
    [XmlIgnore]
    public string DatabaseFileName => Path.GetFileNameWithoutExtension(DatabaseFilePath);


    /// <summary>
    /// Assigned by LoadDataFile before the reader is opened, so it keeps the path even when opening
    /// then fails and the method returns false.
    /// </summary>
    [XmlIgnore]
    public string CurrentFileName { get; private set; }

    /// <summary>
    /// Checks only that a name is set, not that the file exists; Initialized also checks existence.
    /// </summary>
    public bool IsDataFileLoaded => CurrentFileName is { Length: >0 };

    /// <summary>
    /// A new FileInfo for each access, or null when no data file name is set.
    /// </summary>
    [XmlIgnore]
    public FileInfo DataFile => IsDataFileLoaded ? new FileInfo(CurrentFileName) : default;

    /// <summary>
    /// NaN until a data file has been opened.
    /// </summary>
    [XmlIgnore] public double FileDuration => _Arinc717Reader?.FileDuration ?? double.NaN;

    #endregion

    /// <summary>
    /// Every group holds a back reference set by SetContainer. Replacing the collection detaches
    /// the old groups and the change handler, then attaches the new ones, so later adds and removes
    /// keep the references right.
    /// </summary>
    public ObservableCollection<ParameterGroup> Groups
    {
      get => _Groups;
      set
      {
        // Assigning the same instance again returns early, so the change handler is never
        // subscribed twice.
        if (ReferenceEquals(_Groups, value)) return;
        if (_Groups != null)
        {
          foreach (var G in _Groups)
            G.SetContainer(null);
          _Groups.CollectionChanged -= OnGroupsCollectionChanged;
        }
        _Groups = value;
        if (_Groups is null) return;
        foreach (var G in _Groups)
          G.SetContainer(this);
        _Groups.CollectionChanged += OnGroupsCollectionChanged;
      }
    }



    /// <summary>
    /// Number of 16-bit words in one subframe. It is passed to the reader and sets the frame size
    /// in bytes (twice this value) in GetParameterValue. Words at or beyond this number are skipped
    /// there.
    /// </summary>
    public int WordsInSubframe { get; set; }

    /// <summary>
    /// ID of the parameter used as the superframe counter. It is resolved through the ID indexer,
    /// so an unknown ID passes EmptyParameter to the reader, and GetParameterValue then finds no
    /// counter.
    /// </summary>
    public int SuperframeID { get; set; }

    /// <summary>
    /// Folder under InterpterRootFolderPath named after DatabaseFileName. LoadContainer creates it
    /// if it is missing.
    /// </summary>
    [XmlIgnore]
    public string InterpterFolderPath { get; set; }

    private const string __InterpreterAlgorithmDirectoryName = "Interpreter_Algorithms";

    public static string ApplicationFolderPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Resolved from the entry assembly's folder. As a static initializer it runs before the static
    /// constructor, which then creates the directory.
    /// </summary>
    public static string InterpterRootFolderPath { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), __InterpreterAlgorithmDirectoryName);

    /// <summary>
    /// Size of the ID table. IDs must lie between 0 and 9999: the ID indexer returns EmptyParameter
    /// outside 1 to 9999, and methods that index the table directly throw IndexOutOfRangeException.
    /// </summary>
    private const int __IDtoIndexArrayMaxSize = 10000;

    /// <summary>
    /// Maps a parameter ID to its position in Parameters, with -1 meaning the ID is unused.
    /// </summary>
    private readonly int[] _IDtoIndexArray;


    /// <summary>
    /// Cached once by the static constructor for ClearFileName.
    /// </summary>
    private static readonly char[] __InvalidFileNameChars;

    /// <summary>
    /// Parameters currently being read. Lock and Unlock change it only while holding a lock on the
    /// set itself.
    /// </summary>
    private readonly HashSet<Parameter> _ParameterReadingLockList = new HashSet<Parameter>();

    #region Events

    /// <summary>
    /// Keeps each group's container reference in step with the collection: added items are
    /// attached, removed items are detached, and a replace does both. Move changes no membership,
    /// so it needs nothing.
    /// </summary>
    private void OnGroupsCollectionChanged(object Sender, NotifyCollectionChangedEventArgs E)
    {
      switch (E.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (var item in E.NewItems)
            ((ParameterGroup)item).SetContainer(this);
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (var item in E.OldItems)
            ((ParameterGroup)item).SetContainer(null);
          break;
        case NotifyCollectionChangedAction.Replace:
          foreach (var item in E.OldItems)
            ((ParameterGroup)item).SetContainer(null);
          foreach (var item in E.NewItems)
            ((ParameterGroup)item).SetContainer(this);
          break;
        // Reset event arguments carry no old items, so only the groups still in the collection are
        // re-attached. After Clear the collection is empty and the loop does nothing.
        case NotifyCollectionChangedAction.Reset:
          if (_Groups != null)
            foreach (var G in _Groups)
              G.SetContainer(this);
          break;
        case NotifyCollectionChangedAction.Move:
          break;
      }
    }
    #endregion

    #region === Конструктор и работа с объектом =================================

    static ParametersContainer()
    {
      __InvalidFileNameChars = Path.GetInvalidFileNameChars();
      // In design-time mode the interpreter directory is not created.
      if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
      if (!Directory.Exists(InterpterRootFolderPath))
        Directory.CreateDirectory(InterpterRootFolderPath);
    }

    /// <summary>
    /// Groups is assigned through its setter so the change handler is attached from the start.
    /// Every ID slot begins at -1. XmlSerializer also builds instances through this constructor.
    /// </summary>
    public ParametersContainer()
    {
      Groups = new ObservableCollection<ParameterGroup>();
      _IDtoIndexArray = new int[__IDtoIndexArrayMaxSize];
      for (var i = 0; i < __IDtoIndexArrayMaxSize; i++) _IDtoIndexArray[i] = -1;
    }

    /// <summary>
    /// Shared sentinel returned by lookups that miss. Callers compare against it by reference
    /// rather than testing for null. It is static, so the same instance is shared by all
    /// containers.
    /// </summary>
    public static Parameter EmptyParameter { get; } = new Parameter(EmptyParameterID, ParameterType.UINT16, "Параметр не найден", "Параметр не найден", "")
    {
        NameRus = "Параметр не найден",
        CommentRus = "Параметр не найден",
        NameEng = "Parameter not found",
        CommentEng = "Parameter not found"
    }.InitializeObject(p => p.LoadData(0).DisposeAfter(d => d[0] = 0));

    public double MaxSeconds => FileDuration;

    public override string ToString()
    {
      return Name + " (" + Description + ")";
    }

    /// <summary>
    /// Truncates to whole seconds and never wraps the hours. For example, 3725.9 gives 3725
    /// seconds, which is "01:02:05", and 90000 gives "25:00:00".
    /// </summary>
    public string GetTimeString(double Time)
    {
      var seconds = (int)Time;
      return $"{seconds / 3600:D2}:{seconds / 60 % 60:D2}:{seconds % 60:D2}".Replace(' ', '0');
    }

    /// <summary>
    /// The fraction is truncated to milliseconds and follows a comma. For example, 3725.25 gives
    /// "01:02:05,250".
    /// </summary>
    public string GetFractionalTimeString(double Time)
    {
      var seconds = (int)Time;
      var fraction = Time - seconds;
      return string.Format("{0:D2}:{1:D2}:{2:D2},{3:D3}", seconds / 3600, seconds / 60 % 60, seconds % 60, (int)(fraction * 1000)).Replace(' ', '0');
    }

    /// <summary>
    /// Returns null, not an empty sequence, when the directory is missing, and lists only top-level
    /// *.xml files.
    /// </summary>
    public static IEnumerable<string> GetAvailableContainers(string DirectoryPath) =>
        Directory.Exists(DirectoryPath) ? Directory.GetFiles(DirectoryPath, "*.xml") : null;

    /// <summary>
    /// Loads the configuration only; no data file is opened. A null or empty path gives null.
    /// </summary>
    public static ParametersContainer GetEmptyContainer(string ContainerFilePath) =>
        ContainerFilePath is { Length: > 0 } ? LoadContainer(ContainerFilePath) : null;

    #region Кэширование значений и имён

    public static int MaxCapacity => __IDtoIndexArrayMaxSize;


    /// <summary>
    /// Tries the ID first, then the name, and returns EmptyParameter only when both miss. For
    /// example, ID 0 always misses, so the name alone decides.
    /// </summary>
    public Parameter this[int ID, string name]
    {
      get
      {
        Parameter p = this[ID];
        if (p != EmptyParameter)
          return p;
        p = this[name];
        if (p != EmptyParameter)
          return p;
        return EmptyParameter;
      }
    }

    /// <summary>
    /// Unlike GetParameter, this never returns null, but a null name still throws
    /// ArgumentNullException.
    /// </summary>
    public Parameter this[string Name] => GetParameter(Name) ?? EmptyParameter;

    /// <summary>
    /// The name table ignores case, so "SPEED" finds a parameter named "Speed". A miss returns
    /// null, and a null name throws.
    /// </summary>
    public Parameter GetParameter(string Name) => _HashByName.TryGetValue(Name ?? throw new ArgumentNullException(nameof(Name)), out var p) ? p : null;

    /// <summary>
    /// The ID must lie between 1 and 9999 and have a stored position; anything else gives the
    /// sentinel.
    /// </summary>
    public Parameter this[int ID] => ID > 0 && ID < __IDtoIndexArrayMaxSize && _IDtoIndexArray[ID] >= 0 ? Parameters[_IDtoIndexArray[ID]] : EmptyParameter;

    /// <summary>
    /// The pre-increment makes 1001 the first candidate, so IDs up to 1000 are never handed out.
    /// The scan has no upper check: with every slot up to 9999 taken, it runs past the table and
    /// throws IndexOutOfRangeException.
    /// </summary>
    public int GetFreeID()
    {
      var i = 1000;
      while (_IDtoIndexArray[++i] != -1) ;
      return i;
    }

    /// <summary>
    /// A free name is returned as is. A taken name gets "__1", "__2" and so on until it is free,
    /// for example "Speed", then "Speed__1", then "Speed__2". A name that already ends in "__N",
    /// with the "__" not at the start, first tries N + 1, so "Speed__2" tries "Speed__3".
    /// </summary>
    public string GetFreeName(string PreferredName)
    {
      string NewName = PreferredName;
      var IDPostfix = 0;

      var FilteridIndex = NewName.IndexOf("__", StringComparison.Ordinal);
      // When the suffix is not a number, TryParse leaves IDPostfix at 0, so the loop below starts
      // at "__1".
      if (FilteridIndex > 0 && (FilteridIndex + 2) < NewName.Length && int.TryParse(NewName[(FilteridIndex + 2)..], out IDPostfix))
        NewName = $"{PreferredName[..FilteridIndex]}__{++IDPostfix}";
      while (_HashByName.ContainsKey(NewName.ToLower()))
        NewName = $@"{PreferredName}__{++IDPostfix}";
      return NewName;
    }

    public bool Contains(string ParameterName) =>
        _HashByName.ContainsKey((ParameterName ?? throw new ArgumentNullException(nameof(ParameterName))).ToLower());

    /// <summary>
    /// Each parameter contributes its lower-cased Russian and English names, once when they are
    /// equal, so a parameter never duplicates itself. The result maps each name shared by two or
    /// more parameters to those parameters. For example, one parameter with English name "Speed"
    /// and another with Russian name "speed" both fall under "speed". A null name throws.
    /// </summary>
    public Dictionary<string, Parameter[]> FindNameDuplicatesInContainer() =>
        Parameters.SelectMany(p => new[] { new { Name = p.NameRus.ToLower(), Parameter = p }, new { Name = p.NameEng.ToLower(), Parameter = p } }.Distinct(pp => pp.Name))
        .GroupBy(p => p.Name.ToLower(), p => p.Parameter)
        .Where(p => p.Count() > 1)
        .ToDictionary(p => p.Key, p => p.ToArray());


    /// <summary>
    /// Compares every pair of parameters, so the cost grows with the square of the count. Only
    /// names that are not blank are compared, ignoring case and across languages. The outer
    /// parameter always matches itself, so only a list longer than one is a duplicate. For each
    /// inner parameter, only the first matching condition adds it.
    /// </summary>
    public Dictionary<string, Parameter[]> FindNameDuplicatesInContainer2()
    {
      var duplicates = new Dictionary<string, Parameter[]>();

      foreach (var parameter in Parameters)
      {
        var list = new List<Parameter>();
        string tmp = string.Empty;
        foreach (var pp in Parameters)
        {
          if (pp.NameRus.IsNotNullOrWhiteSpace() &&
             parameter.NameRus.IsNotNullOrWhiteSpace() &&
             pp.NameRus.ToLower().Equals(parameter.NameRus.ToLower()))
          {
            tmp = parameter.NameRus;
            list.Add(pp);
          }
          else if (pp.NameEng.IsNotNullOrWhiteSpace() &&
             parameter.NameEng.IsNotNullOrWhiteSpace() &&
             pp.NameEng.ToLower().Equals(parameter.NameEng.ToLower()))
          {
            tmp = parameter.NameEng;
            list.Add(pp);
          }
          else if (pp.NameEng.IsNotNullOrWhiteSpace() &&
             parameter.NameRus.IsNotNullOrWhiteSpace() &&
             pp.NameEng.ToLower().Equals(parameter.NameRus.ToLower()))
          {
            tmp = parameter.NameRus;
            list.Add(pp);
          }
          else if (pp.NameRus.IsNotNullOrWhiteSpace() &&
             parameter.NameEng.IsNotNullOrWhiteSpace() &&
             pp.NameRus.ToLower().Equals(parameter.NameEng.ToLower()))
          {
            tmp = parameter.NameEng;
            list.Add(pp);
          }
        }

        // The key is the outer parameter's name as written, taken from the last match. A key
        // already stored is not added again, so the first group found for a name wins.
        if (list.Count > 1 && !duplicates.ContainsKey(tmp))
        {
          duplicates.Add(tmp, list.ToArray());
        }
      }
      return duplicates;
    }

#pragma warning disable CA1024 // Заменить методы "get" на свойства
    public bool ContainsDuplicate()
#pragma warning restore CA1024 // Заменить методы "get" на свойства
    {
      return FindNameDuplicatesInContainer().Count > 0;
    }

    /// <summary>
    /// Comparison is case-sensitive and skips blank names. A parameter already in the list matches
    /// itself.
    /// </summary>
    public bool TryFindParameterByNameInContainer(Parameter parameter)
    {
      return Parameters.Any(p => (p.NameRus.IsNotNullOrWhiteSpace() &&
                                  parameter.NameRus.IsNotNullOrWhiteSpace() &&
                                  p.NameRus.Equals(parameter.NameRus)) ||
                                 (p.NameEng.IsNotNullOrWhiteSpace() &&
                                  parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                  p.NameEng.Equals(parameter.NameEng)) ||
                                 (p.NameEng.IsNotNullOrWhiteSpace() &&
                                  parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                  p.NameEng.Equals(parameter.NameRus)) ||
                                 (p.NameRus.IsNotNullOrWhiteSpace() &&
                                  parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                  p.NameRus.Equals(parameter.NameEng)));
    }

    public IEnumerable<Parameter> GetParametersWithSameName(Parameter parameter)
    {
      return Parameters.Where(p => (p.NameRus.IsNotNullOrWhiteSpace() &&
                                    parameter.NameRus.IsNotNullOrWhiteSpace() &&
                                    p.NameRus.Equals(parameter.NameRus)) ||
                                   (p.NameEng.IsNotNullOrWhiteSpace() &&
                                    parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                    p.NameEng.Equals(parameter.NameEng)) ||
                                   (p.NameEng.IsNotNullOrWhiteSpace() &&
                                    parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                    p.NameEng.Equals(parameter.NameRus)) ||
                                   (p.NameRus.IsNotNullOrWhiteSpace() &&
                                    parameter.NameEng.IsNotNullOrWhiteSpace() &&
                                    p.NameRus.Equals(parameter.NameEng)));
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Проверить аргументы или открытые методы", MessageId = "2", Justification = "<Ожидание>")]
    public bool TryGetParameter(string Name, out Parameter parameter) => _HashByName.TryGetValue(Name, out parameter);

    /// <summary>
    /// After HandleHashTables, the language tables compare case-sensitively. A lookup must then
    /// match the stored key's case: names as written for loaded parameters, lower case for those
    /// added by AddParameter.
    /// </summary>
    public bool TryGetParameterRus(string Name, out Parameter parameter) => _HashByNameRus.TryGetValue(Name, out parameter);

    public bool TryGetParameterEng(string Name, out Parameter parameter) => _HashByNameEng.TryGetValue(Name, out parameter);

    /// <summary>
    /// Has no range check: an ID outside 0 to 9999 throws. ID 0 is normally -1 and gives false.
    /// </summary>
    public bool Contains(int ParameterId) => _IDtoIndexArray[ParameterId] != -1;

    #region Кэширование ссылок на параметры по имени и идентификатору

    private Dictionary<string, Parameter> _HashByName = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, Parameter> _HashByNameRus = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, Parameter> _HashByNameEng = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);


    /// <summary>
    /// Rebuilds all three name tables and writes the ID table from the current list. For each name,
    /// the first parameter carrying it keeps the entry. The ID table is written over, not cleared;
    /// after deserialization it starts all -1. Null names throw ArgumentNullException.
    /// </summary>
    private void HandleHashTables()
    {
      _HashByName = new Dictionary<string, Parameter>(2 * Parameters.Count + 20, StringComparer.OrdinalIgnoreCase);
      _HashByNameRus = new Dictionary<string, Parameter>(Parameters.Count + 20);
      _HashByNameEng = new Dictionary<string, Parameter>(Parameters.Count + 20);

      foreach (var p in Parameters)
      {
        var Name = p.NameRus;
        // The combined table gets both the Russian and English names of every parameter, which is
        // what the name indexer and GetParameter search.
        if (!_HashByName.ContainsKey(Name))
          _HashByName.Add(Name, p);
        Name = p.NameEng;
        if (!_HashByName.ContainsKey(Name))
          _HashByName.Add(Name, p);

        Name = p.NameRus;
        if (!_HashByNameRus.ContainsKey(Name))
          _HashByNameRus.Add(Name, p);
        Name = p.NameEng;
        if (!_HashByNameEng.ContainsKey(Name))
          _HashByNameEng.Add(Name, p);


        // IndexOf scans the list for each parameter and returns the first occurrence.
        _IDtoIndexArray[p.ID] = Parameters.IndexOf(p);

        if (p is DerivedParameter DP) DP.SetDPC(this);
      }
    }

    /// <summary>
    /// A parameter with the same ID is accepted only if one of its names matches exactly, case
    /// included. Otherwise the English name is looked up, then the Russian name, both ignoring
    /// case. A null name in the argument throws from GetParameter.
    /// </summary>
    [CanBeNull]
    public Parameter GetSimilar([NotNull] Parameter Parameter)
    {
      if (Parameter is null) throw new ArgumentNullException(nameof(Parameter));

      var parameter = this[Parameter.ID];
      return parameter != EmptyParameter && (parameter.NameEng == Parameter.NameEng || parameter.NameRus == Parameter.NameRus)
          ? parameter
          : GetParameter(Parameter.NameEng) ?? GetParameter(Parameter.NameRus);
    }

    #endregion
    #endregion

    #region Дополнительные методы

    /// <summary>
    /// Appends the parameter when both names and the ID are free. On a clash, the same object gets
    /// a new ID from GetFreeID and, if a name clashed, new names from GetFreeName, and then goes
    /// through this method again; the recursion ends once everything is free. For example, adding
    /// ("Speed", "Spd", ID 10) to a container already holding "Speed" with ID 10 gives ID 1001 (if
    /// free) and the names "Speed__1" and "Spd".
    /// </summary>
    public Parameter AddParameter(Parameter p)
    {
      if (p is null) throw new ArgumentNullException(nameof(p));

      // Names are stored in lower case here, while HandleHashTables stores them as they are;
      // the tables made with the container ignore case, so names are found with their capitals.
      var lowRusName = p.NameRus.ToLower();
      var lowEngName = p.NameEng.ToLower();
      if (!_HashByName.ContainsKey(lowRusName) && !_HashByName.ContainsKey(lowEngName) && _IDtoIndexArray[p.ID] == -1)
        Parameters.Add(p);
      else
      {
        if (_IDtoIndexArray[p.ID] != -1)
          p.ID = GetFreeID();
        if (_HashByName.ContainsKey(lowRusName) || _HashByName.ContainsKey(lowEngName))
        {
          p.NameRus = GetFreeName(p.NameRus);
          p.NameEng = GetFreeName(p.NameEng);
          lowRusName = p.NameRus.ToLower();
          lowEngName = p.NameEng.ToLower();
        }
        // The recursive call appends and registers the parameter. The registrations below then
        // find the keys and the ID already present and change nothing.
        AddParameter(p);
      }
      if (!_HashByName.ContainsKey(lowRusName))
        _HashByName.Add(lowRusName, p);
      if (!_HashByName.ContainsKey(lowEngName))
        _HashByName.Add(lowEngName, p);
      if (!_HashByNameRus.ContainsKey(lowRusName))
        _HashByNameRus.Add(lowRusName, p);
      if (!_HashByNameEng.ContainsKey(lowEngName))
        _HashByNameEng.Add(lowEngName, p);
      if (_IDtoIndexArray[p.ID] == -1)
        _IDtoIndexArray[p.ID] = Parameters.IndexOf(p);

      // Refreshes the parameter's group. A GroupID outside the group list is ignored.
      var gID = p.GroupID;
      if (gID >= 0 && gID < Groups.Count)
        Groups[gID].UpdateParameters();
      if (p is DerivedParameter dp)
        dp.SetDPC(this);
      return p;
    }

    /// <summary>
    /// Returns the new group's position in Groups, which is the value parameters store as GroupID.
    /// Adding it through the collection also attaches the container.
    /// </summary>
    public int AddNewGroup(string NameRus, string NameEng)
    {
      if (Groups is null) Groups = new ObservableCollection<ParameterGroup>();

      var gr = new ParameterGroup()
      {
          NameEng = NameEng,
          NameRus = NameRus
      };

      Groups.Add(gr);
      return Groups.IndexOf(gr);
    }

    /// <summary>
    /// Returns false for null or a parameter not in the list. The name keys are removed under the
    /// parameter's current names, as written.
    /// </summary>
    public bool RemoveParameter(Parameter p)
    {
      if (p is null || !Parameters.Contains(p)) return false;
      var index = Parameters.IndexOf(p);
      Parameters.RemoveAt(index);
      _HashByName.Remove(p.NameRus);
      _HashByName.Remove(p.NameEng);
      _HashByNameRus.Remove(p.NameRus);
      _HashByNameEng.Remove(p.NameEng);
      // Later parameters move up one list position, and the ID table follows them.
      _IDtoIndexArray[p.ID] = -1;
      // For example, removing the item at position 3 turns stored positions 4 and 5 into 3 and 4.
      // The removed ID was already set to -1, so it is not shifted.
      for (var i = 0; i < __IDtoIndexArrayMaxSize; i++)
        if (_IDtoIndexArray[i] > index) _IDtoIndexArray[i]--;
      // When Groups is null the method returns here, so neither the group refresh nor ResetDPC
      // runs.
      var groups = Groups;
      if (groups is null)
        return true;
      var gID = p.GroupID;
      if (gID >= 0 && gID < groups.Count)
        groups[gID].UpdateParameters();
      (p as DerivedParameter)?.ResetDPC();
      return true;
    }

    /// <summary>
    /// Returns false when there is no group list or the group is not in it.
    /// </summary>
    public bool RemoveGroup(ParameterGroup GroupToRemove)
    {
      var groups = Groups;
      if (groups is null) return false;

      var GID = groups.IndexOf(GroupToRemove);
      if (GID < 0) return false;

      var parameters_to_remove = new List<Parameter>();
      foreach (var parameter in Parameters)
      {
        // Removing a group deletes its parameters and shifts the group index of every later
        // parameter down by one, so that GroupID stays aligned with the Groups list. A group that
        // is not in the list changes nothing.
        if (parameter.GroupID == GID)
          parameters_to_remove.Add(parameter);
        if (parameter.GroupID > GID)
          parameter.GroupID--;
      }
      // Parameters are removed after the loop, because removing from the list while iterating over
      // it would throw. At this point each one still carries the removed group's index, and that
      // group is still in the list, so RemoveParameter refreshes it.
      foreach (var parameter in parameters_to_remove)
        RemoveParameter(parameter);

      // The group leaves the list last. The collection's Remove event detaches it from this
      // container. For example, removing B from [A, B, C] deletes B's parameters and moves C's
      // parameters from index 2 to 1.
      return groups.Remove(GroupToRemove);
    }


    /// <summary>Получить параметр по его обозначению из бортового интерпретатора или идентификатору</summary>
    /// <param name="Mark">Обозначение параметра</param>
    /// <param name="ID">Идентификатор параметра</param>
    /// <returns>Параметр с указанным обозначением или параметр по умолчанию</returns>
    public Parameter GetParameterByMark(string Mark, int ID = 0)
        => Parameters.FirstOrDefault(p => p.Mark == Mark) ?? this[ID];


    /// <summary>
    /// Reads the parameter only if it has not been read yet. The sentinel and parameters not in
    /// this container are filtered out by ReadParams.
    /// </summary>
    private Parameter CheckParameterData(Parameter p)
    {
      if (!p.WasAlreadyRead)
        ReadParams(p);
      return p;
    }


    /// <summary>
    /// Yields one point per latitude registration, with longitude taken at the same position.
    /// Heights and course are taken at that registration's time. Each lookup by mark falls back to
    /// the given ID when the mark is not found, and course is found by name. Nothing is read until
    /// enumeration starts, and nothing is yielded without an existing data file.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<TraectoryValue> Traectory
    {
      get
      {
        if (!Initialized) yield break;

        var lat_param = CheckParameterData(GetParameterByMark("LatitudeFiltred", 399));
        var lon_param = CheckParameterData(GetParameterByMark("LongitudeFiltred", 400));
        var h_bar_param = CheckParameterData(GetParameterByMark("Hbaro1", 257));
        var h_radio_param = CheckParameterData(GetParameterByMark("Hr1", 359));
        var cource_param = CheckParameterData(this["ψ"]);

        var lat_data = lat_param.Values.AllValues.ToArray();
        var lon_data = lon_param.Values.AllValues.ToArray();

        for (var i = 0; i < lat_data.Length; i++)
        {
          var time = lat_data[i].Time;
          var lat = lat_data[i].Value;
          var lon = lon_data[i].Value;
          var h_bar = (float)h_bar_param[time];
          // Barometric height above 500 is used as is; otherwise the radio height is used. For
          // example, 1200 takes the barometric value and 320 takes the radio value.
          var h = h_bar > 500 ? h_bar : (float)h_radio_param[time];
          var cource = (float)cource_param[time];

          yield return new TraectoryValue { Latitude = lat, Longitude = lon, Height = h, Course = cource };
        }
      }
    }

    /// <summary>
    /// Yields every parameter where the text appears in a name, the mark or a comment, ignoring
    /// case by default. Null fields are skipped, because a null result never compares as at least
    /// 0. The search runs lazily, one parameter at a time.
    /// </summary>
    public IEnumerable<Parameter> FindParameters(string Text, StringComparison Comparison = StringComparison.OrdinalIgnoreCase)
    {
      foreach (var parameter in Parameters)
        if (parameter.NameRus?.IndexOf(Text, Comparison) >= 0
            || parameter.NameEng?.IndexOf(Text, Comparison) >= 0
            || parameter.Mark?.IndexOf(Text, Comparison) >= 0
            || parameter.CommentEng?.IndexOf(Text, Comparison) >= 0
            || parameter.CommentRus?.IndexOf(Text, Comparison) >= 0)
          yield return parameter;
    }

    #endregion

    #region IDisposable Support

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Clears the data of every parameter, disposes the derived ones, drops the name tables and
    /// empties the groups. After this, name lookups throw NullReferenceException.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposing) return;

      foreach (var parameter in Parameters)
        parameter.Clear();
      foreach (var dparameter in Parameters.OfType<DerivedParameter>())
        dparameter.Dispose();

      _HashByName = null;
      _HashByNameEng = null;
      _HashByNameRus = null;

      Groups?.Clear();
    }
    #endregion
    #endregion

    #region [AR] LoadAttributes(String):Attributes

    public async ValueTask<FlightAttributes> LoadAttributesAsync(CancellationToken Cancel = default)
    {
      // Attributes already loaded for this data file are returned without reading the file again.
      if (DataFile is not { Exists: true }) return null;
      var attributes = Attributes;
      if (attributes?.BinFilePath == DataFile.FullName)
        return attributes;
      // The loaded attributes are stored, so the next call for the same data file returns them
      // without reading again.
      return Attributes = await FlightAttributes.LoadAttributesAsync(DataFile, Cancel).ConfigureAwait(false);
    }
    #endregion

    #region [MkExt] GetUTCTime(Int32):DateTime

    /// <summary>
    /// The time-of-day parameters are found by ID (280, 281 and 282 as hours, minutes and seconds)
    /// and read on the first call only. The cached fields are reused by every later call.
    /// </summary>
    public double GetUTCTime(double time)
    {
      if (_SecondsParameter == null)
      {
        var hp = this[280];
        var mp = this[281];
        var sp = this[282];

        if (!hp.WasAlreadyRead || !mp.WasAlreadyRead || !sp.WasAlreadyRead)
          ReadParams(hp, mp, sp);
        _HoursParameter = hp;
        _MinutesParameter = mp;
        _SecondsParameter = sp;
        _TimeSecondsDelta = sp.Values.StartTime;
      }
      return GetUTCTime(_HoursParameter, _MinutesParameter, _SecondsParameter, time);
    }

    /// <summary>
    /// A negative time counts as 0. From the end of the seconds registrations onward, the time is
    /// simply h*3600 + m*60 + s at that moment. Before that, seconds are taken between the
    /// registration at ValueIndexOf(time) and the next one, on the basis that the clock advances
    /// one second per second of file time.
    /// </summary>
    double GetUTCTime(Parameter Hour, Parameter Minute, Parameter Second, double time)
    {
      if (time < 0)
        time = 0;
      var Tsec = Second.Values;
      if (time >= Tsec.EndTime) return Hour[time] * 3600 + Minute[time] * 60 + Second[time];

      var values = Tsec.RegistredValues;
      var i = Second.Values.ValueIndexOf(time);
      var (T1, S1) = values[i];

      var T2 = values[i + 1].Time;
      var dT = T2 - T1;

      // For example, T1 = 100, S1 = 58 and T2 = 104 give S2 = 62. A time of 102 then interpolates
      // to 60 seconds, which triggers the carry below, and the modulo makes the seconds 0.
      var S2 = S1 + dT;

      var sec = MathCore.Interpolation.Linear.Interpolate(time, T1, S1, T2, S2);
      var min = Minute[time];
      var hour = Hour[time];

      // When the interpolated seconds reach 60, the minute is carried from its registered value. A
      // carry to minute 60 moves into the hour, and hour 24 wraps to 0.
      if (sec >= 60 && S2 > 60)
      {
        var mini = Minute.Values.ValueIndexOf(time);
        min = (int)Minute.Values.RegistredValues[mini].Value + 1;
        if (min >= 60)
        {
          var houri = Hour.Values.ValueIndexOf(time);
          hour = (int)Hour.Values.RegistredValues[houri].Value + 1;

          min %= 60;
          if (hour == 24)
            hour = 0;
        }
      }

      // Only the seconds are reduced here. The minutes are reduced only in the carry branch above.
      sec %= 60;
      return hour * 3600 + min * 60 + sec;
    }

    private double _TimeSecondsDelta;
    private Parameter _HoursParameter;
    private Parameter _MinutesParameter;
    private Parameter _SecondsParameter;

    /// <summary>
    /// Converts a clock time into seconds from the start of the file, rounded to 7 digits and
    /// clamped to between 0 and MaxSeconds. When the clock reads the same at seconds 0 and 1, the
    /// loop re-checks at y = 0, 1, 2 and so on until the reading changes, leaving y one past the
    /// second that ended the loop. That offset is added to the result. Without UTC, readings equal
    /// file seconds, so 00:01:30 gives 90.
    /// </summary>
    public double GetDoubleTime(in TimeSpan time, in bool utc = false)
    {
      var startTime = this.GetTimeSpan(0, utc);
      var y = 0;
      var tstime = this.GetTimeSpan(1, utc);
      while (tstime == startTime)
        tstime = this.GetTimeSpan(y++, utc);
      // When the first differing reading is not exactly one second after the start, it becomes the
      // reference instead.
      if (tstime - TimeSpan.FromSeconds(1) != startTime)
        startTime = tstime;
      var actual_time = time;
      // MaxSeconds is NaN without a reader. A comparison with NaN is false, so the result is then
      // clamped only at 0.
      var result = Round(actual_time.TotalSeconds - startTime.TotalSeconds + y, 7);
      var max = MaxSeconds;
      if (result > max) result = max;
      return result < 0 ? 0 : result;
    }

    public static TimeSpan GetTimeSpan(in double time) => TimeSpan.FromSeconds(time);

    public TimeSpan GetTimeSpan(in double time, in bool UTC)
    => GetTimeSpan(UTC ? GetUTCTime(time) : time);

    public string GetUTCTimeStr(in double time, int? MilisecondsMaxDigitsCount = 4)
    => GetTimeStr(GetUTCTime(time), MilisecondsMaxDigitsCount);

    /// <summary>
    /// Whole seconds, or a digit count of 0 or less, give "hh:mm:ss" without a sign and with
    /// unwrapped hours, so -3725 prints "01:02:05". Otherwise TimeSpan's default text is used. For
    /// example, 3725.25 gives "01:02:05.2500000", trimmed to "01:02:05.25", and -3725.25 gives
    /// "-01:02:05.25". A null digit count skips the rounding.
    /// </summary>
    public static string GetTimeStr(double time, int? MilisecondsMaxDigitsCount = 4)
    {
      var sign = Sign(time);
      time = Abs(time);
      var seconds = (int)time;
      var mls = time - seconds;
      // Comparing a null count with 0 is false, so null never takes this short path.
      if (mls == 0 || MilisecondsMaxDigitsCount <= 0) return $"{(seconds / 3600):00}:{((seconds / 60) % 60):00}:{(seconds % 60):00}";

      // On this path a time of a day or more shows a days part, for example "1.01:00:00.5", unlike
      // the whole-seconds text.
      var bs = TimeSpan.FromSeconds(seconds * sign);
      mls = MilisecondsMaxDigitsCount is { } digits ? DoubleExtensions.Round(mls, digits) : mls;
      var ms = TimeSpan.FromTicks((long)((mls % 1) * 1e+7) * sign);
      var ts = bs + ms;
      var res = ts.ToString();
      // Trailing zeros of the fraction digits are trimmed from TimeSpan's default text; a fraction
      // rounded away leaves no fraction digits to trim.
      return ms == TimeSpan.Zero ? res : res.TrimEnd('0');
    }
    public static string GetTimeStr(TimeSpan time, int? MilisecondsMaxDigitsCount = 4)
    => GetTimeStr(time.TotalSeconds, MilisecondsMaxDigitsCount);

    public string GetTimeStr(in double time, in bool UTC, int? MilisecondsMaxDigitsCount = 4)
      => GetTimeStr(UTC ? GetUTCTime(time) : time, MilisecondsMaxDigitsCount);
    #endregion

    #region Загрузка файла данных

    /// <summary>
    /// Throws when the file is missing, whereas the string overload returns false.
    /// </summary>
    public bool LoadDataFile(FileInfo File) => LoadDataFile(File.ThrowIfNotFound("Файл данных контейнера не найден").FullName);

    /// <summary>
    /// Clears the loaded values of every parameter before anything else, even when the file then
    /// turns out to be missing. Only .dat and .bin files are accepted, in any letter case; any
    /// other extension throws NotSupportedException. Errors other than cancellation are logged and
    /// give false.
    /// </summary>
    public bool LoadDataFile(string FilePath)
    {
      Parameters.ForEach(p => p.Clear());
      if (!File.Exists(FilePath)) return false;

      var file_path = FilePath.ParamNotNull(nameof(FilePath));
      var file = new FileInfo(file_path);
      if (!file.Exists) throw new FileNotFoundException("Файл данных контейнера не найден", file_path);

      var extension = file.Extension.ToLower();
      if (extension != ".dat" && extension != ".bin")
        throw new NotSupportedException($"Файл {file_path} с расширением {file.Extension} не поддерживается");

      try
      {
        CurrentFileName = file_path;
        // The superframe counter is resolved through the ID indexer, so an unknown SuperframeID
        // passes EmptyParameter.
        var reader = new Arinc717Reader(file_path, WordsInSubframe, this[SuperframeID]);
        reader.Open();
        _Arinc717Reader = reader;
        var attributes_file_name = Path.ChangeExtension(file_path, "xml");
        // The side file has the same path with an .xml extension. In this overload it is read only
        // while the current attributes have no BinFilePath.
        if (File.Exists(attributes_file_name) && !Attributes.BinFilePath.IsNotNullOrEmpty())
        {
          using var attributes_reader = File.OpenText(attributes_file_name);
          Attributes = typeof(FlightAttributes).GetXmlSerializer().Deserialize<FlightAttributes>(attributes_reader);
        }
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception e)
      {
        Trace.TraceError(e.Message);
        return false;
      }
      return true;
    }

    public Task<bool> LoadDataFileAsync(FileInfo File, CancellationToken Cancel = default) => LoadDataFileAsync(File.FullName, Cancel);

    /// <summary>
    /// Works like LoadDataFile, except that the side file is read whenever it exists, and the load
    /// time is logged only on success.
    /// </summary>
    public async Task<bool> LoadDataFileAsync(string FilePath, CancellationToken Cancel = default)
    {
      Parameters.ForEach(p => p.Clear());
      if (!File.Exists(FilePath)) return false;

      var file = new FileInfo(FilePath);
      if (!file.Exists) throw new FileNotFoundException("Файл данных контейнера не найден", FilePath);

      var timer = Stopwatch.StartNew();
      var extension = file.Extension.ToLower();
      if (extension != ".dat" && extension != ".bin")
      {
        timer.Stop();
        throw new NotSupportedException($"Файл {FilePath} с расширением {file.Extension} не поддерживается");
      }

      try
      {
        CurrentFileName = FilePath;
        var reader = new Arinc717Reader(FilePath, WordsInSubframe, this[SuperframeID]);
        await reader.OpenAsync(Cancel).ConfigureAwait(false);
        _Arinc717Reader = reader;
        var attributes_file_name = Path.ChangeExtension(FilePath, "xml");
        if (File.Exists(attributes_file_name))
        {
          await Task.Yield().ConfigureAwait(false);
          using var attributes_reader = File.OpenText(attributes_file_name);
          Attributes = typeof(FlightAttributes).GetXmlSerializer().Deserialize<FlightAttributes>(attributes_reader);
        }
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception e)
      {
        Trace.TraceError(e.Message);
        timer.Stop();
        return false;
      }
      Trace.TraceInformation("Первичная загрузка файла данных {0} заняла {1:0.##}", Path.GetFileName(FilePath), timer.Elapsed.TotalSeconds);
      return true;
    }

    /// <summary>
    /// Needs a data file opened successfully by LoadDataFile first.
    /// </summary>
    public bool CheckFileValidity(int Treshold = 100) => _Arinc717Reader.CheckFileValidity(Treshold);

    public async Task<bool> CheckFileValidityAsync(int Treshold = 100, IProgress<double> Progress = null, CancellationToken Cancel = default) =>
        await _Arinc717Reader.CheckFileValidityAsync(Treshold, Progress, Cancel).ConfigureAwait(false);

    #endregion

    #region Архив данных полёта

    /// <summary>
    /// Replaces every character that is invalid in a file name with '_'. For example,
    /// "Скорость/путь" becomes "Скорость_путь".
    /// </summary>
    private static string ClearFileName(string Name) => __InvalidFileNameChars.Aggregate(Name, (current, c) => current.Replace(c, '_'));

    public async Task<FileInfo> SaveDataZipFileAsync(IProgress<(double, string)> Progress = null, CancellationToken Cancel = default)
    {
      var file = new FileInfo(DataFile.FullName + ".zip");
      await SaveDataZipFileAsync(file, Progress, Cancel).ConfigureAwait(false);
      return file;
    }

    /// <summary>
    /// The archive holds the data file, its .xml side file and the configuration file, followed by
    /// three entries (.data, .index and .info) for each parameter already read. A missing side file
    /// or configuration file makes the archive fail. Any error or cancellation deletes the partial
    /// archive and rethrows.
    /// </summary>
    public async Task SaveDataZipFileAsync(FileInfo ZipFile, IProgress<(double, string)> Progress = null, CancellationToken Cancel = default)
    {
      // An archive path equal to the data file's path returns without writing, and the existing
      // zip is deleted first.
      if (ZipFile.FullName == DataFile.FullName) return;
      if (ZipFile.Exists)
      {
        ZipFile.Delete();
        ZipFile.Refresh();
      }

      try
      {
        Cancel.ThrowIfCancellationRequested();

        using var file_stream = ZipFile.Create();
        using var zip = new ZipArchive(file_stream, ZipArchiveMode.Create);
        Progress?.Report((0d, "Создан файл архива"));
        Cancel.ThrowIfCancellationRequested();

        using (var data_file_entry_stream = zip.CreateEntry(DataFile.Name, CompressionLevel.Optimal).Open())
        using (var data_file_stream = DataFile.OpenRead())
          await data_file_stream.CopyToAsync(data_file_entry_stream).ConfigureAwait(false);
        Progress?.Report((0d, "Файл данных полёта"));
        Cancel.ThrowIfCancellationRequested();

        using (var data_file_entry_stream = zip.CreateEntry(DataFile.ChangeExtension(".xml").Name, CompressionLevel.Optimal).Open())
        using (var data_file_stream = DataFile.ChangeExtension(".xml").OpenRead())
          await data_file_stream.CopyToAsync(data_file_entry_stream).ConfigureAwait(false);
        Progress?.Report((0d, "Файл метаданных"));
        Cancel.ThrowIfCancellationRequested();

        using (var data_file_entry_stream = zip.CreateEntry(DatabaseFile.Name, CompressionLevel.Optimal).Open())
        using (var data_file_stream = DatabaseFile.OpenRead())
          await data_file_stream.CopyToAsync(data_file_entry_stream).ConfigureAwait(false);
        Progress?.Report((0d, "Файл конфигурации контейнера"));

        // Only parameters already read are written, those with the most registrations first.
        var parameters_to_write = Parameters
           .Where(p => p.WasAlreadyRead)
           .OrderByDescending(p => p.Values.RegistredValues.Count)
           .ToArray();

        var buffer = new byte[1024 * 1024];
        for (int i = 0, count = parameters_to_write.Length; i < count; i++)
        {
          Cancel.ThrowIfCancellationRequested();
          var parameter = parameters_to_write[i];
          // For example, ID 42 named "Скорость" gives "parameters/Parameter[id=0042](Скорость)".
          // LoadZipFileDataAsync parses the ID and name back from this pattern.
          var parameter_file = $"parameters/Parameter[id={parameter.ID:0000}]({ClearFileName(parameter.NameRus)})";

          var data_entry = zip.CreateEntry(parameter_file + ".data", CompressionLevel.Optimal);
          var values = parameter.Values;
          using (var entry_stream = data_entry.Open())
          using (var values_data_stream = new MemoryStream(ObjectExtensions.ListToByteArray(values.RegistredValues)))
            await values_data_stream.CopyToAsync(entry_stream, buffer, Cancel).ConfigureAwait(false);

          using (var entry_stream = zip.CreateEntry(parameter_file + ".index", CompressionLevel.Optimal).Open())
          using (var values_data_stream = new MemoryStream(ObjectExtensions.ListToByteArray(values.Indexes)))
            await values_data_stream.CopyToAsync(entry_stream, buffer, Cancel).ConfigureAwait(false);

          using (var entry_stream = zip.CreateEntry(parameter_file + ".info", CompressionLevel.Optimal).Open())
          {
            // The GroupID must index Groups. Otherwise the indexer throws, and the archive is
            // deleted by the handler below.
            var info = new Containers.ParameterInfo(parameter, Groups[parameter.GroupID]);
            using var writer = new StreamWriter(entry_stream);
            await writer.WriteAsync(JsonConvert.SerializeObject(info, Newtonsoft.Json.Formatting.Indented));
          }

          Progress?.Report(((i + 1d) / count, $"[id:{parameter.ID,4}] {parameter.NameRus}"));
          ZipFile.Refresh();
        }
      }
      catch (OperationCanceledException)
      {
        // The using declarations in the try block have already disposed the archive and the file
        // stream when this handler runs. Refresh updates the cached Exists before deleting.
        ZipFile.Refresh();
        if (ZipFile.Exists)
          ZipFile.Delete();
        throw;
      }
      catch (Exception e)
      {
        Trace.TraceError("ошибка при формировании архива с данными полёта: {0}", e);
        ZipFile.Refresh();
        if (ZipFile.Exists)
          ZipFile.Delete();
        throw;
      }
    }

    public Task LoadZipFileDataAsync(string FilePath, IProgress<(double, string)> Progress = null, CancellationToken Cancel = default) =>
        LoadZipFileDataAsync(new FileInfo(FilePath), Progress, Cancel);

    /// <summary>
    /// Restores parameter values saved by SaveDataZipFileAsync. Each parameter is matched to a
    /// .data entry, first by ID and then by its cleaned Russian name. The sibling .index and .info
    /// entries with the same name are then loaded into it. Parameters with no entry are left
    /// untouched.
    /// </summary>
    public async Task LoadZipFileDataAsync(FileInfo ZipFile, IProgress<(double, string)> Progress = null, CancellationToken Cancel = default)
    {
      Cancel.ThrowIfCancellationRequested();
      ZipFile.ThrowIfNotFound();
      await Task.Yield().ConfigureAwait(false);
      Cancel.ThrowIfCancellationRequested();

      using var zip = new ZipArchive(ZipFile.OpenRead(), ZipArchiveMode.Read);
      Cancel.ThrowIfCancellationRequested();
      Progress?.Report((0d, "Attributes"));

      // The name part is the cleaned Russian name as written by SaveDataZipFileAsync, spaces included.
      var entry_id_expression = new Regex(@"(?<=Parameter\[id=)\d+(?=\]\(.+\)\.data)");
      var entry_name_expression = new Regex(@"(?<=Parameter\[id=\d+]\().+(?=\)\.data)");

      // Only entry names ending in ".data" match. For example, "Parameter[id=0042](Скорость).data"
      // gives ID 42 and name "Скорость". When two entries share an ID or a name, the first one is
      // kept.
      var parameter_id_entries = zip.Entries
         .Select(e => (Match: entry_id_expression.Match(e.Name), Entry: e))
         .Where(e => e.Match.Success)
         .Select(e => (ID: int.Parse(e.Match.Value), e.Entry))
         .Distinct(e => e.ID)
         .ToDictionary(e => e.ID, e => e.Entry);

      var parameter_name_entries = zip.Entries
         .Select(e => (Match: entry_name_expression.Match(e.Name), Entry: e))
         .Where(e => e.Match.Success)
         .Select(e => (Name: e.Match.Value, e.Entry))
         .Distinct(e => e.Name)
         .ToDictionary(e => e.Name, e => e.Entry);

      var buffer = new byte[1024 * 1024];
      var parameters_to_read = Parameters.OrderByDescending(p => p.ID).ToArray();

      for (int i = 0, parameters_count = parameters_to_read.Length; i < parameters_count; i++)
      {
        Cancel.ThrowIfCancellationRequested();
        var parameter = parameters_to_read[i];
        // An ID match wins, so a parameter receives an entry with its ID even if the stored name
        // differs.
        if (parameter_id_entries.TryGetValue(parameter.ID, out var data_entry) || parameter_name_entries.TryGetValue(ClearFileName(parameter.NameRus), out data_entry))
        {
          var entry_name = data_entry.Name;
          // The entry name has no folder part, so "parameters/" is added back to reach the sibling
          // entries.
          var index_entry = zip.GetEntry("parameters/" + Path.ChangeExtension(entry_name, ".index"));
          var info_entry = zip.GetEntry("parameters/" + Path.ChangeExtension(entry_name, ".info"));

          var values = await data_entry.Open().DisposeAfterAsync(data_entry, buffer, Cancel, async (data, entry, entry_buffer, cancel) =>
          {
            // The memory stream is sized to the entry's uncompressed length before copying.
            using var memory = new MemoryStream((int)entry.Length);
            await data.CopyToAsync(memory, entry_buffer, cancel).ConfigureAwait(false);
            return ObjectExtensions.ToStructArray<Registration>(memory.ToArray());
          }).ConfigureAwait(false);

          var indexes = await index_entry.Open().DisposeAfterAsync(index_entry, buffer, Cancel, async (data, entry, entry_buffer, cancel) =>
          {
            using var memory = new MemoryStream((int)entry.Length);
            await data.CopyToAsync(memory, entry_buffer, cancel).ConfigureAwait(false);
            return ObjectExtensions.ToStructArray<int>(memory.ToArray());
          }).ConfigureAwait(false);

          var info = await info_entry.Open().DisposeAfterAsync(async data =>
              JsonConvert.DeserializeObject<Containers.ParameterInfo>(await data.ReadToEndAsStringAsync(Cancel).ConfigureAwait(false)))
             .ConfigureAwait(false);

          // The data, index and info entries are handed over together. Progress reports the share
          // of parameters processed so far.
          parameter.LoadData(indexes, values, info);
          Progress?.Report(((double)i / parameters_count, parameter.NameRus));
        }
      }

      Progress?.Report((1d, "Complete"));
    }

    #endregion

    #region Чтение параметров

    /// <summary>
    /// Keeps parameters of type T that are not yet read, are not the sentinel and belong to this
    /// container, each once. It is evaluated lazily, so the read state is checked when the sequence
    /// is enumerated.
    /// </summary>
    private IEnumerable<Parameter> FilterParameters<T>(IEnumerable<Parameter> parameters) where T : Parameter =>
        parameters.OfType<T>()
           .Where(p => !p.WasAlreadyRead && p != EmptyParameter)
           .Distinct()
           .Cast<Parameter>()
           .Where(p => Parameters.Contains(p));

    /// <summary>
    /// Unknown IDs map to EmptyParameter, which ReadParams drops.
    /// </summary>
    public void EnsureLoadedParams(params int[] Ids) => ReadParams(Ids.Select(id => this[id]).Where(p => !p.WasAlreadyRead), null);

    /// <summary>
    /// Unknown names map to EmptyParameter and are dropped, while a null name throws.
    /// </summary>
    public bool ReadParams(params string[] ParamNamesToRead) => ReadParams(ParamNamesToRead.Select(name => this[name]), null);

    public bool ReadParams(params Parameter[] ParamsToRead) => ReadParams(ParamsToRead, null);

    public bool ReadParams(Action<int, string> Progress = null) => ReadParams(Parameters, Progress);

    /// <summary>
    /// Reads the listed parameters together with every unread dependency of the derived ones. Raw
    /// parameters are read from the file first, then derived parameters are calculated in to_read
    /// order, then DLL-based ones. The lock set is released in finally even when a step throws. An
    /// empty selection returns true at once.
    /// </summary>
    public bool ReadParams(IEnumerable<Parameter> ParamList, Action<int, string> Progress = null)
    {
      var queue = new Queue<Parameter>(FilterParameters<Parameter>(ParamList));
      if (queue.Count == 0) return true;

      var timer = Stopwatch.StartNew();
      // Dependencies are added to this collection after the parameters that need them, and the
      // collection comes back reversed.
      var to_read = GetParametersToRead(queue);
      try
      {
        // Lock may remove parameters that another call finished reading in the meantime.
        Lock(to_read);
        var params_to_read = FilterParameters<Arinc717Parameter>(to_read);
        var params_to_derive = FilterParameters<DerivedParameter>(to_read);
        var dll_params_to_calculate = FilterParameters<DllBasedParameter>(to_read);

        var read_result = _Arinc717Reader.ReadParameters(
            params_to_read.Where(p => !p.WasAlreadyRead),
            Progress is null ? null : new Action<double>(p => Progress((int)(p * 100), $"Чтение файла данных {p:p1}")));
        var derive_result = CalculateDerivedParameters(params_to_derive.Where(p => !p.WasAlreadyRead));
        var dll_result = CalculateDllBasedParameters(dll_params_to_calculate.Where(p => !p.WasAlreadyRead));
        // The non-short-circuit & has no effect on which steps run, since all three have already
        // finished. The result is true only when all three succeeded.
        return read_result & derive_result & dll_result;
      }
      finally
      {
        Unlock(to_read);
        timer.Stop();
        Trace.TraceInformation("Чтение параметров ({1}) завершено за {0:0.##}", timer.Elapsed.TotalSeconds, to_read.Count);
      }
    }

    /// <summary>
    /// Every parameter taken from the queue enters the set once, which also stops dependency
    /// cycles. Unread dependencies of each newly added derived parameter are put back on the queue.
    /// A set of fewer than two is returned as it is; otherwise the set's order is reversed into a
    /// list.
    /// </summary>
    private static ICollection<Parameter> GetParametersToRead(Queue<Parameter> ParametersQueue)
    {
      var parameters = new HashSet<Parameter>();
      foreach (var dependency in QueueEx.DequeueEnum(ParametersQueue)
                  .Where(parameters.Add)
                  .OfType<DerivedParameter>()
                  .SelectMany(p => p.GetDependencies())
                  .Where(d => !d.WasAlreadyRead))
        ParametersQueue.Enqueue(dependency);

      if (parameters.Count < 2) return parameters;

      var result = parameters.ToArray();
      Array.Reverse(result);
      return result.ToList();
    }

    public Task<bool> ReadParamsAsync(IProgress<(int, string)> Progress = null, CancellationToken Cancel = default) =>
        ReadParamsAsync(Parameters, Progress, Cancel);

    public Task<bool> ReadParamsAsync(params Parameter[] ParamsToRead) =>
        ReadParamsAsync(ParamsToRead, null, default);

    public Task<bool> ReadParamsAsync(IProgress<(int, string)> Progress, CancellationToken Cancel, params Parameter[] ParamsToRead) =>
        ReadParamsAsync(ParamsToRead, Progress, Cancel);

    public Task<bool> ReadParamsAsync(CancellationToken Cancel, params Parameter[] ParamsToRead) =>
        ReadParamsAsync(ParamsToRead, null, Cancel);

    /// <summary>
    /// Unlike the synchronous version, this throws InvalidOperationException when no data file is
    /// open. Reading progress and calculation progress are both reported as percent with a text.
    /// Errors are logged and rethrown, and the lock set is released in finally.
    /// </summary>
    public async Task<bool> ReadParamsAsync(IEnumerable<Parameter> ParamList, IProgress<(int, string)> Progress = null, CancellationToken Cancel = default)
    {
      if (_Arinc717Reader is null) throw new InvalidOperationException("Не установлен файл данных");
      await Task.Yield().ConfigureAwait(false);
      Cancel.ThrowIfCancellationRequested();

      var timer = Stopwatch.StartNew();
      var queue = new Queue<Parameter>(FilterParameters<Parameter>(ParamList));
      if (queue.Count == 0) return true;

      var to_read = GetParametersToRead(queue);
      try
      {
        Lock(to_read);
        var params_to_read = FilterParameters<Arinc717Parameter>(to_read);
        var params_to_derive = FilterParameters<DerivedParameter>(to_read);
        var dll_params_to_calculate = FilterParameters<DllBasedParameter>(to_read);

        IProgress<double> read_progress = Progress is null
            ? null
            : new Progress<double>(p => Progress.Report(((int)(p * 100), "Чтение файла данных...")));
        var read_result = await _Arinc717Reader.ReadParametersAsync(params_to_read.Where(p => !p.WasAlreadyRead), read_progress, Cancel).ConfigureAwait(false);

        IProgress<(double, string)> derive_progress = Progress is null
            ? null
            : new Progress<(double, string)>(p => Progress.Report(((int)(p.Item1 * 100), "Расчёт " + p.Item2)));
        // Parameters already read are passed along and skipped inside the calculation, where they
        // still count toward progress.
        var derive_result = await CalculateDerivedParametersAsync(params_to_derive, derive_progress).ConfigureAwait(false);
        var dll_result = await CalculateDllBasedParametersAsync(dll_params_to_calculate).ConfigureAwait(false);

        Progress?.Report((100, "Загрузка параметров завершена."));
        return read_result & derive_result & dll_result;
      }
      catch (Exception e)
      {
        Trace.TraceError("Ошибка чтения параметров:{0}", e);
        throw;
      }
      finally
      {
        Unlock(to_read);
        timer.Stop();
        Trace.TraceInformation("Чтение параметров ({1}) завершено за {0:0.##}", timer.Elapsed.TotalSeconds, to_read.Count);
      }
    }

    /// <summary>
    /// Works through a copy of the list, so items can be removed from the original during the loop.
    /// A parameter this call newly adds to the set but finds already read is released and dropped
    /// from the work list. A parameter already in the set is left in the list.
    /// </summary>
    private void Lock(ICollection<Parameter> parameters)
    {
      lock (_ParameterReadingLockList)
        foreach (var parameter in QueueEx.DequeueEnum(new Queue<Parameter>(parameters)))
          if (_ParameterReadingLockList.Add(parameter) && parameter.WasAlreadyRead)
          {
            _ParameterReadingLockList.Remove(parameter);
            parameters.Remove(parameter);
          }
    }

    /// <summary>
    /// Removes every listed parameter from the lock set.
    /// </summary>
    private void Unlock(IEnumerable<Parameter> parameters)
    {
      lock (_ParameterReadingLockList)
        foreach (var parameter in parameters)
          _ParameterReadingLockList.Remove(parameter);
    }

    /// <summary>
    /// Calculates one parameter at a time, in the given order. Every parameter is still calculated
    /// after a failure, and the result is false if any calculation returned false.
    /// </summary>
    private static bool CalculateDerivedParameters([NotNull, ItemNotNull] IEnumerable<Parameter> Params)
    {
      var result = true;
      foreach (var parameter in Params.OfType<DerivedParameter>().Where(p => !p.WasAlreadyRead))
        result &= parameter.Calculate();
      return result;
    }

    /// <summary>
    /// Count enumerates the sequence once before the loop. Progress is the number of parameters
    /// seen, skipped ones included, divided by the total.
    /// </summary>
    private static async Task<bool> CalculateDerivedParametersAsync([NotNull] IEnumerable<Parameter> Params, IProgress<(double, string)> Progress)
    {
      var parameters = Params.OfType<DerivedParameter>();
      double count = parameters.Count();
      if (count == 0) return true;

      var i = 0;
      var result = true;
      foreach (var parameter in parameters)
      {
        i++;
        if (parameter.WasAlreadyRead) continue;
        result &= await parameter.CalculateAsync(null, default).ConfigureAwait(false);
        Progress?.Report((i / count, parameter.Name));
      }
      return result;
    }

    /// <summary>
    /// Runs with up to twice the processor count in parallel. A parameter whose Initialize returns
    /// false is not calculated. The predicate always returns true, so every parameter is processed
    /// and the result is always true. Exceptions surface as an AggregateException from PLINQ.
    /// </summary>
    private bool CalculateDllBasedParameters([NotNull, ItemNotNull] IEnumerable<Parameter> ParamsToCalculate) =>
        ParamsToCalculate.OfType<DllBasedParameter>()
           .AsParallel()
           .WithDegreeOfParallelism(Environment.ProcessorCount * 2)
           .All(p =>
           {
             if (p.Initialize(this))
               p.Calculate();
             return true;
           });

    /// <summary>
    /// Starts every parameter at once and waits for all of them; the result is always true.
    /// </summary>
    private async Task<bool> CalculateDllBasedParametersAsync([NotNull, ItemNotNull] IEnumerable<Parameter> ParamsToCalculate)
    {
      await TaskEx.WhenAll(ParamsToCalculate.OfType<DllBasedParameter>().Select(async p =>
      {
        if (await p.InitializeAsync(this).ConfigureAwait(false))
          await p.CalculateAsync().ConfigureAwait(false);
      })).ConfigureAwait(false);
      return true;
    }

    #endregion

    #region Загрузка и сохранение конфигурации

    [CanBeNull]
    public static ParametersContainer LoadContainer([CanBeNull] string ConfigurationFilePath) =>
        string.IsNullOrWhiteSpace(ConfigurationFilePath) ? null : LoadContainer(new FileInfo(ConfigurationFilePath));

    /// <summary>
    /// A .cfg file goes to the .cfg loader. An .xml file is deserialized and records its own path
    /// as DatabaseFilePath. Any other extension, a missing file or a failed deserialization gives
    /// null. The per-configuration interpreter folder is created when missing.
    /// </summary>
    [CanBeNull]
    public static ParametersContainer LoadContainer([CanBeNull] FileInfo ConfigurationFile)
    {
      if (ConfigurationFile is not { Exists: true }) return null;

      ParametersContainer container;
      switch (ConfigurationFile.Extension.ToLower())
      {
        case ".cfg":
          container = Arinc717LoaderCfg.LoadFromCfg(ConfigurationFile);
          break;
        case ".xml":
          container = Deserialize(ConfigurationFile);
          if (container is null) return null;
          container.DatabaseFilePath = ConfigurationFile.FullName;
          break;
        default:
          return null;
      }

      container.InterpterFolderPath = Path.Combine(InterpterRootFolderPath, container.DatabaseFileName);
      if (!Directory.Exists(container.InterpterFolderPath))
        Directory.CreateDirectory(container.InterpterFolderPath);
      return container;
    }

    public static Task<ParametersContainer> FindConfigurationAsync(string DataFilePath, params string[] ConfigurationPath) =>
        FindConfigurationAsync(DataFilePath, default, ConfigurationPath);

    /// <summary>
    /// Tries the configurations in the given order and returns the first that loads, opens the data
    /// file, and passes FramesSequenceExists with 20. Returns null if none does.
    /// </summary>
    public static async Task<ParametersContainer> FindConfigurationAsync(string DataFilePath, CancellationToken Cancel, params string[] ConfigurationPath)
    {
      foreach (var configuration_path in ConfigurationPath)
      {
        var dpc = await LoadContainerAsync(configuration_path, Cancel).ConfigureAwait(false);
        if (dpc is null) continue;
        if (await dpc.LoadDataFileAsync(DataFilePath, Cancel).ConfigureAwait(false) && Flights.FramesSequenceExists(dpc, 20))
          return dpc;
      }
      return null;
    }

    public static Task<ParametersContainer> LoadContainerAsync(string ConfigurationFilePath, CancellationToken Cancel = default) =>
        string.IsNullOrWhiteSpace(ConfigurationFilePath)
            ? Task.FromResult<ParametersContainer>(null)
            : LoadContainerAsync(new FileInfo(ConfigurationFilePath), Cancel);

    /// <summary>
    /// Returns null if either the configuration or the data file fails to load.
    /// </summary>
    public static async Task<ParametersContainer> LoadAsync(string ConfigurationFilePath, string DataFilePath, CancellationToken Cancel = default)
    {
      var dpc = await LoadContainerAsync(ConfigurationFilePath, Cancel).ConfigureAwait(false);
      if (dpc is null) return null;
      return await dpc.LoadDataFileAsync(DataFilePath, Cancel).ConfigureAwait(false) ? dpc : null;
    }

    [ItemCanBeNull]
    public static async Task<ParametersContainer> LoadContainerAsync([CanBeNull] FileInfo ConfigurationFile, CancellationToken Cancel = default)
    {
      if (ConfigurationFile is not { Exists: true }) return null;
      Cancel.ThrowIfCancellationRequested();

      ParametersContainer container;
      switch (ConfigurationFile.Extension.ToLower())
      {
        case ".cfg":
          container = await Arinc717LoaderCfg.LoadFromCfgAsync(ConfigurationFile, Cancel).ConfigureAwait(false);
          break;
        case ".xml":
          container = await DeserializeAsync(ConfigurationFile, Cancel).ConfigureAwait(false);
          if (container is null) return null;
          container.DatabaseFilePath = ConfigurationFile.FullName;
          break;
        default:
          return null;
      }

      container.InterpterFolderPath = Path.Combine(InterpterRootFolderPath, container.DatabaseFileName);
      if (!Directory.Exists(container.InterpterFolderPath))
        Directory.CreateDirectory(container.InterpterFolderPath);
      return container;
    }

    [CanBeNull]
    private static ParametersContainer Deserialize([NotNull] FileInfo file) => Deserialize(file.FullName);

    [ItemCanBeNull]
    private static async Task<ParametersContainer> DeserializeAsync([NotNull] FileInfo file, CancellationToken Cancel = default) =>
        await DeserializeAsync(file.FullName, Cancel).ConfigureAwait(false);

    /// <summary>
    /// Returns null and logs the error on any failure.
    /// </summary>
    [CanBeNull]
    private static ParametersContainer Deserialize([NotNull] string FilePath)
    {
      try
      {
        // With XmlResolver set to null, no external resources referenced by the XML are fetched.
        using var reader = new XmlTextReader(FilePath) { XmlResolver = null };
        var container = typeof(ParametersContainer).GetXmlSerializer().Deserialize<ParametersContainer>(reader);
        // The serializer fills Parameters without touching the lookups, so they must be built here
        // before any name or ID lookup works.
        container.HandleHashTables();
        return container;
      }
      catch (Exception e)
      {
        Trace.TraceError("Container.Deserialize error: {0}", e);
        return null;
      }
    }

    [ItemCanBeNull]
    private static async Task<ParametersContainer> DeserializeAsync([NotNull] string FilePath, CancellationToken Cancel = default)
    {
      try
      {
        await Task.Yield().ConfigureAwait(false);
        using var reader = new XmlTextReader(FilePath) { XmlResolver = null };
        var container = typeof(ParametersContainer).GetXmlSerializer().Deserialize<ParametersContainer>(reader);
        container.HandleHashTables();
        return container;
      }
      catch (Exception e)
      {
        Trace.TraceError("Container.DeserializeAsync error: {0}", e);
        return null;
      }
    }

    /// <summary>
    /// Overwrites the file as UTF-8. Properties marked XmlIgnore, such as the attributes and file
    /// paths, are not written. Errors are logged and give false.
    /// </summary>
    public bool Serialize([NotNull] string FileName)
    {
      try
      {
        using var writer = new StreamWriter(FileName, false, Encoding.UTF8);
        GetType().GetXmlSerializer().Serialize(writer, this);
        return true;
      }
      catch (Exception e)
      {
        Trace.TraceError("Container.Serialize error: {0}", e);
        return false;
      }
    }

    /// <summary>
    /// Serialization is synchronous after the yield. Cancellation disposes the writer, making
    /// Serialize throw ObjectDisposedException, which is turned into OperationCanceledException.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:Переименуйте параметр исключительной ситуации NotNullAttribute, так как тип исключительной ситуации должен использовать следующее имя", MessageId = "FileName")]
    public async Task<bool> SerializeAsync([NotNull] string FileName, CancellationToken Cancel = default)
    {
      try
      {
        await Task.Yield().ConfigureAwait(false);
        using var sw = new StreamWriter(FileName, false, Encoding.UTF8);
        using var cr = Cancel.Register(w => ((StreamWriter)w).Dispose(), sw);
        GetType().GetXmlSerializer().Serialize(sw, this);
        return true;
      }
      catch (ObjectDisposedException) when (Cancel.IsCancellationRequested)
      {
        Cancel.ThrowIfCancellationRequested();
        return false;
      }
      catch (Exception e)
      {
        Trace.TraceError("Container.SerializeAsync error: {0}", e);
        return false;
      }
    }
    #endregion

    #region CompileAsync

    [NotNull]
    public Task<(DerivedParameter Parameter, CompilationResult Result)[]> CompileAsync([CanBeNull] IProgress<(double, string)> Progress, bool Forced, CancellationToken Cancel, params Parameter[] ParametersToCompile)
        => CompileAsync(ParametersToCompile, Progress, Forced, Cancel);

    [NotNull]
    public Task<(DerivedParameter Parameter, CompilationResult Result)[]> CompileAsync(params Parameter[] Parameters)
        => CompileAsync(Parameters, null, false, default);

    /// <summary>
    /// Only derived parameters are compiled, taken from the argument or from all parameters. They
    /// are compiled one at a time from a snapshot, and each result is paired with its parameter.
    /// Cancellation is checked before each parameter and passed into its compilation.
    /// </summary>
    [ItemNotNull]
    public async Task<(DerivedParameter Parameter, CompilationResult Result)[]> CompileAsync([CanBeNull] IEnumerable<Parameter> ParametersToCompile = null, [CanBeNull] IProgress<(double, string)> Progress = null, bool Forced = false, CancellationToken Cancel = default)
    {
      var parameters = (ParametersToCompile ?? Parameters).OfType<DerivedParameter>();
      await Task.Yield().ConfigureAwait(false);

      var timer = Stopwatch.StartNew();
      var parameters_to_compilation = parameters.ToArray();
      try
      {
        var results = new List<(DerivedParameter Parameter, CompilationResult Result)>(parameters_to_compilation.Length);

        for (int i = 0, count = parameters_to_compilation.Length; i < count; i++)
        {
          Cancel.ThrowIfCancellationRequested();
          var parameter = parameters_to_compilation[i];

          var result = await parameter.CompileAsync(this, Forced, Cancel).ConfigureAwait(false);

          results.Add((parameter, result));

          Progress?.Report(((i + 1d) / count, parameter.Name));
        }
        timer.Stop();
        Trace.TraceInformation("Процесс компиляции каталога параметров {0} занял {1:0.##}с", Path.GetFileName(DatabaseFilePath), timer.Elapsed.TotalSeconds);
        return results.ToArray();
      }
      catch (OperationCanceledException)
      {
        timer.Stop();
        throw;
      }
    }

    #endregion

    #region ClearAssemblesAsync

    public Task ClearAssemblesAsync(params Parameter[] Parameters)
        => ClearAssemblesAsync(Parameters, null, default);

    public Task ClearAssemblesAsync([CanBeNull] IProgress<(double, string)> Progress, CancellationToken Cancel, params Parameter[] Parameters)
        => ClearAssemblesAsync(Parameters, Progress, Cancel);

    /// <summary>
    /// Calls ClearAssembly on each derived parameter from a snapshot, one at a time. Cancellation
    /// is checked before each parameter.
    /// </summary>
    public async Task ClearAssemblesAsync([CanBeNull] IEnumerable<Parameter> Parameters = null,
        [CanBeNull] IProgress<(double, string)> Progress = null,
        CancellationToken Cancel = default)
    {
      var parameters = (Parameters ?? this.Parameters).OfType<DerivedParameter>();
      await Task.Yield().ConfigureAwait(false);

      Trace.TraceInformation("Запуск очистки сборок параметров");
      var timer = Stopwatch.StartNew();

      var parameters_to_clear = parameters.ToArray();
      try
      {
        for (int i = 0, count = parameters_to_clear.Length; i < count; i++)
        {
          Cancel.ThrowIfCancellationRequested();
          var parameter = parameters_to_clear[i];

          parameter.ClearAssembly(this);

          Progress?.Report(((i + 1d) / count, parameter.Name));
        }
        timer.Stop();

        Trace.TraceInformation("Процесс очистки каталога параметров {0} занял {1:0.##}с", Path.GetFileName(DatabaseFilePath), timer.Elapsed.TotalSeconds);
      }
      catch (OperationCanceledException)
      {
        timer.Stop();
        throw;
      }
    }

    #endregion

    #region Методы получения данных ИКД

    #region [AsyncInIOT] EnumValuesAll(Arinc717Parameter):IEnumerable<Registration>
    /// <summary>Перечислить все значения параметра из файла данных</summary>
    /// <param name="Parameter">Запрошенный параметр</param>
    /// <returns>Перечислимый объект с данными параметра</returns>
    /// <exception cref="ArgumentNullException">Если в качестве параметра для чтения был передан null</exception>
    public IEnumerable<Registration> EnumValuesAll(Arinc717Parameter Parameter)
    => (_Arinc717Reader ?? throw new InvalidOperationException("Не установлен файл данных")).EnumValues(Parameter ?? throw new ArgumentNullException(nameof(Parameter)), 0, -1);

    /// <summary>
    /// -1 is the frame count that the one-argument overload passes.
    /// </summary>
    public IEnumerable<Registration> EnumValuesAll(Arinc717Parameter Parameter, int StartFrame)
    => (_Arinc717Reader ?? throw new InvalidOperationException("Не установлен файл данных")).EnumValues(Parameter ?? throw new ArgumentNullException(nameof(Parameter)), StartFrame, -1);

    public IEnumerable<Registration> EnumValuesAll(Arinc717Parameter Parameter, int StartFrame, int FramesCount)
    => (_Arinc717Reader ?? throw new InvalidOperationException("Не установлен файл данных")).EnumValues(Parameter ?? throw new ArgumentNullException(nameof(Parameter)), StartFrame, FramesCount);
    #endregion

    #region [AsyncInIOT] EnumValuesDistinct(Arinc717Parameter,IEqualityComparer<Float>):IEnumerable<Registration>

    /// <summary>
    /// Drops only consecutive repeats, not repeats in general. For example, values 1, 1, 2, 1 give
    /// 1, 2, 1, each with the time of its first occurrence.
    /// </summary>
    public IEnumerable<Registration> EnumValuesDistinct(Arinc717Parameter Parameter, IEqualityComparer<float> Comparer = null)
    {
      if (Comparer is null) Comparer = EqualityComparer<float>.Default;
      var last_value = default(float?);

      foreach (var (time, value) in EnumValuesAll(Parameter))
      {
        // The default float comparer treats NaN as equal to NaN, so runs of NaN collapse to one as
        // well.
        if (last_value.HasValue && Comparer.Equals(last_value.Value, value))
          continue;

        yield return new Registration(time, value);
        last_value = value;
      }
    }

    public IEnumerable<Registration> EnumValuesDistinct(Arinc717Parameter Parameter, int StartFrame, int FramesCount = -1, IEqualityComparer<float> Comparer = null)
    {
      if (Comparer is null) Comparer = EqualityComparer<float>.Default;
      var last_value = default(float?);

      foreach (var (time, value) in EnumValuesAll(Parameter, StartFrame, FramesCount))
      {
        if (last_value.HasValue && Comparer.Equals(last_value.Value, value))
          continue;

        yield return new Registration(time, value);
        last_value = value;
      }
    }
    #endregion

    #region [AsyncInIOT] EnumValuesAll(params Arinc717Parameter):IEnumerble<(Parameter Parameter, Registration Registration)>

    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesAll(params Arinc717Parameter[] parameters) => EnumValuesAll(parameters, 0);

    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesAll(int StartFrame, int FramesCount, params Arinc717Parameter[] parameters) => EnumValuesAll(parameters, StartFrame, FramesCount);

    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesAll(IEnumerable<Arinc717Parameter> parameters, int StartFrame, int FramesCount = -1) => (_Arinc717Reader ?? throw new InvalidOperationException("Не установлен файл данных")).EnumValues(parameters ?? throw new ArgumentNullException(nameof(Parameter)), StartFrame, FramesCount);

    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesDistinct(params Arinc717Parameter[] parameters) => EnumValuesDistinct(parameters, 0);

    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesDistinct(int StartFrame, int FramesCount, params Arinc717Parameter[] parameters) => EnumValuesDistinct(parameters, StartFrame, FramesCount);

    /// <summary>
    /// Keeps a last value per parameter, starting at NaN, so each parameter's first value is always
    /// yielded. It compares with ==, and NaN never equals NaN, so every NaN is yielded. For
    /// example, 5, 5, NaN, NaN gives 5, NaN, NaN.
    /// </summary>
    public IEnumerable<(Parameter Parameter, Registration Registration)> EnumValuesDistinct(IEnumerable<Arinc717Parameter> parameters, int StartFrame, int FramesCount = -1)
    {
      var parameters_collection = parameters as IReadOnlyCollection<Arinc717Parameter> ?? parameters.ToArray();
      var last_value = parameters_collection.ToDictionaryDistinctKeys(p => (Parameter)p, _ => float.NaN);

      foreach (var t in EnumValuesAll(parameters_collection, StartFrame, FramesCount))
      {
        var (parameter, (_, value)) = t;
        if (last_value[parameter] == value) continue;
        last_value[parameter] = value;
        yield return t;
      }
    }
    #endregion

    /// <summary>
    /// Reads a single value straight from the file near the given time, without loading the
    /// parameter. It returns Registration.NaN when the parameter has no words within the subframe,
    /// the seek falls short, the data ends, or a frame index is negative. Each call opens and
    /// disposes its own stream.
    /// </summary>
    public Registration GetParameterValue(Arinc717Parameter parameter, double time)
    {
      var frame = parameter.SuperFrame;
      var subframes = parameter.Subframes;
      // As in the enumerators, words beyond WordsInSubframe are skipped.
      var data_words = parameter.Words.Where(w => w < WordsInSubframe).ToArray();
      if (data_words.Length == 0) return Registration.NaN;

      // For example, 64 words per subframe give 128-byte frames, and a time of 10.7 seeks to byte
      // 1280.
      var frameSize = WordsInSubframe * 2;
      using var fs = (_Arinc717Reader ?? throw new InvalidOperationException("Не установлен файл данных")).GetFileStream(frameSize * 100);

      const SeekOrigin begin = SeekOrigin.Begin;
      // The seek position treats time as a frame count, one frame per second of WordsInSubframe
      // 16-bit words, and starts at the beginning of that frame. Frames are then read forward
      // until one that belongs to the parameter's subframes is found.
      var seek_pos = (long)time * frameSize;
      if (fs.Seek(seek_pos, begin) != seek_pos) return Registration.NaN;

      // читаем кадр и проверяем, спадает ли он на нужное место
      // если нет, продолжаем просматривать кадры до получения нужного нам кадра
      var buffer = new byte[frameSize];
      int frame_index;
      // A superframe parameter is taken only from a frame of its superframe (counter = SuperFrame - 1).
      var counter = this[SuperframeID] as Arinc717Parameter;
      // Holds the counter's last reading. It is updated only on frames that carry the counter, and
      // keeps its value across the other frames.
      var superframe_index = -1;
      do
      {
        if (fs.Read(buffer, 0, frameSize) != frameSize) //Если данные кончились, прерываем цикл.
          return Registration.NaN;
        frame_index = Arinc717Reader.GetFrameIndex(buffer);
        if (frame_index < 0) return Registration.NaN;
        if (counter is not null && counter.Subframes[frame_index])
          superframe_index = (int)counter.GetValueFromDataWord(BitConverter.ToUInt16(buffer, counter.Words[0] * 2));
      } while (!subframes[frame_index] || frame > 0 && superframe_index != frame - 1);
      // Position of the start of the frame that was just accepted.
      seek_pos = fs.Position - frameSize;

      var values = new Registration[data_words.Length];

      for (var i = 0; i < data_words.Length; i++)
      {
        var value = BitConverter.ToUInt16(buffer, data_words[i] * 2);
        var v = parameter.GetValueFromDataWord(value);
        // Each word's time is its frame number plus its offset within the frame. For example, word
        // 32 in the frame starting at byte 1280 gives (1280 + 64) / 128 = 10.5.
        values[i] = new Registration((float)(seek_pos + data_words[i] * 2) / frameSize, v);
      }
      // Of the parameter's words in that frame, the one with the time nearest the request is
      // returned.
      return values.GetMin(v => Abs(v.Time - time));
    }

    /// <summary>
    /// Reads IDs and names from a configuration XML without building a container. Being an
    /// iterator, it checks its arguments only when enumeration starts. Every Parameter element at
    /// any depth is returned, with NameRus as the name and NameEng as the description.
    /// </summary>
    public static IEnumerable<(int ID, string Name, string Description)> EnumParameters(string ConfigurationPath)
    {
      if (ConfigurationPath is null || ConfigurationPath.Length <= 0) throw new ArgumentNullException(nameof(ConfigurationPath));
      if (!File.Exists(ConfigurationPath)) throw new FileNotFoundException("Файл конфигурации контейнера не найден", ConfigurationPath);

      var doc = XDocument.Load(ConfigurationPath);

      XName ID = "ID";
      XName NameRus = "NameRus";
      XName NameEng = "NameEng";

      foreach (var parameter in doc.XPathSelectElements("//Parameter"))
      {
        // Casting a missing ID element to int throws, while a missing name element gives null.
        var id = (int)parameter.Element(ID);
        var name = (string)parameter.Element(NameRus);
        var descr = (string)parameter.Element(NameEng);
        yield return (id, name, descr);
      }
    }

    #endregion
  }
}
