/*
 * Holds the descriptive attributes of one flight record and keeps them in a side file next to the
 * record's data file at BinFilePath. LoadAttributes swaps the data file's extension and first
 * tries an .xml file read through the XML serializer (which calls ReadXml); if there is none, it
 * tries a tab-separated UTF-16 .txt file; it then always sets BinFilePath and FileName from the
 * given path. SaveAttributes writes the same .xml path through WriteXml. The static
 * DefaultCodeType is shared by all instances and decides whether the airport ID properties read
 * and write the IATA or the ICAO fields. GetValue reads numeric properties by name from a getter
 * table built once by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MathCore;
using MathCore.Annotations;

// ReSharper disable once CheckNamespace
namespace FendeVel.ContainerCore
{
    /// <summary>
    /// Implements IXmlSerializable so the serializer uses the hand-written element layout in
    /// ReadXml/WriteXml, and ICloneable through a copy whose MetaInfo is separate from the
    /// original's.
    /// </summary>
    public class FlightAttributes : IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Built once when the type is initialised and only read afterwards; keys are exact,
        /// case-sensitive property names.
        /// </summary>
        private static readonly Dictionary<string, Func<FlightAttributes, double>> __Properties = CreateProperties();

        /// <summary>
        /// Collects every public instance property typed double or double? and turns its getter
        /// into an open-instance delegate, so a lookup calls the getter directly without reflection
        /// on each call. Properties of other types, such as the strings and the string indexer, are
        /// left out, so GetValue returns NaN for them.
        /// </summary>
        [NotNull] private static Dictionary<string, Func<FlightAttributes, double>> CreateProperties()
        {
            const BindingFlags property_default_flags = BindingFlags.Instance | BindingFlags.Public;

            var ftype = typeof(FlightAttributes);

            var properties_doubles = ftype.GetProperties(property_default_flags)
               .Where(p => p.PropertyType == typeof(double))
               .Select<PropertyInfo, (string name, Func<FlightAttributes, double> getter)>(p => (p.Name, (Func<FlightAttributes, double>)p.GetMethod!.CreateDelegate(typeof(Func<FlightAttributes, double>))));

            var nullable_properties = ftype.GetProperties(property_default_flags)
               .Where(p => p.PropertyType == typeof(double?))
               .Select<PropertyInfo, (string name, Func<FlightAttributes, double> getter)>(p =>
                {
                    // The getter of a double? property is wrapped so a null value reads as 0; for
                    // example, an unset TakeoffTransitionAltitude gives 0 through GetValue, while
                    // an unknown name gives NaN.
                    var getter = (Func<FlightAttributes, double?>)p.GetMethod!.CreateDelegate(typeof(Func<FlightAttributes, double?>));
                    return (p.Name, a => getter(a).GetValueOrDefault());
                });

            return properties_doubles.Concat(nullable_properties)
               .ToDictionary(p => p.name, p => p.getter);
        }

        /// <summary>Получить параметр полёта по имени свойства</summary>
        /// <param name="Attibutes">Данные полёта</param>
        /// <param name="Name">Имя свойства</param>
        /// <returns>Значение свойства атрибутов полёта</returns>
        public static double GetValue(FlightAttributes Attibutes, string Name) => Attibutes is null ? double.NaN
            : __Properties.TryGetValue(Name, out var getter) ? getter(Attibutes)
            : double.NaN;

        /// <summary>
        /// Static, so changing it affects every instance at once; any value other than IATA or ICAO
        /// makes the two airport ID properties throw on get and set.
        /// </summary>
        public static AirportCodeType DefaultCodeType { get; set; }

        /// <summary>Сохранить атрибуты в атрибутный файл</summary>
        /// <returns>Файл с данными атрибутов</returns>
        [CanBeNull]
        public FileInfo SaveAttributes()
        {
            // The attribute file sits beside the data file, for example "D:\f\123.bin" becomes
            // "D:\f\123.xml".
            var attributes_file_path = Path.ChangeExtension(BinFilePath, "xml");
            // Any failure, including a null BinFilePath reaching File.Create, is traced and turned
            // into a null result instead of an exception.
            try
            {
                // File.Create overwrites an existing attribute file completely.
                using (var file = File.Create(attributes_file_path))
                {
                    typeof(FlightAttributes).GetXmlSerializer().Serialize(file, this);
                    return new FileInfo(attributes_file_path);
                }
            }
            catch (Exception error)
            {
                Trace.TraceError("FlightAttributes.SaveAttributes error: {0}", error);
                return null;
            }
        }

        /// <summary>Асинхронно сохранить атрибуты в атрибутный файл</summary>
        /// <param name="Cancel">Маркер отмены операции</param>
        /// <returns>Файл с данными атрибутов</returns>
        [ItemCanBeNull]
        public async Task<FileInfo> SaveAttributesAsync(CancellationToken Cancel = default)
        {
            // The path is built as in SaveAttributes; after the yield, the same blocking write
            // runs, and Cancel is not consulted.
            var attributes_file_path = Path.ChangeExtension(BinFilePath, "xml");
            try
            {
                await Task.Yield().ConfigureAwait(false);
                using (var file = File.Create(attributes_file_path))
                {
                    typeof(FlightAttributes).GetXmlSerializer().Serialize(file, this);
                    return new FileInfo(attributes_file_path);
                }
            }
            catch (Exception error)
            {
                Trace.TraceError("FlightAttributes.SaveAttributes error: {0}", error);
                return null;
            }
        }

        /// <summary>Загрузить данные об атрибутах из атрибутивного Xml - файла</summary>
        /// <param name="file">Атрибутивный Xml - файл</param>
        /// <returns>Атрибуты полёта</returns>
        [NotNull]
        public static FlightAttributes LoadAttributes([NotNull] FileInfo file) => LoadAttributes(file.FullName);

        /// <summary>Загрузить данные об атрибутах из файла</summary>
        /// <param name="FilePath">Путь к файлу атрибутов</param>
        /// <returns>Загруженные атрибуты полета</returns>
        [NotNull]
        public static FlightAttributes LoadAttributes([CanBeNull] string FilePath)
        {
            // This empty instance is the result when FilePath is null or no attribute file exists
            // beside it.
            var attributes = new FlightAttributes();
            if(FilePath is null)
                return attributes;

            // The .xml file takes precedence; the .txt file is only looked at when no .xml file
            // exists.
            var full_attrib_file_path = Path.ChangeExtension(FilePath, "xml");
            if(File.Exists(full_attrib_file_path))
            {
                // A deserialization failure reported as InvalidOperationException is swallowed,
                // leaving the empty instance; other exceptions, such as I/O errors, reach the
                // caller.
                try
                {
                    using (var file = File.OpenText(full_attrib_file_path))
                        attributes = typeof(FlightAttributes).GetXmlSerializer().Deserialize<FlightAttributes>(file);
                }
                catch(InvalidOperationException) { }
                // Set even when deserialization failed, and it overrides any path stored inside
                // the XML.
                attributes.AttributesFilePath = full_attrib_file_path;
            }
            else
            {
                // The .txt path is recorded only when LoadAttributesFromTxt reports success.
                var txt_attrib_file_path = Path.ChangeExtension(FilePath, "txt");
                if(File.Exists(txt_attrib_file_path))
                    if(LoadAttributesFromTxt(attributes, txt_attrib_file_path))
                        attributes.AttributesFilePath = txt_attrib_file_path;
            }

            // Both values are always overwritten from the given path, so whatever the XML held for
            // them is replaced; for example "D:\f\123.bin" gives FileName "123.bin".
            attributes.BinFilePath = FilePath;
            attributes.FileName    = Path.GetFileName(FilePath);
            return attributes;
        }

        /// <summary>Асинхронно загрузить данные об атрибутах из файла</summary>
        /// <param name="FilePath">Путь к файлу атрибутов</param>
        /// <param name="Cancel">Маркер отмены операции</param>
        /// <returns>Задача загрузки атрибутов полёта</returns>
        [NotNull, ItemNotNull]
        public static async Task<FlightAttributes> LoadAttributesAsync([NotNull] string FilePath, CancellationToken Cancel = default) =>
            // ReSharper disable once MethodSupportsCancellation
            await FilePath.Async(LoadAttributes, Cancel).ConfigureAwait(false);

        /// <summary>Асинхронная загрузка данных об атрибутах из файла</summary>
        /// <param name="File">Файл атрибутов</param>
        /// <param name="Cancel">Маркер отмены операции</param>
        /// <returns>Задача загрузки атрибутов</returns>
        [NotNull, ItemNotNull]
        public static async Task<FlightAttributes> LoadAttributesAsync([NotNull] FileInfo File, CancellationToken Cancel = default) =>
            await LoadAttributesAsync(File.FullName, Cancel).ConfigureAwait(false);

        /// <summary>
        /// Every derived path starts from this value: the .xml and .txt attribute files, the
        /// directory properties and FileFullPath.
        /// </summary>
        public string BinFilePath { get; set; }

        /// <summary>Файл данных о полёте</summary>
        [CanBeNull]
        public FileInfo BinFileInfo => !string.IsNullOrWhiteSpace(BinFilePath) ? new FileInfo(BinFilePath) : null;

        /// <summary>Имя директории файла данных полёта</summary>
        [CanBeNull]
        public string FileDirectoryName => Path.GetDirectoryName(BinFilePath);

        /// <summary>Директория фала данных полёта</summary>
        [CanBeNull]
        public DirectoryInfo FileDirectory
        {
            get
            {
                var directotry_file = FileDirectoryName;
                // A null or blank BinFilePath yields a null directory instead of one built from an
                // empty path.
                return !string.IsNullOrWhiteSpace(directotry_file) ? new DirectoryInfo(directotry_file) : null;
            }
        }

        /// <summary>
        /// Filled by LoadAttributes with the attribute file it actually found, .xml or .txt.
        /// </summary>
        public string AttributesFilePath { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// With a null BinFilePath the directory part becomes empty, so the result is just
        /// FileName; a null FileName makes Path.Combine throw.
        /// </summary>
        [NotNull] public string FileFullPath => Path.Combine(FileDirectoryName ?? string.Empty, FileName);

        public string AirplaneID { get; set; }

        public string FlightNo { get; set; }

        /// <summary>
        /// Left null when the date text in the .txt or XML file fails DateTime.TryParse.
        /// </summary>
        [XmlText] public DateTime? FlightDate { get; set; }

        public string Squadron { get; set; }

        public string CommanderID { get; set; }

        public string CoPilotID { get; set; }

        /// <summary>
        /// Has no storage of its own: it forwards to the IATA or ICAO field chosen by
        /// DefaultCodeType, so a value set while the type is ICAO is not seen through this property
        /// after switching to IATA.
        /// </summary>
        public string AirportDepartureID
        {
            get
            {
                switch (DefaultCodeType)
                {
                    case AirportCodeType.IATA: return AirportDepartureIATA;
                    case AirportCodeType.ICAO: return AirportDepartureICAO;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                switch (DefaultCodeType)
                {
                    case AirportCodeType.IATA: AirportDepartureIATA = value; break;
                    case AirportCodeType.ICAO: AirportDepartureICAO = value; break;
                    default:                   throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string AirportDepartureICAO { get; set; }

        public string AirportDepartureIATA { get; set; }

        /// <summary>Идентификатор аэропорта назначения</summary>
        public string AirportDestinationID
        {
            get
            {
                switch (DefaultCodeType)
                {
                    case AirportCodeType.IATA: return AirportDestinationIATA;
                    case AirportCodeType.ICAO: return AirportDestinationICAO;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                switch (DefaultCodeType)
                {
                    case AirportCodeType.IATA: AirportDestinationIATA = value; break;
                    case AirportCodeType.ICAO: AirportDestinationICAO = value; break;
                    default:                   throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string AirportDestinationICAO { get; set; }

        public string AirportDestinationIATA { get; set; }

        /// <summary>
        /// Read from row 13, column 2 of a .txt attribute file, and from its own element in XML.
        /// </summary>
        public double G { get; set; }

        public double Xt { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// A null here does not survive an XML round trip: WriteXml writes an empty element,
        /// ReadXml's TryParse fails on it, and 0 is stored.
        /// </summary>
        public double? TakeoffTransitionAltitude { get; set; }

        public double? TakeoffTransitionLevel { get; set; }

        public double? LandingTransitionAltitude { get; set; }

        public double? LandingTransitionLevel { get; set; }

        public double? TakeoffAirportElevation { get; set; }

        public double? LandingAirportElevation { get; set; }

        public double? LandingRunwayLattitude { get; set; }

        public double? LandingRunwayLongitude { get; set; }

        public string MetarDataTakeoff { get; set; }

        public string MetarDataLanding { get; set; }

        private DictionaryKeySafe<string, string> _MetaInfo;

        /// <summary>
        /// Created empty on first access, so callers never see null; the private setter lets Clone
        /// install its own copy.
        /// </summary>
        [NotNull] public DictionaryKeySafe<string, string> MetaInfo { get => _MetaInfo ?? (_MetaInfo  = new Dictionary<string, string>()); private set => _MetaInfo = value; }

        /// <summary>
        /// Reads and writes go straight to MetaInfo, so this indexer behaves as that dictionary
        /// does for a missing key.
        /// </summary>
        public string this[string MetaInfoKey]
        {
            get => MetaInfo[MetaInfoKey];
            set => MetaInfo[MetaInfoKey] = value;
        }

        /// <summary>Загрузить данные атрибутов из текстового атрибутного файла</summary>
        /// <param name="attrib">Загружаемый объект атрибутов</param>
        /// <param name="file_name">Имя аттрибутного txt - файла</param>
        /// <returns>Результат загрузки</returns>
        private static bool LoadAttributesFromTxt(FlightAttributes attrib, string file_name)
        {
            // Returns false only when the file is absent; a short or malformed file still returns
            // true with empty strings in the fields.
            if(!File.Exists(file_name))
                return false;
            string[] attrlines;
            // The file is read as UTF-16 (Encoding.Unicode); ToArray pulls every line before the
            // reader is disposed, because GetLines is lazy.
            using (var reader = new StreamReader(new FileStream(file_name, FileMode.Open, FileAccess.Read), Encoding.Unicode))
                attrlines = GetLines(reader).ToArray();
            // Rows and columns are 1-based, with tab-separated columns: row 1 holds the date, rows
            // 2 to 5 hold airplane, flight number, commander and co-pilot, and row 6 holds
            // departure and destination in columns 2 and 3, for example "x\tAAA\tBBB".
            attrib.AirplaneID            = GetSubLine(attrlines, 2, 2);
            attrib.CommanderID           = GetSubLine(attrlines, 4, 2);
            attrib.CoPilotID             = GetSubLine(attrlines, 5, 2);
            // Goes through AirportDepartureID, so DefaultCodeType picks the field, and an invalid
            // type throws out of LoadAttributes uncaught.
            attrib.AirportDepartureID    = GetSubLine(attrlines, 6, 2);
            attrib.AirportDestinationID  = GetSubLine(attrlines, 6, 3);
            attrib.FlightNo              = GetSubLine(attrlines, 3, 2);
            // DateTime.TryParse uses the current culture here, unlike the invariant parsing in
            // ReadXml.
            attrib.FlightDate            = DateTime.TryParse(GetSubLine(attrlines, 1, 2), out var date) ? date : default(DateTime?);
            var g                        = GetSubLine(attrlines, 13, 2);
            attrib.G                     = SafeConverter.ToDoubleSafe(g);
            var xt                       = GetSubLine(attrlines, 14, 2);
            attrib.Xt                    = SafeConverter.ToDoubleSafe(xt);
            return true;
        }

        /// <summary>
        /// Yields lines lazily, so the result must be consumed while the reader is still open.
        /// </summary>
        [NotNull, ItemCanBeNull] private static IEnumerable<string> GetLines([NotNull] StreamReader reader)
        {
            while(!reader.EndOfStream)
                yield return reader.ReadLine();
        }

        /// <summary>
        /// Returns "" for any row or column outside the 1-based range; for example, with 14 lines,
        /// row 15 or column 0 gives "".
        /// </summary>
        [NotNull] private static string GetSubLine([NotNull] string[] AttrLines, int substring, int position)
        {
            if(substring > AttrLines.Length || substring < 1)
                return "";
            var sublines = AttrLines[substring - 1].Split('\t');
            return position <= sublines.Length && position >= 1
                ? sublines[position - 1]
                : "";
        }

        /// <summary>
        /// The loaded result is copied field by field into this instance.
        /// </summary>
        public void Reload()
        {
            // The loaded copy comes from the same BinFilePath, so that path is kept; if no
            // attribute file exists, every other field returns to its default.
            var loaded = LoadAttributes(BinFilePath);
            // Copying every instance field, private backing fields included, replaces all property
            // values, and this instance takes over the loaded MetaInfo object; the static
            // DefaultCodeType is not touched.
            foreach (var field in typeof(FlightAttributes).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(this, field.GetValue(loaded));
        }

        #region Implementation of IClonable

            /// <summary>Клонировать объект с копированием данных всех свойств</summary>
            /// <returns>Точная копия объекта</returns>
            object ICloneable.Clone() => Clone();

            /// <summary>Клонировать объект с копированием данных всех свойств</summary>
            /// <returns>Точная копия объекта</returns>
            [NotNull]
            public FlightAttributes Clone()
            {
                // MemberwiseClone copies strings and nullable numbers as they are; only MetaInfo
                // needs a fresh dictionary so edits to the clone's entries do not reach the
                // original.
                var clone = (FlightAttributes)MemberwiseClone();
                clone.MetaInfo = MetaInfo.ToDictionary(info => info.Key, info => info.Value);
                return clone;
            }

        #endregion

        #region Implementation of IXmlSerializable

        /// <summary>
        /// No schema is supplied; the element layout is defined by ReadXml and WriteXml alone.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Loads the whole current element into memory and reads fields from its children; an
            // empty document raises FormatException.
            var xml = XDocument.Load(reader).Root;
            if(xml is null)
                throw new System.FormatException();
            BinFilePath     = xml.GetXPathValue("BinFilePath");
            AttributesFilePath           = xml.GetXPathValue(nameof(AttributesFilePath));
            FileName        = xml.GetXPathValue("FileName");
            AirplaneID      = xml.GetXPathValue(nameof(AirplaneID));
            FlightNo        = xml.GetXPathValue(nameof(FlightNo));
            Squadron        = xml.GetXPathValue(nameof(Squadron));
            CommanderID     = xml.GetXPathValue(nameof(CommanderID));
            CoPilotID       = xml.GetXPathValue(nameof(CoPilotID));
            FlightDate      = DateTime.TryParse(xml.GetXPathValue(nameof(FlightDate)), out var date_time) ? date_time : default(DateTime?);
            // The generic ID is read before the dedicated ICAO/IATA elements, so those elements
            // overwrite whatever the ID setter stored; this line also throws for an invalid
            // DefaultCodeType.
            AirportDepartureID         = xml.GetXPathValue(nameof(AirportDepartureID));
            AirportDepartureICAO         = xml.GetXPathValue(nameof(AirportDepartureICAO));
            AirportDepartureIATA         = xml.GetXPathValue(nameof(AirportDepartureIATA));
            AirportDestinationID        = xml.GetXPathValue(nameof(AirportDestinationID));
            AirportDestinationICAO       = xml.GetXPathValue(nameof(AirportDestinationICAO));
            AirportDestinationIATA       = xml.GetXPathValue(nameof(AirportDestinationIATA));
            // G and Xt use double.Parse, so unlike the nullable fields a missing or non-numeric
            // value raises an exception instead of storing 0.
            G               = double.Parse(xml.GetXPathValue(nameof(G)), NumberFormatInfo.InvariantInfo);
            Xt              = double.Parse(xml.GetXPathValue(nameof(Xt)), NumberFormatInfo.InvariantInfo);
            Comment         = xml.GetXPathValue(nameof(Comment));
            // These four, like the elevation and runway fields, parse with the invariant culture;
            // a failed parse stores 0, not null.
            TakeoffTransitionAltitude = double.TryParse(xml.GetXPathValue(nameof(TakeoffTransitionAltitude)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tta) ? tta : 0;
            TakeoffTransitionLevel = double.TryParse(xml.GetXPathValue(nameof(TakeoffTransitionLevel)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tlv) ? tlv : 0;
            LandingTransitionAltitude  = double.TryParse(xml.GetXPathValue(nameof(LandingTransitionAltitude)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var vta) ? vta : 0;
            LandingTransitionLevel     = double.TryParse(xml.GetXPathValue(nameof(LandingTransitionLevel)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var vtl) ? vtl : 0;
            TakeoffAirportElevation      = double.TryParse(xml.GetXPathValue(nameof(TakeoffAirportElevation)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tst) ? tst : 0;
            LandingAirportElevation      = double.TryParse(xml.GetXPathValue(nameof(LandingAirportElevation)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tsv) ? tsv : 0;
            LandingRunwayLattitude        = double.TryParse(xml.GetXPathValue(nameof(LandingRunwayLattitude)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tLM) ? tLM : 0;
            LandingRunwayLongitude       = double.TryParse(xml.GetXPathValue(nameof(LandingRunwayLongitude)), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var tLD) ? tLD : 0;
            // Both METAR texts come from children of a single METAR element, matching the nesting
            // WriteXml produces.
            MetarDataTakeoff     = xml.GetXPathValue("METAR/Takeoff");
            MetarDataLanding     = xml.GetXPathValue("METAR/Landing");
            // Clearing first means reading into an instance that already has entries keeps none of
            // the old keys.
            MetaInfo.Clear();
            var menta_info_xml_node = xml.Element(nameof(MetaInfo));
            if(menta_info_xml_node is null)
                return;
            // Reading stops at the first info element without a key attribute, so later entries
            // are not loaded.
            foreach (var info_node in menta_info_xml_node.Elements())
            {
                var key = info_node.Attribute("key")?.Value;
                if(key is null)
                    return;
                // A missing value attribute stores null, which matches WriteXml leaving that
                // attribute out for null values.
                MetaInfo[key] = info_node.Attribute("value")?.Value;
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // The tree is built under a root named after the class, but only its children are
            // written, because the serializer writes the enclosing element itself. Reading
            // AirportDepartureID and AirportDestinationID here throws for an invalid
            // DefaultCodeType, which SaveAttributes then reports as a null result.
            var xml = new XElement(typeof(FlightAttributes).Name,
                new XElement(nameof(BinFilePath), BinFilePath),
                new XElement(nameof(AttributesFilePath), AttributesFilePath),
                new XElement(nameof(FileName), FileName),
                new XElement(nameof(AirplaneID), AirplaneID),
                new XElement(nameof(FlightNo), FlightNo),
                new XElement(nameof(FlightDate), FlightDate),
                new XElement(nameof(Squadron), Squadron),
                new XElement(nameof(CommanderID), CommanderID),
                new XElement(nameof(CoPilotID), CoPilotID),
                new XElement(nameof(AirportDepartureID), AirportDepartureID),
                new XElement(nameof(AirportDepartureICAO), AirportDepartureICAO),
                new XElement(nameof(AirportDepartureIATA), AirportDepartureIATA),
                new XElement(nameof(AirportDestinationID), AirportDestinationID),
                new XElement(nameof(AirportDestinationICAO), AirportDestinationICAO),
                new XElement(nameof(AirportDestinationIATA), AirportDestinationIATA),
                new XElement(nameof(G), G),
                new XElement(nameof(Xt), Xt),
                new XElement(nameof(Comment), Comment),
                new XElement(nameof(TakeoffTransitionAltitude), TakeoffTransitionAltitude),
                new XElement(nameof(TakeoffTransitionLevel), TakeoffTransitionLevel),
                new XElement(nameof(LandingTransitionAltitude), LandingTransitionAltitude),
                new XElement(nameof(LandingTransitionLevel), LandingTransitionLevel),
                new XElement(nameof(TakeoffAirportElevation), TakeoffAirportElevation),
                new XElement(nameof(LandingAirportElevation), LandingAirportElevation),
                new XElement(nameof(LandingRunwayLattitude), LandingRunwayLattitude),
                new XElement(nameof(LandingRunwayLongitude), LandingRunwayLongitude),
                new XElement("METAR",
                    new XElement("Takeoff", MetarDataTakeoff), 
                    new XElement("Landing", MetarDataLanding) 
                ),
                new XElement(nameof(MetaInfo), MetaInfo.Select(info => new XElement("info", new XAttribute("key", info.Key), info.Value is null ? null : new XAttribute("value", info.Value))))
            );
            // Each child is written in the order built above, which is the order ReadXml expects
            // in its layout.
            foreach (var node in xml.Elements())
                node.WriteTo(writer);
        }

        #endregion

    }
}
