/*
 * A named check is stored as an XML file in the checks directory taken from settings, named after
 * the check and holding a list of task names. Save serializes the instance, and Load copies Name
 * and TaskNames back from that file. The static helpers find every ".check" file and load each
 * one. They then either filter the checks by a task name or rename a task across them, saving each
 * check that changed. Failures are reported as notifications, not thrown.
 */
using System.IO;
using System.Xml.Serialization;

using FendeVel.Utilities.Serializer;
using FendeVel.Utilities.WPF.Notifications;
using Notifier_WPF = FendeVel.Utilities.WPF.Notifications.Notifier;
namespace ReleaseCMS.DEMO.Classes.Checks;

[Serializable]
public class Check : MathCore.ViewModels.ViewModel
{
    [XmlIgnore]
    public string CheckFilePath => Path.Combine(ChecksPath, Name + FileExtension);

    private string _Name;
    public string Name { get => _Name; set => Set(ref _Name, value); }

    private ObservableCollection<string> _TaskNames = [];
    public ObservableCollection<string> TaskNames { get => _TaskNames; set => Set(ref _TaskNames, value); }

    public Check() : base(true) { }

    [XmlIgnore]
    public static readonly string ChecksPath = Properties.Settings.Default.ChecksDirectoryPath;

    [XmlIgnore]
    public static readonly string FileExtension = ".check";

    public bool Save()
    {
        try
        {
            // Creates the directory first so that the first save into a new location can succeed.
            if (!Directory.Exists(ChecksPath))
                Directory.CreateDirectory(ChecksPath);

            XmlSerializer<Check>.Serialize(CheckFilePath, this);

            return true;
        }
        catch (Exception)
        {
            Notifier_WPF.Show("Error to save file \n" + CheckFilePath, NotifyType.Error);
            return false;
        }
    }

    public void Load()
    {
        // A missing file leaves the instance unchanged, with no notification.
        if (!File.Exists(CheckFilePath)) return;

        try
        {
            XmlSerializer<Check>.Deserialize(CheckFilePath, out Check obj);

            Name = obj.Name;
            // Assigns the deserialized collection itself, so anyone holding the earlier TaskNames
            // collection no longer sees this check's names.
            TaskNames = obj.TaskNames;
        }
        catch (Exception)
        {
            Notifier_WPF.Show("Not Load check configuration " + CheckFilePath, NotifyType.Error);
        }
    }

    public static IEnumerable<Check> GetKnownCheck()
    {
        // The extension must equal ".check" exactly; EnumerateFiles throws if the directory does
        // not exist.
        var known_check_files = Directory.EnumerateFiles(ChecksPath).Select(f => new FileInfo(f)).Where(f => f.Extension == FileExtension);

        // ToArray keeps the same instances, so the loaded checks are the ones returned rather than
        // fresh unloaded ones on each enumeration.
        var result = known_check_files.Select(f => new Check() { Name = f.GetFileNameWithoutExtension() }).ToArray();
        foreach (var check in result) check.Load();

        return result;
    }

    public static void RenameTaskInCheck(string old_name, string new_name)
    {
        foreach (var check in GetKnownCheck())
            if (check.TaskNames.Contains(old_name))
            {
                check.TaskNames.Remove(old_name);
                // The new name goes to the end of the list, so the task's position changes.
                check.TaskNames.Add(new_name);

                check.Save();
            }
    }

    public static IEnumerable<Check> CheckContainsTask(string name)
    {
        return GetKnownCheck().Where(check => check.TaskNames.Contains(name)).ToList();
    }
}
