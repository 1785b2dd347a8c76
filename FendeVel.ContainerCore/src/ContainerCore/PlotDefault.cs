using System.Xml.Serialization;

namespace FendeVel.ContainerCore
{
    /// <summary>Настройки отображения параметра на графике: цвет и пределы шкалы</summary>
    public class PlotDefault
    {
        public byte Red { get; set; }

        public byte Green { get; set; }

        public byte Blue { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool AutoMin { get; set; } = true;

        public bool AutoMax { get; set; } = true;

        /// <summary>Текстовые обозначения кодированных значений</summary>
        [XmlIgnore]
        public Dictionary<double, string> TextCodedDictionary { get; } = new Dictionary<double, string>();
    }
}
