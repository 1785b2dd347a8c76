using System.Windows;

namespace ReleaseCMS.DEMO.Views.CAS
{
    /// <summary>CAS search settings (<see cref="ViewModels.CAS.CasFilterSettings"/>), shown as a dialog</summary>
    public partial class CasFilterSettingWindow : Window
    {
        public CasFilterSettingWindow() => InitializeComponent();
    }
}
