/*
 * Adds the main window view model to the service collection as one shared instance and returns the
 * collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ReleaseCMS.DEMO.ViewModels;

namespace ReleaseCMS.DEMO.Service;

public static class LocatorExtension
{
    public static IServiceCollection RegisterViewModels(this IServiceCollection services)
    {
        services.AddSingleton<MainWindowViewModel>();
        return services;
    }
}
