using System.Windows.Controls;

namespace ReleaseCMS.DEMO.Views
{
    /// <summary>
    /// The filter-set editor shared by FilterConfigurationWindow and TaskFilterWindow; its
    /// DataContext is a FilterConfigurationWindowViewModel.
    /// </summary>
    public partial class FilterConfigurationView : UserControl
    {
        public FilterConfigurationView() => InitializeComponent();
    }
}
