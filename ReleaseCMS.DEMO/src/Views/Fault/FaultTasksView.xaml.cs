using System.Windows;

namespace ReleaseCMS.DEMO.Views.Fault
{
    /// <summary>Maintenance tasks of one fault (<see cref="Classes.ComplexInfo.FaultComplexInfo"/>)</summary>
    public partial class FaultTasksView : Window
    {
        public FaultTasksView() => InitializeComponent();
    }
}
