// Stand-in for UniversalModal.WPF (package not served here): INamedElement, written from the classes of
// ReleaseCMS.DEMO that implement it (RangeAtaLogic, RangeBlock).
namespace UniversalModal.WPF.Interfaces;

/// <summary>An element listed by its name</summary>
public interface INamedElement
{
    string Name { get; }

    /// <summary>Gives the element the new name; true when it took it</summary>
    bool Rename(string NewName);
}
