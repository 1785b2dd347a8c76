/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Range
{
    public partial class LogicDataBaseWindow : Window
    {
        public LogicDataBaseWindow() => InitializeComponent();
    }
}
