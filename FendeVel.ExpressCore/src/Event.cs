using System.Collections.Generic;
using System.Xml.Serialization;
using FendeVel.ContainerCore.Express;
using MathCore.Annotations;

namespace FendeVel.ExpressCore
{
    /// <summary>Событие экспресс-каталога: до трёх алгоритмов (уровней опасности) с латентностями</summary>
    public class Event
    {
        /// <summary>Идентификатор события</summary>
        public int Id { get; set; }

        /// <summary>Идентификатор в строковом виде</summary>
        [XmlIgnore, NotNull]
        public string IdStr => Id.ToString();

        /// <summary>Название события</summary>
        public string Name { get; set; }

        /// <summary>Тип события</summary>
        public EventType Type { get; set; }

        /// <summary>Алгоритм высокого уровня</summary>
        public string Algorithm { get; set; }

        /// <summary>Минимальная длительность (с) события высокого уровня</summary>
        public double Latency { get; set; }

        /// <summary>Алгоритм среднего уровня</summary>
        public string Algorithm2 { get; set; }

        /// <summary>Минимальная длительность (с) события среднего уровня</summary>
        public double Latency2 { get; set; }

        /// <summary>Алгоритм низкого уровня</summary>
        public string Algorithm3 { get; set; }

        /// <summary>Минимальная длительность (с) события низкого уровня</summary>
        public double Latency3 { get; set; }

        /// <summary>Параметры, значения которых выписываются для каждого появления</summary>
        [NotNull, ItemNotNull]
        public List<ParameterToBlank> ParamsToBlank { get; set; } = new List<ParameterToBlank>();

        /// <summary>Скомпилированная функция алгоритма высокого уровня</summary>
        [XmlIgnore] public EventAlgorithmDelegate EventFunction { get; set; }

        /// <summary>Скомпилированная функция алгоритма среднего уровня</summary>
        [XmlIgnore] public EventAlgorithmDelegate EventFunction2 { get; set; }

        /// <summary>Скомпилированная функция алгоритма низкого уровня</summary>
        [XmlIgnore] public EventAlgorithmDelegate EventFunction3 { get; set; }

        /// <summary>Алгоритм события не скомпилирован</summary>
        [XmlIgnore] public bool HasError { get; set; }

        /// <summary>Ошибки компиляции алгоритма события</summary>
        [XmlIgnore] public string ErrorString { get; set; } = string.Empty;

        /// <summary>Найденные появления события</summary>
        [XmlIgnore, NotNull, ItemNotNull]
        public List<EventOccurence> Occurences { get; } = new List<EventOccurence>();

        /// <inheritdoc />
        public override string ToString() => $"[{IdStr}] {Name}";
    }
}
