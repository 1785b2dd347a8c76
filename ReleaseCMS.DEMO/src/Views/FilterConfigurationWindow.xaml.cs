using System;
using System.Windows;

using ReleaseCMS.DEMO.ViewModels.Filter;

namespace ReleaseCMS.DEMO.Views
{
    public partial class FilterConfigurationWindow : Window
    {
        public FilterConfigurationWindow() => InitializeComponent();

        /// <summary>The filters are written back to their file when the window closes.</summary>
        private void Window_OnClosed(object Sender, EventArgs E) =>
            (DataContext as FilterConfigurationWindowViewModel)?.SaveOnCloseCommand?.Execute(null);
    }
}
