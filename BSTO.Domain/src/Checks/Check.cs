/*
 * Stores a named check as an entity holding a collection of task filters; the static FileExtension
 * is kept out of the database, JSON and XML.
 */
using BSTO.Domain.Filter;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using Entity = MathCore.EF7.Enities.Base.Entity;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace BSTO.Domain.Checks;

[Serializable]
public class Check : Entity
{
    public string Name { get; set; }

    [NotMapped, JsonIgnore, XmlIgnore] public static readonly string FileExtension = ".check";

    public virtual ICollection<TaskFilter> Tasks { get; set; } = new List<TaskFilter>();

    public Check() { }
}
