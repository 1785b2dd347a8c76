/*
 * Keeps a named set of export templates in one XML file under Resources/Filters/ExportTemplates in
 * the current working directory. Constructing with a name loads that file, or writes one from the
 * current empty state if it does not exist. Save stores the templates together with the name of
 * the last selected one, and LoadFilterFromFile restores both and reselects that template by name.
 * Remove deletes the file, and failures are reported through Notifier.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

using MathCore.ViewModels;

using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;

namespace FendeVel.Export.ParametersExport.Model;

public class ExportTemplateModel : ViewModel
{
    [XmlIgnore] 
    public static readonly string SettingDirectoryPath = Path.Combine(Environment.CurrentDirectory, "Resources", "Filters", "ExportTemplates");

    [XmlIgnore]
    public static readonly string SettingFileExtension = ".xml";

    [XmlIgnore]
    public string SettingFilePath => Path.Combine(SettingDirectoryPath, FileName + SettingFileExtension);

    private BaseExportTemplateModel _SelectedFilter;

    [XmlIgnore]
    public BaseExportTemplateModel SelectedFilter { get => _SelectedFilter; set {
            // Also copies the selected template's SettingName into LastUsedFilterName, which is
            // the value that gets saved; a null selection clears it.
            Set(ref _SelectedFilter, value);
            LastUsedFilterName = value?.SettingName;
        }
    }

    /// <summary>Последний использованный фильтр для сохранения порядка элементов фильтра</summary>
    public string LastUsedFilterName { get; set; }

    private ObservableCollection<BaseExportTemplateModel> _Filters = new();
    public ObservableCollection<BaseExportTemplateModel> Filters { get => _Filters; set => Set(ref _Filters, value); }

    private string _FileName;
    [XmlIgnore]
    public string FileName { get => _FileName; set => Set(ref _FileName, value); }

    #region Конструкторы

    public ExportTemplateModel() : base(true) { }

    public ExportTemplateModel(string FilterName) : base(true) 
    {
        // FileName is set first because SettingFilePath, used by both branches below, is built
        // from it.
        FileName = FilterName;
        
        if (File.Exists(Path.Combine(SettingDirectoryPath, FilterName + SettingFileExtension)))
        {
            LoadFilterFromFile();
        }
        else
        {
            Save();
        }

    }

    #endregion

    #region Методы сохранения/загрузки

    public bool Save()
    {
        try
        {
            if (!Directory.Exists(SettingDirectoryPath))
            {
                Directory.CreateDirectory(SettingDirectoryPath);
            }

            // Filters is copied into an array and written together with LastUsedFilterName as one
            // tuple.
            XmlSerializer<(BaseExportTemplateModel[] Filters, string LastUsedFilter)>.Serialize(SettingFilePath, (Filters.ToArray(), LastUsedFilterName));

            return true;
        }
        catch (Exception e)
        {
            Notifier.Show("Can't save filter settings BaseExportTemplateModel\r\n" + e.Message, NotifyType.Error, "Save error", TimeSpan.FromSeconds(10));
            return false;
        }
    }

    public void LoadFilterFromFile()
    {
        if (!File.Exists(SettingFilePath))
        {
            return;
        }
        
        try
        {
            XmlSerializer<(BaseExportTemplateModel[] Filters, string LastUsedFilter)>.Deserialize(SettingFilePath, out var settings);

            Filters = new ObservableCollection<BaseExportTemplateModel>(settings.Filters);
            // If no template carries the saved name, the selection becomes null.
            SelectedFilter = Filters.FirstOrDefault(f => f.SettingName == settings.LastUsedFilter);

            OnPropertyChanged(nameof(SelectedFilter));
        }
        catch (Exception e)
        {
            Notifier.Show("Can't load filter settings\r\n" + e.Message, NotifyType.Error, "Save error", TimeSpan.FromSeconds(10));
        }
    }

    public bool Remove()
    {
        try
        {
            // Returns true even when the file was missing, after showing the notice; only
            // IOException is caught and leads to false, while other exceptions propagate to the
            // caller.
            FileInfo fileInfo = new(SettingFilePath);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
            else { 
                Notifier.Show("Can't remove filter\r\n" + "File not found", NotifyType.Error, "Remove error", TimeSpan.FromSeconds(10));
            }

            return true;
        }
        catch (IOException e)
        {
            Notifier.Show("Can't remove filter\r\n" + e.Message, NotifyType.Error, "Remove error", TimeSpan.FromSeconds(10));
        }
        return false;
    }
    #endregion
}
