// The program's settings, kept per user by ApplicationSettingsBase (what Visual Studio's settings
// designer generates from Settings.settings), with the recent-files helper the main window calls.
// Relative paths are taken from the program's folder (App.OnStartup makes it the current one).
using System.Collections.Specialized;
using System.Configuration;

namespace ReleaseCMS.DEMO.Properties;

public sealed partial class Settings : ApplicationSettingsBase
{
    /// <summary>
    /// Synchronized wraps the one instance so that reads and writes of its values from different
    /// threads are locked; every caller shares this wrapper.
    /// </summary>
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>Puts the file at the top of <see cref="RecentFiles"/> (once) and saves the settings.</summary>
    public static void AddRecentFile(string FilePath)
    {
        // The collection is the instance the settings hold, so changing it in place changes
        // Default without calling the setter.
        var files = Default.RecentFiles;
        // Remove takes out the first equal string (ordinal, case-sensitive) and does nothing when
        // none matches: with ["b", "a"] and "a" this leaves ["b"], and the insert below gives
        // ["a", "b"].
        files.Remove(FilePath);
        files.Insert(0, FilePath);
        // Save writes the user-scoped values to the user's configuration file; without it the new
        // order would last only until the program exits.
        Default.Save();
    }

    /// <summary>
    /// Each setting is user-scoped, so it can be changed at run time and saved per user; the
    /// DefaultSettingValue text is parsed into the property's type when the user has no stored
    /// value.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Culture { get => (string)this[nameof(Culture)]; set => this[nameof(Culture)] = value; }

    /// <summary>
    /// The default is the XML of an empty StringCollection, so the list starts empty rather than
    /// null, which AddRecentFile relies on when it calls Remove and Insert.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("<ArrayOfString />")]
    public StringCollection RecentFiles { get => (StringCollection)this[nameof(RecentFiles)]; set => this[nameof(RecentFiles)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string FIMsBasePath { get => (string)this[nameof(FIMsBasePath)]; set => this[nameof(FIMsBasePath)] = value; }

    /// <summary>
    /// Its default text is parsed as a bool, so it starts false.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool HideWhenMinimizing { get => (bool)this[nameof(HideWhenMinimizing)]; set => this[nameof(HideWhenMinimizing)] = value; }

    /// <summary>
    /// Read by the BSTO constructor through MS_Base.Load; when loading throws, the error is shown
    /// and MsBase stays null.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Databases/MS_Config.xmlz")]
    public string MSConfigFilePath { get => (string)this[nameof(MSConfigFilePath)]; set => this[nameof(MSConfigFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Databases/ListOfFailures.xml")]
    public string ListOfFailuresFilePath { get => (string)this[nameof(ListOfFailuresFilePath)]; set => this[nameof(ListOfFailuresFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Databases/CAS2ATA.xml")]
    public string CasAtaDatabaseFilePath { get => (string)this[nameof(CasAtaDatabaseFilePath)]; set => this[nameof(CasAtaDatabaseFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string WatchDirectoryPath { get => (string)this[nameof(WatchDirectoryPath)]; set => this[nameof(WatchDirectoryPath)] = value; }

    /// <summary>
    /// These two defaults are bare file names, not under Databases, unlike the database paths
    /// above.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("FaultFilterSettings.xml")]
    public string FaultFiltersSettingFilePath { get => (string)this[nameof(FaultFiltersSettingFilePath)]; set => this[nameof(FaultFiltersSettingFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("CasFilterSettings.xml")]
    public string CasFiltersSettigsFilePath { get => (string)this[nameof(CasFiltersSettigsFilePath)]; set => this[nameof(CasFiltersSettigsFilePath)] = value; }

    /// <summary>
    /// These two hold folder paths rather than file paths.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Resources/Filters/TaskFilters")]
    public string TaskFiltersDirectoryPath { get => (string)this[nameof(TaskFiltersDirectoryPath)]; set => this[nameof(TaskFiltersDirectoryPath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Resources/Checks")]
    public string ChecksDirectoryPath { get => (string)this[nameof(ChecksDirectoryPath)]; set => this[nameof(ChecksDirectoryPath)] = value; }

    /// <summary>
    /// TasksDatabaseFilePath is an Excel workbook and TasksDataFilePath an XML file, both under
    /// Databases by default.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Databases/TasksDatabase.xlsx")]
    public string TasksDatabaseFilePath { get => (string)this[nameof(TasksDatabaseFilePath)]; set => this[nameof(TasksDatabaseFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Databases/Tasks.xml")]
    public string TasksDataFilePath { get => (string)this[nameof(TasksDataFilePath)]; set => this[nameof(TasksDataFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Databases/RangeLogic.xlsx")]
    public string RangeLogicDatabaseFilePath { get => (string)this[nameof(RangeLogicDatabaseFilePath)]; set => this[nameof(RangeLogicDatabaseFilePath)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Databases/Practice_6_lvl_criteria.xlsx")]
    public string Practice_6_lvl_criteriaDataBaseFilePath { get => (string)this[nameof(Practice_6_lvl_criteriaDataBaseFilePath)]; set => this[nameof(Practice_6_lvl_criteriaDataBaseFilePath)] = value; }

    /// <summary>
    /// An .xlsx workbook and this .xml file share the RangeLogic name, but they are separate
    /// settings and can be changed apart.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Databases/RangeLogic.xml")]
    public string RangeLogicDataFile { get => (string)this[nameof(RangeLogicDataFile)]; set => this[nameof(RangeLogicDataFile)] = value; }

    /// <summary>
    /// The three template settings hold display names, not paths, so the program-folder rule for
    /// relative paths does not apply to them.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Standard template")]
    public string StandardTemlateName { get => (string)this[nameof(StandardTemlateName)]; set => this[nameof(StandardTemlateName)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Standard empty template")]
    public string StandardEmptyTemlateName { get => (string)this[nameof(StandardEmptyTemlateName)]; set => this[nameof(StandardEmptyTemlateName)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("Standard template with task data")]
    public string StandardTemlateWithTaskDataName { get => (string)this[nameof(StandardTemlateWithTaskDataName)]; set => this[nameof(StandardTemlateWithTaskDataName)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string CurrentTaskReportTemplate { get => (string)this[nameof(CurrentTaskReportTemplate)]; set => this[nameof(CurrentTaskReportTemplate)] = value; }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string CurrentTaskEmptyReportTemplate { get => (string)this[nameof(CurrentTaskEmptyReportTemplate)]; set => this[nameof(CurrentTaskEmptyReportTemplate)] = value; }
}
