using System.Windows.Controls;
using System.Windows.Input;

namespace ReleaseCMS.DEMO.Views.Fault
{
    /// <summary>
    /// Fault list of a <see cref="ViewModels.Faults.FaultsViewModel"/>: search row and fault grid.
    /// </summary>
    public partial class FaultsView : UserControl
    {
        /// <summary>
        /// Raised by a click on a FIM reference of a fault; the sender is the clicked element, whose
        /// DataContext is the <see cref="Classes.FIM_Info"/>.
        /// </summary>
        public event MouseButtonEventHandler FIMSelected;

        public FaultsView() => InitializeComponent();

        private void OnFIM_Selected(object Sender, MouseButtonEventArgs E) => FIMSelected?.Invoke(Sender, E);
    }
}
