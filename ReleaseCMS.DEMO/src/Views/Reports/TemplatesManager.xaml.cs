/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Reports
{
    public partial class TemplatesManager : Window
    {
        public TemplatesManager() => InitializeComponent();
    }
}
