using System.Windows;
using System.Windows.Controls;

namespace ReleaseCMS.DEMO.Views.CAS
{
    /// <summary>
    /// Логика взаимодействия для CasRangeView.xaml
    /// </summary>
    public partial class CasRangeView : Window
    {
        /// <summary>
        /// InitializeComponent loads the window layout; controls declared in the markup are null
        /// until it runs, so nothing may touch them before this call.
        /// </summary>
        public CasRangeView() => InitializeComponent();
    }
}
