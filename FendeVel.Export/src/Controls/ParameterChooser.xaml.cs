/*
 * A WPF control for choosing parameters from a ParametersContainer, shown as a group tree beside a
 * filtered parameter list. Initialize must run before anything else, since every list-building
 * method reads the container it stores. The group tree selection, the type checkboxes and the
 * search box all rebuild one observable collection that the list view shows. Selecting a single
 * parameter updates SelectedParameter, which raises a bubbling routed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MathCore.Annotations;
using FendeVel.ContainerCore;

namespace FendeVel.Export.Controls;

public partial class ParameterChooser
{
    #region Data

    /// <summary>
    /// Set only by Initialize; the Form methods dereference it, so they fail if called before
    /// Initialize.
    /// </summary>
    [NotNull] private ParametersContainer _DPC;
    /// <summary>
    /// The list view's own panel, captured at Initialize and put back when the extended style is
    /// chosen.
    /// </summary>
    private ItemsPanelTemplate _DefaultItemsPanelTemplate;

    #endregion

    #region Dependency properties

    #region SelectedParameter : Parameter __Выбранный параметр

    [NotNull] public static readonly RoutedEvent SelectedParameterChangedEvent =
        EventManager.RegisterRoutedEvent(
            "SelectedParameterChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(ParameterChooser));

    [CanBeNull]
    public Parameter SelectedParameter
    {
        get => (Parameter)GetValue(SelectedParameterProperty);
        set => SetValue(SelectedParameterProperty, value);
    }

    /// <summary>
    /// The change callback writes the new value back and raises SelectedParameterChanged, so
    /// handlers of that routed event hear each change.
    /// </summary>
    [NotNull] public static readonly DependencyProperty SelectedParameterProperty =
        DependencyProperty.Register(
            nameof(SelectedParameter), typeof(Parameter),
            typeof(ParameterChooser),
            new(
                (s, e) =>
                {
                    ((ParameterChooser)s).SelectedParameter = (Parameter)e.NewValue;
                    ((ParameterChooser)s).RaiseEvent(new(SelectedParameterChangedEvent));
                }));

    #endregion

    #region IsVerticalOriented : bool __Вертикальная ориентация

    [NotNull] public static readonly DependencyProperty IsVerticalOrientedProperty =
        DependencyProperty.Register(
            nameof(IsVerticalOriented), typeof(bool),
            typeof(ParameterChooser),
            new(false,
                (s, e) =>
                {
                    var d = (ParameterChooser)s;

                    var val = (bool)e.NewValue;

                    d.IsVerticalOriented = val;
                    // Vertical layout stacks groups in row 0 and parameters in row 2, each
                    // spanning three columns, and swaps which splitter is visible.
                    if (val)
                    {
                        Grid.SetColumn(d.gbGroups, 0);
                        Grid.SetColumn(d.gbParameters, 0);
                        Grid.SetRow(d.gbGroups, 0);
                        Grid.SetRow(d.gbParameters, 2);
                        Grid.SetColumnSpan(d.gbGroups, 3);
                        Grid.SetColumnSpan(d.gbParameters, 3);
                        Grid.SetRowSpan(d.gbGroups, 1);
                        Grid.SetRowSpan(d.gbParameters, 1);

                        d.gsHorisontal.Visibility = Visibility.Collapsed;
                        d.gsVertical.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Horizontal layout puts groups in column 0 and parameters in column 2,
                        // each spanning three rows.
                        Grid.SetColumn(d.gbGroups, 0);
                        Grid.SetColumn(d.gbParameters, 2);
                        Grid.SetRow(d.gbGroups, 0);
                        Grid.SetRow(d.gbParameters, 0);
                        Grid.SetRowSpan(d.gbGroups, 3);
                        Grid.SetRowSpan(d.gbParameters, 3);
                        Grid.SetColumnSpan(d.gbGroups, 1);
                        Grid.SetColumnSpan(d.gbParameters, 1);

                        d.gsHorisontal.Visibility = Visibility.Visible;
                        d.gsVertical.Visibility = Visibility.Collapsed;
                    }
                }));

    public bool IsVerticalOriented
    {
        get => (bool)GetValue(IsVerticalOrientedProperty);
        set => SetValue(IsVerticalOrientedProperty, value);
    }

    #endregion

    #endregion

    public event RoutedEventHandler SelectedParameterChanged
    {
        add => AddHandler(SelectedParameterChangedEvent, value);
        remove => RemoveHandler(SelectedParameterChangedEvent, value);
    }

    /// <summary>
    /// A new list of the items currently selected in the list view, built on each read.
    /// </summary>
    [NotNull, ItemNotNull]
    public List<Parameter> SelectedParameters =>
        lvParametersAvaliable.SelectedItems.Cast<Parameter>().ToList();

    [CanBeNull] private string SearchString { get; set; }

    [NotNull, ItemNotNull]
    private readonly System.Collections.ObjectModel.ObservableCollection<Parameter>
        _ParametersAvailable = new();

    /// <summary>
    /// -1 means no group filter; otherwise it holds the selected group's index in the container's
    /// Groups, compared with each parameter's GroupID.
    /// </summary>
    private int _SelectedGroupID = -1;

    public ParameterChooser() => InitializeComponent();


    /// <summary>
    /// A parameter is kept when its group matches and no filter rejects it. A type or AUX filter
    /// hides items only when its checkbox is plainly unchecked, so an indeterminate checkbox hides
    /// nothing.
    /// </summary>
    public void FormParametersAvaliableListview()
    {
        _ParametersAvailable.Clear();

        foreach (var p in _DPC.Parameters)
        {
            var IsCorrect = _SelectedGroupID == -1 || p.GroupID == _SelectedGroupID;

            if (ShowBinary.IsChecked == false && p.Type == ParameterType.Binary) IsCorrect = false;
            if (ShowDiscrete.IsChecked == false && p.Type == ParameterType.Discrete) IsCorrect = false;
            if (ShowAUX.IsChecked == false && p.IsAUX) IsCorrect = false;

            // The search is a case-insensitive substring test on name or comment; for example,
            // "alt" keeps a parameter named "ALT_1".
            if (!string.IsNullOrEmpty(SearchString))
            {
                var s = SearchString.ToLower();
                var name = p.Name.ToLower();
                if (p.Comment.ToLower().IndexOf(s, StringComparison.Ordinal) == -1
                    && name.IndexOf(s, StringComparison.Ordinal) == -1)
                    IsCorrect = false;
            }

            if (IsCorrect)
                _ParametersAvailable.Add(p);
        }

        // Scrolls back to the top after each rebuild, so the first matching item is in view.
        if (lvParametersAvaliable.Items.Count > 0)
            lvParametersAvaliable.ScrollIntoView(lvParametersAvaliable.Items[0]);
    }

    /// <summary>
    /// Each call appends another root item, so calling it twice shows the container twice.
    /// </summary>
    public void FormGroupsListView()
    {
        var items = tvGroups.Items;

        // The header falls back to the database file name when the container name is empty.
        var root_item = new TreeViewItem
        {
            Header = _DPC.Name != string.Empty ? _DPC.Name : _DPC.DatabaseFileName,
            ItemTemplate = tvGroups.ItemTemplate,
            IsExpanded = true
        };
        // Groups without parameters are left out of the tree.
        root_item.SetBinding(ItemsControl.ItemsSourceProperty,
            new System.Windows.Data.Binding(nameof(_DPC.Groups)) { Source = _DPC, Converter = new Converters.ParameterGroupWithParameters() });

        items.Add(root_item);
    }

    private void tvGroups_SelectedItemChanged(object sender,
        RoutedPropertyChangedEventArgs<object> e)
    {
        // Selecting the root item yields a TreeViewItem rather than a ParameterGroup, which clears
        // the group filter to -1.
        _SelectedGroupID = tvGroups.SelectedItem is ParameterGroup pg
            ? _DPC.Groups.IndexOf(pg)
            : -1;
        FormParametersAvaliableListview();
    }

    private void ShowCheckbox_Checked(object sender, RoutedEventArgs e) =>
        FormParametersAvaliableListview();

    private void ExtendedRadioButton_Checked(object sender, RoutedEventArgs e) =>
        SetlvParametersAvaliabelStyle(true);

    private void BriefRadioButton_Checked(object sender, RoutedEventArgs e) =>
        SetlvParametersAvaliabelStyle(false);

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SearchString = tbSearch.Text;
        FormParametersAvaliableListview();
    }

    /// <summary>
    /// The default panel is saved before the style radio button is set, since the extended style
    /// puts that saved panel back. ItemsSource is bound last, and because the collection is
    /// observable, later rebuilds still show.
    /// </summary>
    public void Initialize([NotNull] ParametersContainer DPC)
    {
        _DPC = DPC;

        _DefaultItemsPanelTemplate = lvParametersAvaliable.ItemsPanel;

        rbExtended.IsChecked = true;

        FormGroupsListView();
        FormParametersAvaliableListview();

        lvParametersAvaliable.ItemsSource = _ParametersAvailable;
    }

    /// <summary>
    /// Extended shows a grid of names and comments in the saved default panel; brief shows the
    /// names alone, wrapped in columns.
    /// </summary>
    private void SetlvParametersAvaliabelStyle(bool extended)
    {
        if (extended)
        {
            var grid = new GridView();
            grid.Columns.Add(new() { Header = "Name", DisplayMemberBinding = new System.Windows.Data.Binding(nameof(Parameter.Name)) });
            grid.Columns.Add(new() { Header = "Comment", DisplayMemberBinding = new System.Windows.Data.Binding(nameof(Parameter.Comment)) });
            lvParametersAvaliable.DisplayMemberPath = null;
            lvParametersAvaliable.ItemsPanel = _DefaultItemsPanelTemplate;
            lvParametersAvaliable.View = grid;
        }
        else
        {
            // Brief style drops the grid view and lays out the names in a vertical wrap panel,
            // which fills them column by column.
            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Vertical);
            lvParametersAvaliable.View = null;
            lvParametersAvaliable.ItemsPanel = new(panel);
            lvParametersAvaliable.DisplayMemberPath = nameof(Parameter.Name);
        }
    }

    private void lvParametersAvaliable_SelectionChanged(object sender,
        SelectionChangedEventArgs e)
    {
        // Only a change that adds exactly one item updates SelectedParameter; adding several at
        // once leaves it unchanged.
        if (e.AddedItems is { Count: 1 })
            SelectedParameter = (Parameter)e.AddedItems[0];
    }
}
