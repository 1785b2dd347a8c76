// Stand-in for MathCore.Hosting.WPF (package not served here): ServiceLocatorHosted, written from its
// caller in ReleaseCMS.DEMO, which derives its service locator from it and adds the members it exposes.
// A plain class, so App.xaml can make one as a resource.
namespace MathCore.Hosting.WPF;

public class ServiceLocatorHosted { }
