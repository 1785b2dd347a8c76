using System.Windows;

namespace ReleaseCMS.DEMO.Views.Fault
{
    /// <summary>Fault search settings (<see cref="ViewModels.Faults.FaultFilterSettings"/>), shown as a dialog</summary>
    public partial class FaultFilterSettingWindow : Window
    {
        public FaultFilterSettingWindow() => InitializeComponent();
    }
}
