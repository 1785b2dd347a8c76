/*
 * An options panel for derived parameters that wires both algorithm editors to a
 * ParametersContainer. It shows the reset algorithm and its labels only while CheckBoxRDN is
 * checked, and it switches the main algorithm caption to match.
 */
using System.Windows;
using System.Windows.Controls;
using MathCore.Annotations;
using FendeVel.ContainerCore;
using FendeVel.Export.Properties;

namespace FendeVel.Export.Controls;

public partial class ParameterDerivedOptions
{
    public ParameterDerivedOptions() => InitializeComponent();

    public void ConnectWithContainer(ParametersContainer DPC)
    {
        RedinessSetAlgorithm.Container = DPC;
        RedinessResetAlgorithm.Container = DPC;
    }

    private void CheckBoxRDN_Checked(object sender, RoutedEventArgs e) => HandleVisibility();

    private void CheckBoxRDN_Unchecked(object sender, RoutedEventArgs e) => HandleVisibility();

    private void UserControl_DataContextChanged(
        object sender,
        DependencyPropertyChangedEventArgs e
    ) =>
        HandleVisibility();

    /// <summary>
    /// A null (indeterminate) checkbox counts as unchecked, so the reset parts collapse. This runs
    /// on check, uncheck and data context change, so the layout follows a newly bound checkbox
    /// value.
    /// </summary>
    private void HandleVisibility()
    {
        var visibility = CheckBoxRDN.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
        RedinessResetAlgorithm.Visibility = visibility;
        tblockAlgorithmRdnDrop.Visibility = visibility;
        tblockRdnFormTime.Visibility = visibility;
        tblockRdnDropTime.Visibility = visibility;

        tblockAlgorithm.Text = CheckBoxRDN.IsChecked == true
            ? Properties.Resources.BDEditor_Text_AlgorithmRdnForm
            : Properties.Resources.BDEditor_Text_Algorithm;
    }
}
