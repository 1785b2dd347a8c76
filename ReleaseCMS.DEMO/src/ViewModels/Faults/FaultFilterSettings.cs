using System;
using MathCore.WPF.ViewModels;
using FendeVel.Utilities.Logging;
using FendeVel.Utilities.Serializer;
using ReleaseCMS.DEMO.Properties;
using System.Windows;
using System.Xml.Serialization;
using System.Linq;

namespace ReleaseCMS.DEMO.ViewModels.Faults
{
    [Serializable]
    public class FaultFilterSettings : ViewModel
    {
        /// <summary>
        /// The path is read from application settings once, when each instance is created.
        /// </summary>
        private readonly string _FilePath = Settings.Default.FaultFiltersSettingFilePath;

        /// <summary>
        /// This constructor does not touch the file. XmlSerializer needs a parameterless
        /// constructor, and if it loaded the file, deserializing would load the file again from
        /// inside itself.
        /// </summary>
        public FaultFilterSettings() : base(true) { }
        /// <summary>Фильтр для поиска неисправностей</summary>
        /// <param name="init">Требуем ли мы загрузки фильтра из файла, при создании объекта</param>
        public FaultFilterSettings(bool init):base(true)
        {
            // When init is false, every search field starts out false and nothing is read from
            // disk.
            if (init)
                LoadFilterFromFile();
        }

        #region Turnoff setting
        /// <summary>
        /// Not saved. The search text lasts only for the lifetime of the object.
        /// </summary>
        private string _FindString = string.Empty;
        /// <summary>Строка, которая содержит ключевые слова 
        /// по которым мы собираемся произвести поиск неисправностей в таблице</summary>
        [XmlIgnore]
        public string FindString { get => _FindString; set => Set(ref _FindString, value); }

        /// <summary>
        /// Saved to the file, but LoadFilterFromFile does not copy it back, so after loading it
        /// keeps its current value.
        /// </summary>
        private bool _EnableFilter = true;
        /// <summary>Состояние фильтра</summary>
        public bool EnableFilter { get => _EnableFilter; set => Set(ref _EnableFilter, value); }
        #endregion

        #region Поля поиска
        private bool _FindInLeg;
        /// <summary>Искать в поле названия рейса полета</summary>
        public bool FindInLeg { get => _FindInLeg; set => Set(ref _FindInLeg, value); }

        private bool _FindInFaultDate;
        /// <summary>Искать в поле даты создания неисправности</summary>
        public bool FindInFaultDate { get => _FindInFaultDate; set => Set(ref _FindInFaultDate, value); }

        private bool _FindInFaultTime;
        /// <summary>Искать в поле временной отметки создания неисправности</summary>
        public bool FindInFaultTime { get => _FindInFaultTime; set => Set(ref _FindInFaultTime, value); }

        private bool _FindInFlightNo;
        /// <summary>Искать в поле номера сертификата полетного листа</summary>
        public bool FindInFlightNo { get => _FindInFlightNo; set => Set(ref _FindInFlightNo, value); }

        private bool _FindInStartTime;
        /// <summary>Искать в поле временной отметки начала полета полетного листа</summary>
        public bool FindInStartTime { get => _FindInStartTime; set => Set(ref _FindInStartTime, value); }

        private bool _FindInEndTime;
        /// <summary>Искать в поле временной отметки окончания полета полетного листа</summary>
        public bool FindInEndTime { get => _FindInEndTime; set => Set(ref _FindInEndTime, value); }

        private bool _FindInDeparture;
        /// <summary>Искать в поле кода аэропорта вылета полетного листа</summary>
        public bool FindInDeparture { get => _FindInDeparture; set => Set(ref _FindInDeparture, value); }
        
        private bool _FindInDestination;
        /// <summary>Искать в поле кода аэропорта прилета полетного листа</summary>
        public bool FindInDestination { get => _FindInDestination; set => Set(ref _FindInDestination, value); }

        private bool _FindInMSName;
        /// <summary>Искать в поле имени сообщения</summary>
        public bool FindInMSName { get => _FindInMSName; set => Set(ref _FindInMSName, value); }

        private bool _FindInATACode;
        /// <summary>Искать в поле кода ATA</summary>
        public bool FindInATACode { get => _FindInATACode; set => Set(ref _FindInATACode, value); }

        private bool _FindInFaultID;
        /// <summary>Искать в поле ID</summary>
        public bool FindInFaultID { get => _FindInFaultID; set => Set(ref _FindInFaultID, value); }

        private bool _FindInTroubleShutingText;
        /// <summary>Искать в содержании текста трабл шутинга неисправности</summary>
        public bool FindInTroubleShutingText { get => _FindInTroubleShutingText; set => Set(ref _FindInTroubleShutingText, value); }

        private bool _FindInFaultState;
        /// <summary>Искать в состоянии обработки неисправности</summary>
        public bool FindInFaultState { get => _FindInFaultState; set => Set(ref _FindInFaultState, value); }

        private bool _FindInFlightPhase;
        /// <summary>Искать в номере фазы полета</summary>
        public bool FindInFlightPhase { get => _FindInFlightPhase; set => Set(ref _FindInFlightPhase, value); }

        private bool _FindInOriginName;
        /// <summary>Искать в названии сообщенеия</summary>
        public bool FindInOriginName { get => _FindInOriginName; set => Set(ref _FindInOriginName, value); }

        private bool _FindInFim;
        /// <summary>Искать в FIM</summary>
        public bool FindInFim { get => _FindInFim; set => Set(ref _FindInFim, value); }
        #endregion



        /// <summary>Сохранить фильтр</summary>
        public void Save()
        {
            // The log entry is fetched before the attempt so the catch block can write to it.
            var log_item = Log.Pool["Main"]["FaultFilterSettings configuration save"];
            try
            {
                // Any serialization or I/O error is recorded in the log and not rethrown, so the
                // caller cannot tell whether the save succeeded.
                XmlSerializer<FaultFilterSettings>.Serialize(_FilePath, this);
            }
            catch (Exception e)
            {
                log_item.Value = $"Error to save file filter configuration: {e.Message}";
            }
        }

        /// <summary>Загрузить настройки фильтра из файла</summary>
        public void LoadFilterFromFile()
        {
            var log = Log.Pool["Main"];
            if (System.IO.File.Exists(_FilePath))
            {
                try
                {
                    // The file is read into a separate instance, and only the FindIn flags are
                    // copied onto this one. That way the change notifications fire on the bound
                    // object, and FindString and EnableFilter keep their current values.
                    XmlSerializer<FaultFilterSettings>.Deserialize(_FilePath, out FaultFilterSettings ffs);
                    FindInATACode = ffs.FindInATACode;
                    FindInDeparture = ffs.FindInDeparture;
                    FindInDestination = ffs.FindInDestination;
                    FindInEndTime = ffs.FindInEndTime;
                    FindInFaultDate = ffs.FindInFaultDate;
                    FindInFaultID = ffs.FindInFaultID;
                    FindInFaultState = ffs.FindInFaultState;
                    FindInFaultTime = ffs.FindInFaultTime;
                    FindInFlightNo = ffs.FindInFlightNo;
                    FindInFlightPhase = ffs.FindInFlightPhase;
                    FindInLeg = ffs.FindInLeg;
                    FindInMSName = ffs.FindInMSName;
                    FindInOriginName = ffs.FindInOriginName;
                    FindInStartTime = ffs.FindInStartTime;
                    FindInTroubleShutingText = ffs.FindInTroubleShutingText;
                    FindInFim = ffs.FindInFim;
                }
                catch (Exception e)
                {
                    // An existing warning entry under this key is reused rather than adding a new
                    // one, so repeated load failures do not pile up entries in the log.
                    var log_item = log.Contains(k => k.Value == "Fault filter setting ininit") 
                        ? log["Fault filter setting ininit"] 
                        : log.Add(DateTime.Now, "Fault filter setting ininit", LogType.Warning);
                    // If the file exists but cannot be read, no defaults are applied and the flags
                    // keep whatever values they already had.
                    log_item.Message = $"Error to read file setting configuration: {e.Message}";
                    log_item.Data = e;
                }
            }
            else
            {
                // With no settings file, search covers the ID, ATA code, troubleshooting text and
                // fault time. All other fields stay off.
                FindInFaultID = true;
                FindInATACode = true;
                FindInTroubleShutingText = true;
                FindInFaultTime = true;
            }

        }
    }
}
