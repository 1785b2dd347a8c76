// Stand-in for StyledWindow.WPF (package not served here): ThemeEx, written from its caller in
// ReleaseCMS.DEMO (App.xaml.cs). There is no theme engine here: loading and saving the theme complete
// at once, and the culture choice is announced through ChangeCulture.
namespace StyledWindow.WPF.Commands;

public static class ThemeEx
{
    /// <summary>Raised with the name of the culture chosen (e.g. "en-US")</summary>
    public static event Action<string> ChangeCulture;

    /// <summary>Chooses the culture: raises ChangeCulture with its name</summary>
    public static void SetCulture(string CultureName) => ChangeCulture?.Invoke(CultureName);

    public static Task LoadThemeAsync() => Task.CompletedTask;

    public static Task SaveThemeAsync() => Task.CompletedTask;
}
