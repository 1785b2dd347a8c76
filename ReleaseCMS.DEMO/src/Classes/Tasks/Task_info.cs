/*
 * Data classes for maintenance-task records. An ATA group holds scheduled-maintenance entries, and
 * each entry has task numbers, descriptions and a Task_Data bundle of CMS, MMEL, ACMS and FIM
 * details. The computed text rows and the window command are marked XmlIgnore, which keeps them
 * out of XML serialization. The ATA group's command opens a task window for the group unless a
 * window with the same title is already open.
 */
using System.Globalization;
using System.Windows.Input;
using System.Xml.Serialization;
using ReleaseCMS.DEMO.ViewModels.Tasks;
using FendeVel.Utilities.Commands;
using FendeVel.Utilities.WPF.Notifications;

namespace ReleaseCMS.DEMO.Classes.Tasks;

public class ACMS
{
    public string? Code { get; set; }
    public string? EventName { get; set; }
    public string? Algorithm { get; set; }
}

public class BstoAtaTask_info
{
    public string ATA { get; set; }
    public string SystemName { get; set; }

    public ScheduledMaintenanceData[] Tasks { get; set; }

    /// <summary>
    /// A construction error is shown to the user and leaves info null, so no window opens. An
    /// existing window with the same title is brought forward and the method returns. Execute runs
    /// after the using block, so the progress bar is gone first.
    /// </summary>
    private static void OnOpenSelectedAtaInfoWindowCommandExecuted(BstoAtaTask_info? p)
    {
        if (p is null) return;
        TaskAtaDataViewModel? info = null;
        using (Notifier.ShowProgressBar("Initialization", false, false, "", false))
            try
            {
                info = new(p);
                if (WindowCheck.ExistWindowInAppByTitle(info.Title))
                    return;
            }
            catch (Exception e) { Notifier.Show(e); }
        info?.OpenAtaTaskWindowCommand.Execute(null);
    }

    /// <summary>
    /// The command acts on the object passed as its parameter, not on the instance that owns the
    /// property.
    /// </summary>
    [XmlIgnore]
    public ICommand OpenSelectedAtaInfoWindowCommand { get; } =
       new LambdaCommand<BstoAtaTask_info>(OnOpenSelectedAtaInfoWindowCommandExecuted);
}

public class CMS
{
    public int FaultID { get; set; }
    public string TroubleshootingText { get; set; }
    public string Source { get; set; }
    public string SystemCode { get; set; }
}

public class FIM
{
    public string FDE { get; set; }
    public string FIM_Task { get; set; }
    public string FIM_ref_eng { get; set; }
    public string FIM_ref_ru { get; set; }
    /// <summary>
    /// The Russian reference is used only when the current culture is exactly ru-RU; every other
    /// culture, including neutral ru, gets the English one.
    /// </summary>
    public string Fim_ref =>
        CultureInfo.CurrentCulture.Equals(CultureInfo.GetCultureInfo("ru-RU")) ?
        FIM_ref_ru : FIM_ref_eng;
}

public class MMEL_info
{
    public string ATA { get; set; }
    public string Interval { get; set; }
    public string CountInstalled { get; set; }
    public string CountRequiredForDeparture { get; set; }
    public string Remarks { get; set; }
}

public class MMEL
{
    public MMEL_info EASA_MMEL { get; set; }
    public MMEL_info IAC_MMEL { get; set; }
    public MMEL_info FAVT_MMEL { get; set; }
    public MMEL_info MAK_MMEL { get; set; }
}

public class ScheduledMaintenanceData
{
    public string[] TaskNo { get; set; }

    [XmlIgnore]
    public string NumsFormatedRow =>
        TaskNo != null! && TaskNo.Length > 0
            ? TaskNo.Aggregate((current, next) => $"{current}\n {next}")
            : string.Empty;

    public string[] TaskDescription { get; set; }

    [XmlIgnore]
    public string DescriptionsFormatedRow =>
        TaskDescription != null! && TaskDescription.Length > 0
            ? TaskDescription.Aggregate((current, next) => $"{current}\n {next}")
            : string.Empty;

    public Task_Data Data { get; set; }

    /// <summary>
    /// Reads through Data and Cms, so it throws a NullReferenceException when either of them is
    /// null.
    /// </summary>
    public int FaultID => Data.Cms.FaultID;
}

public class Task_Data
{
    public CMS Cms { get; set; }
    public MMEL Mmel { get; set; }
    public ACMS Acms { get; set; }
    public FIM Fim { get; set; }

    public bool InteractiveTest { get; set; }
    public string InteractiveTestLink { get; set; }
}
