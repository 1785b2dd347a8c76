using System.ComponentModel;
using System.Windows;

using ReleaseCMS.DEMO.ViewModels.Range;

namespace ReleaseCMS.DEMO.Views.Range
{
    public partial class PracticsView : Window
    {
        public PracticsView() => InitializeComponent();

        /// <summary>Closing goes to the view model, which may ask to save and may cancel the close.</summary>
        private void Window_OnClosing(object Sender, CancelEventArgs E) =>
            (DataContext as RangePracticsViewModel)?.CheckChangesAndCloseCommand?.Execute(E);

        private void CancelButton_OnClick(object Sender, RoutedEventArgs E) => Close();
    }
}
