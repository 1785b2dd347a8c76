/*
 * Loads the window's XAML-declared layout; the code-behind holds nothing else.
 */
using System.Windows;

namespace ReleaseCMS.DEMO.Views.Range.Logic
{
    public partial class RangeBlockDataWindow : Window
    {
        public RangeBlockDataWindow() => InitializeComponent();
    }
}
