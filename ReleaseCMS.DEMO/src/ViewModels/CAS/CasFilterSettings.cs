/*
 * Keeps the search options for the CAS fault list and persists them as XML at the path from the
 * application settings. The constructor that takes true fills the options from that file, or sets
 * defaults when the file is missing. Save writes the whole instance back to the same path. Read
 * and write errors go to the "Main" log and are not thrown. Every option setter goes through Set,
 * so the view is notified of each change.
 */
using System.IO;

using ReleaseCMS.DEMO.Properties;

using FendeVel.Utilities.Logging; 
using FendeVel.Utilities.Serializer;

using MathCore.WPF.ViewModels;

namespace ReleaseCMS.DEMO.ViewModels.CAS;

/// <summary>
/// Each FindIn flag selects one field of a fault record that the search text is matched against.
/// EnableFilter starts true; the other flags start false unless the load step sets them.
/// </summary>
[Serializable]
public class CasFilterSettings : ViewModel
{
    #region Private Fields
    // Serialize
    private string _FindString = string.Empty;
    private bool _EnableFilter =true;
    private bool _FindInLeg;
    private bool _FindInFaultDate;
    private bool _FindInFaultTime;
    private bool _FindInFlightNo;
    private bool _FindInDeparture;
    private bool _FindInDestination;
    private bool _FindInATACode;
    private bool _FindInTroubleShutingText;
    private bool _FindInFlightPhase;
    private bool _FindInRange;

    /// <summary>
    /// With init true the saved flags are read at once. _FilePath is already set at that point,
    /// because field initializers run before any constructor body.
    /// </summary>
    public CasFilterSettings(bool init) : base(true)
    {
        if (init) LoadFilterFromFile();
    }

    /// <summary>
    /// Creates an instance with field defaults and reads no file.
    /// </summary>
    public CasFilterSettings() : base(true)
    {
    }
    #endregion

    #region Properties
    public string FindString 
    {
        get => _FindString;
        set => Set(ref _FindString, value);
    }
    
    public bool EnableFilter { get => _EnableFilter; set => Set(ref _EnableFilter, value); }
    public bool FindInLeg { get => _FindInLeg; set => Set(ref _FindInLeg, value); }
    public bool FindInFaultDate { get => _FindInFaultDate; set => Set(ref _FindInFaultDate, value); }
    public bool FindInFaultTime { get => _FindInFaultTime; set => Set(ref _FindInFaultTime, value); }
    public bool FindInFlightNo { get => _FindInFlightNo; set => Set(ref _FindInFlightNo, value); }
    public bool FindInDeparture { get => _FindInDeparture; set => Set(ref _FindInDeparture, value); }
    public bool FindInDestination { get => _FindInDestination; set => Set(ref _FindInDestination, value); }
    public bool FindInATACode { get => _FindInATACode; set => Set(ref _FindInATACode, value); }
    public bool FindInTroubleShutingText { get => _FindInTroubleShutingText; set => Set(ref _FindInTroubleShutingText, value); }
    public bool FindInFlightPhase { get => _FindInFlightPhase; set => Set(ref _FindInFlightPhase, value); }
    public bool FindInRange { get => _FindInRange; set => Set(ref _FindInRange, value); }

    #endregion

    /// <summary>
    /// Read once per instance, so a later change to the setting does not affect an existing
    /// instance.
    /// </summary>
    private readonly string _FilePath = Settings.Default.CasFiltersSettigsFilePath;

    #region methods
    /// <summary>
    /// Serializes the whole instance, so every public property is written.
    /// </summary>
    public void Save()
    {
        // The log entry is looked up before the write and is only given a value if the write
        // throws.
        var ProcessingEvent = Log.Pool["Main"]["CasFilterSettings configuration save"];
        try
        {
            XmlSerializer<CasFilterSettings>.Serialize(_FilePath, this);
        }
        catch (Exception Error)
        {
            ProcessingEvent.Value = "Error to save file filter configuration: " + Error.Message;
        }
    }

    /// <summary>
    /// On a missing file, or a file that cannot be read, the method never throws.
    /// </summary>
    private void LoadFilterFromFile()
    {
        var Log = FendeVel.Utilities.Logging.Log.Pool["Main"];
        // Если файл есть
        if (File.Exists(_FilePath))
        {
            // Пробуем
            try
            {
                // Only the FindIn flags are copied onto this instance through their setters, so
                // each change raises a notification.
                XmlSerializer<CasFilterSettings>.Deserialize(_FilePath, out var settings);
                FindInATACode = settings.FindInATACode;
                FindInDeparture = settings.FindInDeparture;
                FindInDestination = settings.FindInDestination;
                FindInFaultDate = settings.FindInFaultDate;
                FindInFaultTime = settings.FindInFaultTime;
                FindInFlightNo = settings.FindInFlightNo;
                FindInFlightPhase = settings.FindInFlightPhase;
                FindInLeg = settings.FindInLeg;
                FindInRange = settings.FindInRange;
                FindInTroubleShutingText = settings.FindInTroubleShutingText;

            }
            catch (Exception Error)
            {
                // The entry with this text is reused if it exists; otherwise a new error entry is
                // added. Repeated failures therefore update a single entry.
                var ProcessingEvent = !Log.Contains(k => k.Value == "Cas filter setting ininit") ?
                    Log.Add(DateTime.Now, "Cas filter setting ininit", LogType.Error) :
                    Log["Cas filter setting ininit"];

                ProcessingEvent.Message = "Error to read file setting configuration: " + Error.Message;
                ProcessingEvent.Data = Error;
            }
        }
        else
        {
            // With no saved file, ATA code, troubleshooting text and fault time are searched by
            // default.
            FindInATACode = true;
            FindInTroubleShutingText = true;
            FindInFaultTime = true;
        }
    }

    #endregion

}
