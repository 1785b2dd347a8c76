// The strongly typed access to Resources.resx (and its Russian Resources.ru.resx), as Visual Studio's
// resource generator writes it: one property a string.
using System.Globalization;
using System.Resources;

namespace ReleaseCMS.DEMO.Properties;

internal static class Resources
{
    internal static ResourceManager ResourceManager { get; } = new("ReleaseCMS.DEMO.Properties.Resources", typeof(Resources).Assembly);

    /// <summary>The culture the strings are looked up in; null takes the thread's UI culture.</summary>
    internal static CultureInfo Culture { get; set; }

    internal static string AircraftNumber => ResourceManager.GetString("AircraftNumber", Culture);

    internal static string FailedToGenerateReport => ResourceManager.GetString("FailedToGenerateReport", Culture);

    internal static string File_not_found => ResourceManager.GetString("File_not_found", Culture);

    internal static string Finished_reading_file => ResourceManager.GetString("Finished_reading_file", Culture);

    internal static string Future_date_required => ResourceManager.GetString("Future_date_required", Culture);

    internal static string Invalid_date => ResourceManager.GetString("Invalid_date", Culture);

    internal static string Practicians => ResourceManager.GetString("Practicians", Culture);

    internal static string Processing_script_file => ResourceManager.GetString("Processing_script_file", Culture);

    internal static string Saved => ResourceManager.GetString("Saved", Culture);

    internal static string Saving_data => ResourceManager.GetString("Saving_data", Culture);

    internal static string TemplateNotFound => ResourceManager.GetString("TemplateNotFound", Culture);

    internal static string User_open_script_file => ResourceManager.GetString("User_open_script_file", Culture);

    internal static string log_MSBaseFileNotFaund => ResourceManager.GetString("log_MSBaseFileNotFaund", Culture);

    internal static string log_MSBaseFileNotSelect => ResourceManager.GetString("log_MSBaseFileNotSelect", Culture);

    internal static string log_ReadingMSBase => ResourceManager.GetString("log_ReadingMSBase", Culture);

    internal static string str_AllFiles => ResourceManager.GetString("str_AllFiles", Culture);

    internal static string str_BSTO => ResourceManager.GetString("str_BSTO", Culture);

    internal static string str_BSTODataCleaningComplite => ResourceManager.GetString("str_BSTODataCleaningComplite", Culture);

    internal static string str_CreatingOfDataBase => ResourceManager.GetString("str_CreatingOfDataBase", Culture);

    internal static string str_Date => ResourceManager.GetString("str_Date", Culture);

    internal static string str_Dialog_BSTOFiles_Title => ResourceManager.GetString("str_Dialog_BSTOFiles_Title", Culture);

    internal static string str_EventCount => ResourceManager.GetString("str_EventCount", Culture);

    internal static string str_ExceptionClosingBracketOfCommand__IsMissing => ResourceManager.GetString("str_ExceptionClosingBracketOfCommand__IsMissing", Culture);

    internal static string str_ExceptionCommand__NotSuported => ResourceManager.GetString("str_ExceptionCommand__NotSuported", Culture);

    internal static string str_FIM => ResourceManager.GetString("str_FIM", Culture);

    internal static string str_FaultID => ResourceManager.GetString("str_FaultID", Culture);

    internal static string str_FaultText => ResourceManager.GetString("str_FaultText", Culture);

    internal static string str_FlightNumber => ResourceManager.GetString("str_FlightNumber", Culture);

    internal static string str_FlightPhase => ResourceManager.GetString("str_FlightPhase", Culture);

    internal static string str_MainWindowTextWithFile__ => ResourceManager.GetString("str_MainWindowTextWithFile__", Culture);

    internal static string str_PDFFiles => ResourceManager.GetString("str_PDFFiles", Culture);

    internal static string str_ReadingOfDataFile__ => ResourceManager.GetString("str_ReadingOfDataFile__", Culture);

    internal static string str_SelectionOfFIMFile => ResourceManager.GetString("str_SelectionOfFIMFile", Culture);

    internal static string str_System => ResourceManager.GetString("str_System", Culture);

    internal static string str_Time => ResourceManager.GetString("str_Time", Culture);
}
