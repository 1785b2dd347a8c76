using MathCore.EF7.Interfaces.Repositories;

namespace ReleaseCMS.DEMO.Entities;

/// <summary>A page of items of a repository; registered for IPage&lt;T&gt;, which nothing reads yet.</summary>
public class PageItems<T> : IPage<T> { }
