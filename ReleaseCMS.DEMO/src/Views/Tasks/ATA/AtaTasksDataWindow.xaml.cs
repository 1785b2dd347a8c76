/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Tasks.ATA
{
    public partial class AtaTasksDataWindow : Window
    {
        public AtaTasksDataWindow() => InitializeComponent();
    }
}
