// TEMPORARY probe placeholder so the XAML pass runs; replaced by the real Settings/Resources (do not edit).
namespace ReleaseCMS.DEMO.Properties { public sealed partial class Settings { public static Settings Default {get;} = new(); } public class Resources {} }
