/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Tasks.Filters
{
    public partial class TaskFiltersWindow : Window
    {
        public TaskFiltersWindow() => InitializeComponent();
    }
}
