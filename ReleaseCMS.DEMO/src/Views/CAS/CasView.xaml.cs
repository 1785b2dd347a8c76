using System.Windows;
using System.Windows.Controls;

namespace ReleaseCMS.DEMO.Views.CAS
{
    /// <summary>
    /// Логика взаимодействия для CasView.xaml
    /// </summary>
    public partial class CasView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the control from its markup; named elements exist only after
        /// this call.
        /// </summary>
        public CasView() => InitializeComponent();
    }
}
