/*
 * Loads a table of MS_Info records from an XML file, which may be gzip-compressed, and keys them
 * by MS_ID. Load resolves the path, then lets CheckSourceFile swap in a newer sibling .xml before
 * the file is opened, and passes the parsed document to the constructor. The constructor turns
 * each "listOfMS" element into one MS_Info. SetFIMs later adds fault-isolation data to records
 * that already exist, and Clone deep-copies every record.
 */
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using MathCore.WPF.ViewModels;
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ReleaseCMS.DEMO.Classes.MS_Info
{
    public class MS_Base : IEnumerable<MS_Info>, ICloneable
    {
        /// <summary>
        /// Keyed by each record's ID, which combines its id and N, so lookups and SetFIMs need both
        /// numbers.
        /// </summary>
        private readonly Dictionary<MS_ID, MS_Info> _MSInfo;

        public static MS_Base Load(string BaseFileName)
        {
            var main_log = FendeVel.Utilities.Logging.Log.Pool["Main"];
            var log = main_log["MS base initializing"];
            // In design mode it returns null before touching any file, so callers must accept a
            // null base.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return null;
            if (BaseFileName is null)
            {
                log.Add(Properties.Resources.log_MSBaseFileNotSelect, FendeVel.Utilities.Logging.LogType.Error);
                throw new NullReferenceException("MsConfigFile name is null");
            }
            // If the path does not exist, it retries with just the file name in the application's
            // base directory. For example, "D:\cfg\ms.xmlz" becomes "<basedir>\ms.xmlz". The
            // reassignment means the error data and all later steps use the fallback path.
            if (!File.Exists(BaseFileName))
                if (!File.Exists(BaseFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(BaseFileName))))
                {
                    log.Add(Properties.Resources.log_MSBaseFileNotFaund, FendeVel.Utilities.Logging.LogType.Error).Data = BaseFileName;
                    throw new FileNotFoundException(BaseFileName);
                }
            var BaseFile = new FileInfo(BaseFileName);
            // Must run before Open, because it may delete and rewrite the target file.
            CheckSourceFile(BaseFile, log);
            log.Value = Properties.Resources.log_ReadingMSBase;
            using var FileStream = BaseFile.Open(FileMode.Open, FileAccess.Read);
            // Only an exact ".xmlz" extension is decompressed. leaveOpen is true, so the using on
            // FileStream owns the file handle, and XDocument.Load reads everything before it is
            // released.
            var sr = (Path.GetExtension(BaseFile.Name) == ".xmlz" ? new GZipStream(FileStream, CompressionMode.Decompress, true) : (Stream)FileStream);
            return new MS_Base(XDocument.Load(sr));
        }

        /// <summary>
        /// When a same-named .xml exists that is not the target and is not older than the target's
        /// creation, the target is replaced by a gzip copy of that .xml and the .xml is then
        /// deleted.
        /// </summary>
        private static void CheckSourceFile(FileInfo ConfigurationFile, FendeVel.Utilities.Logging.LogItem Log)
        {
            var new_conf = new FileInfo(Path.ChangeExtension(ConfigurationFile.FullName, ".xml"));

            // Compares the .xml write time with the target's creation time, not its write time. A
            // target that is itself .xml is read as it is.
            if (!new_conf.Exists || new_conf.FullName == ConfigurationFile.FullName || new_conf.LastWriteTimeUtc < ConfigurationFile.CreationTimeUtc) return;

            Log.Add("Обнаружено что файл конфигурации авионики обновился.", FendeVel.Utilities.Logging.LogType.Debug);
            var update_log = Log.Add("Обновляю файл конфигурации систем...", FendeVel.Utilities.Logging.LogType.Debug);
            try
            {
                // The old file is deleted first because FileMode.CreateNew throws if the file
                // still exists.
                ConfigurationFile.Delete();
                update_log.Add("Старый файл конфигурации удалён", FendeVel.Utilities.Logging.LogType.Debug);
                using (var source = new_conf.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var destinatuion = ConfigurationFile.Open(FileMode.CreateNew, FileAccess.Write))
                using (var gzip = new GZipStream(destinatuion, CompressionLevel.Optimal))
                    source.CopyTo(gzip, 2048);
                update_log.Add("Файл конфигурации обновлён", FendeVel.Utilities.Logging.LogType.Debug);
                // The .xml is removed only after the compressed copy has been fully written and
                // its streams closed.
                new_conf.Delete();
                update_log.Add("Файл новой конфигурации удалён", FendeVel.Utilities.Logging.LogType.Debug);
            }
            catch (IOException e)
            {
                // Every failure is logged and rethrown, so Load aborts. If it happens after the
                // delete, the target is missing or partly written while the .xml remains.
                update_log.Error("Ошибка при обновлении файла конфигурации систем: " + e.Message);
                throw;
            }
            catch (System.Security.SecurityException e)
            {
                update_log.Error("Ошибка при обновлении файла конфигурации систем: " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                update_log.Error("Ошибка при обновлении файла конфигурации систем: " + e.Message);
                throw;
            }
        }

        public MS_Info this[MS_ID ID] => _MSInfo.GetValue(ID);

        /// <summary>
        /// Two elements with equal MS_ID keys make ToDictionary throw, so the source must not
        /// repeat an (id, N) pair.
        /// </summary>
        public MS_Base(XContainer Source) => _MSInfo = Source.Descendants("listOfMS")
                 .Select(node => new MS_Info(node))
                 .ToDictionary(ms => ms.ID);

        /// <summary>
        /// Deep copy: each MS_Info is cloned, so changes to the copy do not reach this base.
        /// </summary>
        private MS_Base(MS_Base source) => _MSInfo = source._MSInfo
            .ToDictionary(v => v.Key, v => v.Value.Clone());

        /// <summary>
        /// Clears only the registered faults; the fault catalogue and FIM data stay.
        /// </summary>
        public void ClearFaults() => _MSInfo.ForEach(ms_key =>
        {
            ms_key.Value.RegistredFaults.Clear();
        });

        public IEnumerator<MS_Info> GetEnumerator() => _MSInfo.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public MS_Base Clone() => new MS_Base(this);
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Expects root children carrying id (hex), n (decimal) and fim_code, with one child per
        /// fault. Children with no sub-elements are skipped, and MS IDs that are not in the base
        /// are ignored. For example, id="1A" n="2" looks up MS_ID(26, 2).
        /// </summary>
        public void SetFIMs(XDocument fims, Action<double> SetProgress = null)
        {
            if (fims == null) return;
            // Materialised with ToArray so that Count and the later loop do not re-run the filter.
            var SS = fims.Root?
                .Elements()
                .Where(ss => ss
                    .Elements()
                    .Any())
                .ToArray().AsEnumerable();

            // Zero when the document has no root, in which case SS is null and the loop is
            // skipped.
            var count = SS?.Count() ?? 0;
            if (SetProgress != null)
            {
                var i = 0;
                // The lambda gives i*100/count before incrementing i; with four items it yields 0,
                // 25, 50 and 75.
                SS = SS?.ForAllLazy(x => SetProgress(i++ * 100.0 / count));
            }
            if (SS is not null)
                foreach (var ss in SS)
                {
                    // A missing id, n or fim_code attribute throws NullReferenceException, and
                    // non-numeric text makes int.Parse throw.
                    var ss_id = ss.Attribute("id").Value;
                    var ss_n = ss.Attribute("n").Value;
                    var ms_id = new MS_ID(int.Parse(ss_id, System.Globalization.NumberStyles.AllowHexSpecifier), int.Parse(ss_n));
                    if (_MSInfo.TryGetValue(ms_id, out var ms))
                    {
                        ms.FIMCode = ss.Attribute("fim_code").Value;
                        foreach (var fault_node in ss.Elements())
                        {
                            var fault_id = int.Parse(fault_node.Attribute("id").Value);
                            if (!ms.FaultsDict.TryGetValue(fault_id, out var fault))
                            {
                                // A fault that is in the FIM data but not in the MS table gets a
                                // placeholder entry with class "<class>" and empty origins.
                                fault = new MS_FaultInfo(fault_id, "<class>", "", "", "", "");
                                ms.FaultsDict.Add(fault_id, fault);
                            }

                            // A blank fim element or text attribute keeps the existing value
                            // instead of erasing it.
                            var FIM = fault_node.Element("fim")?.Value;
                            if (!string.IsNullOrWhiteSpace(FIM))
                                fault.FIM = FIM;
                            var trouble_shooting = fault_node.Attribute("text")?.Value;
                            if (!trouble_shooting.IsNullOrWhiteSpace())
                                fault.TroubleShutingText = trouble_shooting;
                        }
                    }
                }
        }
    }
}
