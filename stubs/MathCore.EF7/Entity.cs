// Stand-in for MathCore.EF7's entity base class (package not served here): the Id that the domain
// classes of BSTO.Domain derive.
namespace MathCore.EF7.Enities.Base;

/// <summary>Base of a stored entity: its key</summary>
public abstract class Entity
{
    public int Id { get; set; }
}
