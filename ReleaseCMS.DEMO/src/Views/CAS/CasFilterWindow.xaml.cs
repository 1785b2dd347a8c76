using System.Windows;

namespace ReleaseCMS.DEMO.Views.CAS
{
    /// <summary>CAS messages of a <see cref="ViewModels.CAS.CasViewModel"/> in a window of their own</summary>
    public partial class CasFilterWindow : Window
    {
        public CasFilterWindow() => InitializeComponent();
    }
}
