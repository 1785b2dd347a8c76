using System.Globalization;

namespace FendeVel.Localization;

/// <summary>The program's culture: changing it raises <see cref="CultureChanging"/> first, so resources can follow, then <see cref="CultureChanged"/>.</summary>
public static class LocalizationManager
{
    public class CultureChangedEventArgs : EventArgs
    {
        public CultureInfo OldCulture { get; }
        public CultureInfo NewCulture { get; }

        public CultureChangedEventArgs(CultureInfo OldCulture, CultureInfo NewCulture)
        {
            this.OldCulture = OldCulture;
            this.NewCulture = NewCulture;
        }
    }

    public static event EventHandler<CultureChangedEventArgs> CultureChanging;

    public static event EventHandler<CultureChangedEventArgs> CultureChanged;

    /// <summary>Sets the culture and UI culture of the calling thread and of threads started later.</summary>
    public static void ChangeCulture(CultureInfo Culture)
    {
        var args = new CultureChangedEventArgs(CultureInfo.CurrentUICulture, Culture);
        CultureChanging?.Invoke(null, args);

        CultureInfo.DefaultThreadCurrentCulture = Culture;
        CultureInfo.DefaultThreadCurrentUICulture = Culture;
        CultureInfo.CurrentCulture = Culture;
        CultureInfo.CurrentUICulture = Culture;

        CultureChanged?.Invoke(null, args);
    }
}
