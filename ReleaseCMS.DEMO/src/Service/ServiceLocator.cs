/*
 * Resolves the main window view model from the application's service container each time the
 * property is read.
 */
using Microsoft.Extensions.DependencyInjection;
using ReleaseCMS.DEMO.ViewModels;

namespace ReleaseCMS.DEMO.Service;

public class ServiceLocator : MathCore.Hosting.WPF.ServiceLocatorHosted
{
    public MainWindowViewModel MainModel => App.Services.GetRequiredService<MainWindowViewModel>();
}
