using BSTO.Domain.Filter.Base;
using MathCore.EF7.Enities.Base;
using System.Collections.Generic;
using System.Xml.Serialization;

using Newtonsoft.Json;

using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace BSTO.Domain.Filter
{
    /// <summary>Фильтр заданий на обработку</summary>
    public class TaskFilter : Entity
    {
        /// <summary>Расширение файла с моделью фильра</summary>
        [NotMapped, JsonIgnore, XmlIgnore] public static readonly String FileExtension = ".TaskFilter";
        /// <summary>Описание</summary>
        public String Description { get; set; }
        /// <summary>Наименование</summary>
        public String Name { get; set; }
        /// <summary>Коллекция фильтров</summary>
        public virtual ICollection<FilterConfigurationModel> Filters { get;set; } = new List<FilterConfigurationModel>();
    }
}
