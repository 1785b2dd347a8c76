// Stand-in for MathCore.EF7 (package not served here): IPage<T>, written from its caller in
// ReleaseCMS.DEMO, which registers it in its services; no member of it is called.
namespace MathCore.EF7.Interfaces.Repositories;

/// <summary>A page of items of type T</summary>
public interface IPage<T> { }
