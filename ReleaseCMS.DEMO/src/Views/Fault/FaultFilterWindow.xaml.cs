using System.Windows;

namespace ReleaseCMS.DEMO.Views.Fault
{
    /// <summary>Faults of a <see cref="ViewModels.Faults.FaultsViewModel"/> in a window of their own</summary>
    public partial class FaultFilterWindow : Window
    {
        public FaultFilterWindow() => InitializeComponent();
    }
}
