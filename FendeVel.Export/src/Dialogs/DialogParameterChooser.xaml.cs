/*
 * Window around a parameter chooser shown horizontally for the given container; Select reports the
 * current selection to subscribers and keeps the window open, while Ok confirms and closes it.
 */
using System.Windows;

using FendeVel.ContainerCore;

namespace FendeVel.Export.Dialogs;

public partial class DialogParameterChooser : Window
{
    private readonly ParametersContainer f_DPC;

    #region Свойства

    public delegate void SelectClickedHandler(IEnumerable<Parameter> parameters);
    /// <summary>
    /// Raised by the Select button with the chooser's current selection; it may fire any number of
    /// times before the dialog closes.
    /// </summary>
    public event SelectClickedHandler OnSelectClicked;

    public IEnumerable<Parameter> SelectedParameters => parameterChooser.SelectedParameters;

    #endregion

    public DialogParameterChooser(ParametersContainer dpc)
    {
        f_DPC = dpc;

        InitializeComponent();
        parameterChooser.IsVerticalOriented = false;
        parameterChooser.Initialize(f_DPC);
    }

    private void Button_Select_Click(object sender, RoutedEventArgs e)
    {
        OnSelectClicked?.Invoke(SelectedParameters);
    }

    private void Button_Ok_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
