/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Checks
{
    public partial class CheckSettingWindow : Window
    {
        public CheckSettingWindow() => InitializeComponent();
    }
}
