using System;
using System.Windows;

using ReleaseCMS.DEMO.ViewModels.Filter;

namespace ReleaseCMS.DEMO.Views.Tasks.Filters
{
    public partial class TaskFilterWindow : Window
    {
        public TaskFilterWindow() => InitializeComponent();

        /// <summary>The task filter is written back to its file when the window closes.</summary>
        private void Window_OnClosed(object Sender, EventArgs E) =>
            (DataContext as FilterConfigurationWindowViewModel)?.SaveOnCloseCommand?.Execute(null);
    }
}
