/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Tasks
{
    public partial class TasksDatabaseWindow : Window
    {
        public TasksDatabaseWindow() => InitializeComponent();
    }
}
