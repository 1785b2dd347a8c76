/*
 * Editor control for typing formulas with a completion popup. A list of parameter names from the
 * bound ParametersContainer, followed by fixed Math member names, is rebuilt whenever Container
 * changes. Each text change filters that list by the word left of the caret and shows the matches
 * in a popup placed at the caret. The preview key handler and the list's own key handler decide
 * when the popup opens, closes or takes focus, and choosing an entry replaces the typed word with
 * the full name. A context menu is rebuilt on each opening with clipboard commands and one submenu
 * per group, whose parameter entries insert their name at the caret.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MathCore.Annotations;
using FendeVel.ContainerCore;

namespace FendeVel.Export.Controls;


public partial class IntelliSenseTextBox
{
    #region DependencyProperty

    /// <summary>
    /// Assigning Container rebuilds the completion list right away from the new value through
    /// RefreshItems.
    /// </summary>
    public static readonly DependencyProperty ContainerProperty =
        DependencyProperty.Register(nameof(Container), typeof(ParametersContainer), typeof(IntelliSenseTextBox),
            new PropertyMetadata(default(ParametersContainer),
                (d, e) => ((IntelliSenseTextBox)d).RefreshItems(e.NewValue as ParametersContainer))
        );

    public ParametersContainer Container
    {
        get => (ParametersContainer)GetValue(ContainerProperty);
        set => SetValue(ContainerProperty, value);
    }

    #endregion

    /// <summary>
    /// Full completion source; the popup shows either this collection (after Ctrl+Space) or a
    /// filtered array made from it.
    /// </summary>
    private readonly ObservableCollection<string> _Items = new();

    /// <summary>
    /// Characters that end a word for LastCodeWord; '.' is among them, so after "Math." the current
    /// word starts again from empty.
    /// </summary>
    [NotNull]
    private readonly char[] _Separators = { ' ', ',', '.', '+', '-', '/', '*', '(', ')', '[', ']', '{', '}', '\n' };

    public IntelliSenseTextBox()
    {
        InitializeComponent();

        MethodsList.ItemsSource = _Items;

        AcceptsReturn = true;
        AcceptsTab = true;

        // The control starts with no menu; the opening handler builds a new one each time, so the
        // groups and parameters shown match the current Container.
        ContextMenu = null;
    }

    /// <summary>
    /// Rebuilds the menu from scratch: Cut, Copy, Paste and a separator, then one submenu per
    /// group; without a Container only the clipboard entries remain.
    /// </summary>
    private void IntellisenseTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        ContextMenu = new ContextMenu();
        ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Cut });
        ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy });
        ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Paste });
        ContextMenu.Items.Add(new Separator());

        var dpc = Container;
        if (dpc is null)
        {
            return;
        }

        for (var i = 0; i < dpc?.Groups?.Count; i++)
        {
            var group_node = new MenuItem { Header = dpc.Groups[i].Name };
            foreach (var param in dpc.Parameters)
            {
                // A parameter lands under group i when its GroupID equals that group's index in
                // Groups; a parameter whose GroupID matches no index appears in no submenu.
                if (param.GroupID == i)
                {
                    var node = new MenuItem { Header = param.Name };
                    node.Click += ParameterMenu_Click;
                    group_node.Items.Add(node);
                }
            }

            ContextMenu.Items.Add(group_node);
        }
    }

    /// <summary>
    /// Clears and refills _Items with parameter names in container order, then the fixed Math
    /// names; a null argument falls back to the current Container, and with neither only the Math
    /// names remain.
    /// </summary>
    private void RefreshItems([CanBeNull] ParametersContainer dpc = null)
    {
        _Items.Clear();

        if (dpc is null)
        {
            dpc = Container;
        }

        if (dpc is { })
        {
            foreach (var param in dpc.Parameters.Select(p => p.Name))
            {
                _Items.Add(param);
            }
        }

        _Items.Add("Math.Abs");
        _Items.Add("Math.Cos");
        _Items.Add("Math.Log");
        _Items.Add("Math.Log10");
        _Items.Add("Math.Max");
        _Items.Add("Math.Min");
        _Items.Add("Math.PI");
        _Items.Add("Math.Pow");
        _Items.Add("Math.Sin");
        _Items.Add("Math.Sign");
        _Items.Add("Math.Sqrt");
        _Items.Add("Math.Tan");
    }

    private void ParameterMenu_Click([NotNull] object sender, [CanBeNull] RoutedEventArgs e)
    {
        // The menu item's header is the parameter name, so a click inserts that name at the caret.
        AddTextToCode((string)((MenuItem)sender).Header);
    }

    /// <summary>
    /// Narrows the popup to items that start with the word before the caret, ignoring case; for the
    /// text "2*(Spe" the word is "Spe", so a parameter "Speed" matches. An empty word clears the
    /// list, which makes ShowPopupIntellisense close the popup.
    /// </summary>
    private void FilterMethods()
    {
        var last_word = LastCodeWord;

        if (string.IsNullOrEmpty(last_word))
        {
            MethodsList.ItemsSource = null;
            return;
        }

        var filtered_methods = _Items.Where(method => method.StartsWith(last_word, true, null)).ToArray();
        MethodsList.ItemsSource = filtered_methods;

        if (filtered_methods.Length == 1)
        {
            // Был найден ровно один метод. Если это полное совпадение - то не показываем список методов вообще
            if (string.Compare(filtered_methods[0], last_word, StringComparison.Ordinal) == 0)
            {
                MethodsList.ItemsSource = null;
            }
        }
    }

    [NotNull]
    private string LastCodeWord
    {
        get
        {
            // Only text up to the caret counts; Split always yields at least one element, so the
            // result is never null, and it is empty when the caret follows a separator or sits at
            // position 0.
            var code = CodeTextBox.Text[..CodeTextBox.CaretIndex];
            return code.Split(_Separators).LastOrDefault();
        }
    }

    /// <summary>
    /// Deletes the word just before the caret and moves the caret to where that word began: with
    /// the caret at 6 in "2*(Spe", three characters are removed from index 3, leaving "2*(" with
    /// the caret at 3.
    /// </summary>
    private void RemoveLastCodeWord()
    {
        var caret = CodeTextBox.CaretIndex;
        var last_word = LastCodeWord;

        if (string.IsNullOrEmpty(last_word))
        {
            return;
        }

        CodeTextBox.Text = CodeTextBox.Text.Remove(caret - last_word.Length, last_word.Length);
        CodeTextBox.CaretIndex = caret - last_word.Length;
    }

    /// <summary>
    /// Moves keyboard focus onto the list's first entry so that arrow keys then navigate the list;
    /// if no container has been generated for that item yet, only the selection changes.
    /// </summary>
    private void SelectFirstMethod()
    {
        if (MethodsList.Items.Count <= 0)
        {
            return;
        }

        MethodsList.SelectedIndex = 0;

        if (MethodsList.SelectedIndex < 0)
        {
            return;
        }

        if (MethodsList.ItemContainerGenerator.ContainerFromIndex(MethodsList.SelectedIndex) is ListBoxItem
                item)
        {
            item.Focus();
        }
    }

    private void HidePopupIntellisense()
    {
        IntellisensePopUp.IsOpen = false;
        CodeTextBox.Focus();
    }

    /// <summary>
    /// Filter is false when the caller has already set ItemsSource, as Ctrl+Space does with the
    /// full list; the popup is anchored to the caret's character rectangle and its first entry is
    /// preselected, so Enter or Tab can accept it directly.
    /// </summary>
    private void ShowPopupIntellisense(bool Filter)
    {
        if (Filter)
        {
            FilterMethods();
        }

        if (MethodsList.Items.Count <= 0)
        {
            IntellisensePopUp.IsOpen = false;
            return;
        }

        IntellisensePopUp.PlacementTarget = CodeTextBox;
        IntellisensePopUp.PlacementRectangle = CodeTextBox.GetRectFromCharacterIndex(CodeTextBox.CaretIndex, true);
        IntellisensePopUp.IsOpen = true;
        MethodsList.SelectedIndex = 0;
    }

    private static bool CtrlPressed
        => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

    /// <summary>
    /// Runs before the text box handles the key, so setting Handled stops Ctrl+Space, Escape and,
    /// while the popup is open, Tab, Enter and the paging keys from also editing the text.
    /// </summary>
    private void tbCode_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_Items == null)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Space:
                // A plain space ends the word and closes the popup; Ctrl+Space opens the
                // unfiltered list and is swallowed, so no space is typed.
                if (!CtrlPressed)
                {
                    HidePopupIntellisense();
                }
                else
                {
                    MethodsList.ItemsSource = _Items;
                    ShowPopupIntellisense(false);
                    e.Handled = true;
                }

                break;
            case Key.Tab:
            case Key.Enter: // ENT - выбрали метод\параметр
                // Tab and Enter are consumed only while the popup is open; otherwise they reach
                // the text box and insert a tab or line break.
                if (IntellisensePopUp.IsOpen)
                {
                    OnMethodSelected();
                    e.Handled = true;
                }

                break;
            case Key.Escape:
                HidePopupIntellisense();
                e.Handled = true;
                break;
            case Key.Down: // DWN - если выбор в списке методов, то перейти туда
                if (IntellisensePopUp.IsOpen)
                {
                    SelectFirstMethod();
                    e.Handled = true;
                }

                break;
            case Key.PageDown:
                if (IntellisensePopUp.IsOpen)
                {
                    SelectFirstMethod();
                    // After focus moves to the first item, a new PageDown is fed through the input
                    // manager so that the now-focused list receives it and pages down.
                    var key_event_args = new KeyEventArgs(Keyboard.PrimaryDevice,
                        Keyboard.PrimaryDevice.ActiveSource ?? throw new InvalidOperationException(), 0, Key.PageDown)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };
                    InputManager.Current.ProcessInput(key_event_args);
                    e.Handled = true;
                }

                break;
            case Key.Up:
                HidePopupIntellisense();
                break;
            case Key.Right: // стрелки в пропертях вызывают закрытие списка методов, также и для пустого ввода
                HidePopupIntellisense();
                break;
            case Key.Left:
                HidePopupIntellisense();
                break;
        }
    }

    /// <summary>
    /// Handles keys once focus is inside the list; Tab and Return accept the selection but are not
    /// marked handled.
    /// </summary>
    private void OnMethodsKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Tab:
            case Key.Return:
                OnMethodSelected();
                break;
            case Key.Escape:
                HidePopupIntellisense();
                e.Handled = true;
                break;
        }
    }

    /// <summary>
    /// Closes the popup, takes the selected name, deletes the partial word before the caret and
    /// inserts the name in its place, so "Spe" becomes "Speed" with the caret after it.
    /// </summary>
    private void OnMethodSelected()
    {
        IntellisensePopUp.IsOpen = false;

        var method = MethodsList.SelectedItem.ToString();
        RemoveLastCodeWord();
        AddTextToCode(method);
    }

    /// <summary>
    /// Inserts at the caret and then places the caret after the inserted text; null or empty text
    /// changes nothing.
    /// </summary>
    private void AddTextToCode(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return;
        }

        var caret = CodeTextBox.CaretIndex;
        CodeTextBox.Text = CodeTextBox.Text.Insert(caret, str);
        CodeTextBox.CaretIndex = caret + str.Length;
        CodeTextBox.Focus();
    }

    private void lbMethods_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        OnMethodSelected();
        e.Handled = true;
    }

    /// <summary>
    /// Every text change filters the list again and then opens or closes the popup depending on
    /// whether anything matches.
    /// </summary>
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);

        if (_Items is { })
        {
            ShowPopupIntellisense(true);
        }
    }
}
