/*
 * Main window view model that can be used as a XAML markup extension, and whose only state is the
 * BSTO instance read through Model.
 */
using System.Windows.Markup;

using MathCore.WPF.ViewModels;

using FendeVel.Utilities;

using static ReleaseCMS.DEMO.BSTO;

namespace ReleaseCMS.DEMO.ViewModels
{
    [MarkupExtensionReturnType(typeof(MainWindowViewModel))]
    public class MainWindowViewModel : ViewModel
    {
        public BSTO BSTO => Model;

        public MainWindowViewModel() : base(true) { }
    }
}
