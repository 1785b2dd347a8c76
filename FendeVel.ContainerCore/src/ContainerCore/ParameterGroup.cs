/*
 * Names a group in Russian or English, chosen by CurrentLanguage, and caches the container's
 * parameters whose GroupID equals this group's index in the container's Groups list. SetContainer
 * stores the container and fills the cache. The cache is an array snapshot, so UpdateParameters
 * must be called again after the container's groups or parameters change.
 */
using System.Xml.Serialization;

namespace FendeVel.ContainerCore
{
    /// <summary>Группа параметров контейнера; её номер - индекс в списке групп контейнера (Parameter.GroupID)</summary>
    public class ParameterGroup
    {
        private ParametersContainer _Container;

        private Parameter[] _Parameters = Array.Empty<Parameter>();

        public string NameRus { get; set; }

        public string NameEng { get; set; }

        [XmlIgnore]
        public string Name => CurrentLanguage.English ? NameEng : NameRus;

        /// <summary>Параметры контейнера, у которых GroupID равен номеру группы</summary>
        [XmlIgnore]
        public IReadOnlyList<Parameter> Parameters => _Parameters;

        public void SetContainer(ParametersContainer Container)
        {
            _Container = Container;
            UpdateParameters();
        }

        public void UpdateParameters()
        {
            // With no container, no Groups list, or a group absent from that list, the index is -1
            // and the cache becomes empty. Example: the third group in Groups has index 2 and
            // collects the parameters with GroupID 2.
            var index = _Container?.Groups?.IndexOf(this) ?? -1;
            _Parameters = index < 0
                ? Array.Empty<Parameter>()
                : _Container.Parameters.Where(p => p.GroupID == index).ToArray();
        }

        public override string ToString() => Name;
    }
}
