/*
 * Settings for one export template, saved by XML serialization inside ExportTemplateModel's file:
 * the parameters to export, output extension, UTC flag, decimal places, template name and
 * configuration. The sample step dt is derived from the chosen registration frequency rather than
 * stored.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using MathCore.ViewModels;

using FendeVel.ContainerCore;
using FendeVel.Export.Classes;

namespace FendeVel.Export.ParametersExport.Model;

public class BaseExportTemplateModel : ViewModel
{
    #region Свойства

    /// <summary>
    /// Seconds per sample, computed as 1/frequency; it is left out of XML and set again whenever
    /// SelectedFrequency is assigned, including during deserialization.
    /// </summary>
    [XmlIgnore]
    public double dt { get; set; } = 1;

    public bool UTC { get; set; } = true;

    public string Extension { get; set; } = ".csv";

    private ObservableCollection<Parameter> _ParametersToExport = new();
    public ObservableCollection<Parameter> ParametersToExport
    {
        get => _ParametersToExport;
        set => Set(ref _ParametersToExport, value);
    }

    private Parameter.RegistrationFrequency _SelectedFrequency = Parameter.RegistrationFrequency.Frequency_1;
    public Parameter.RegistrationFrequency SelectedFrequency
    {
        get => _SelectedFrequency;
        set
        {
            _SelectedFrequency = value;
            // If GetFrequencyByEnum returns 10 for the chosen value, dt becomes 0.1.
            dt = 1d / Parameter.GetFrequencyByEnum(value);
        }
    }

    public bool ShowOnlyRegistred { get; set; }

    /// <summary>Выбранное значение точности выходного значения - кол-во знаков после запятой</summary>
    private int _CountOfDigitsAfterDot = 2;

    /// <summary>Выбранное значение точности выходного значения - кол-во знаков после запятой</summary>
    public int CountOfDigitsAfterDot { get => _CountOfDigitsAfterDot; set => Set(ref _CountOfDigitsAfterDot, value); }

    private string _SettingName;
    public string SettingName
    {
        get => _SettingName;
        set => Set(ref _SettingName, value);
    }

    public DbLightConfiguration Configuration { get; set; }

    [XmlIgnore]
    public static IEnumerable<string> ExtensionType { get; set; } = new[] { ".csv", ".xlsx" };

    #endregion

    public BaseExportTemplateModel() : base(true) { }
}
