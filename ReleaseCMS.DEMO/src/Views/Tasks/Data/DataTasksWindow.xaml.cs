/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Tasks.Data
{
    public partial class DataTasksWindow : Window
    {
        public DataTasksWindow() => InitializeComponent();
    }
}
