using System.Windows;
using System.Windows.Controls;

namespace ReleaseCMS.DEMO.Views.Acars
{
    /// <summary>
    /// Логика взаимодействия для AcarsView.xaml
    /// </summary>
    public partial class AcarsView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first in the constructor, since it creates the elements
        /// declared in the markup.
        /// </summary>
        public AcarsView() => InitializeComponent();
    }
}
