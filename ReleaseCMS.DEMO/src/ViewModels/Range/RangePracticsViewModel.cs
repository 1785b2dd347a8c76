/*
 * Edits a list of RangePractics in a modal window. The constructor fills Practics from the input
 * through Map() and sets a changed flag on any collection change or item property change. Commands
 * add, delete and copy rows and handle closing. OpenPracticDataWindow stores the window in _Win
 * while the dialog runs, so the handlers can set DialogResult. It returns true only when the
 * window ends with DialogResult true and something changed. The parameterless constructor creates
 * no commands and leaves Practics empty.
 */
using System.Collections.ObjectModel;
using ReleaseCMS.DEMO.Classes;
using FendeVel.Utilities.Commands;
using System.ComponentModel;
using System.Linq;

namespace ReleaseCMS.DEMO.ViewModels.Range
{
    public class RangePracticsViewModel
    {
        public ObservableCollection<Classes.Fault.Range.Base.RangePractics> Practics { get; set; } = new();

        /// <summary>
        /// Only ever set to true here, so once any change is seen it stays set for the life of this
        /// instance.
        /// </summary>
        private bool _StateWasChanged;

        public RangePracticsViewModel() { }

        public RangePracticsViewModel(System.Collections.Generic.IEnumerable<Classes.Fault.Range.Base.RangePractics> practics)
        {
            Practics = new ObservableCollection<Classes.Fault.Range.Base.RangePractics>(practics.Select(s => s.Map()));

            Practics.CollectionChanged += StateChanged;
            // Only the items present at construction get a PropertyChanged handler. Rows added
            // later count as a change when they are added, but edits to their fields are not
            // tracked.
            Practics.ForEach(p => p.PropertyChanged += StateChanged);

            AddNewPracticsCommand = new LambdaCommand(OnAddNewPracticsCommandExecuted);
            DeletePracticCommand = new LambdaCommand<Classes.Fault.Range.Base.RangePractics>(OnDeletePracticCommandExecuted);
            CopyPracticCommand = new LambdaCommand<Classes.Fault.Range.Base.RangePractics>(OnCopyPracticCommandExecuted);
            OkCloseCommand = new LambdaCommand(OnOkCloseCommandExecuted);
            CheckChangesAndCloseCommand = new LambdaCommand<CancelEventArgs>(OnCheckChangesAndCloseCommandExecuted);
        }

        public System.Windows.Input.ICommand AddNewPracticsCommand { get; }
        /// <summary>
        /// The new id is one past the current maximum, so ids 2 and 5 give 6. DefaultIfEmpty makes
        /// the maximum 0 on an empty list, so the first row gets id 1.
        /// </summary>
        private void OnAddNewPracticsCommandExecuted() =>
            Practics.Add(new Classes.Fault.Range.Base.RangePractics
            {
                Id = Practics.Select(p => p.Id).DefaultIfEmpty().Max() + 1
            });

        public System.Windows.Input.ICommand DeletePracticCommand { get; }
        private void OnDeletePracticCommandExecuted(Classes.Fault.Range.Base.RangePractics practic)
        {
            if (practic is null) return;
            Practics.Remove(practic);
        }

        public System.Windows.Input.ICommand CopyPracticCommand { get; }
        private void OnCopyPracticCommandExecuted(Classes.Fault.Range.Base.RangePractics practic)
        {
            if (practic is null) return;
            // The copy takes every data field except Id, which gets the next id after the current
            // maximum, as for a new row.
            var copy = new Classes.Fault.Range.Base.RangePractics
            {
                CAS = practic.CAS,
                CauseFaultId = practic.CauseFaultId,
                CauseSystemName = practic.CauseSystemName,
                Fim = practic.Fim,
                SecondaryFaultId = practic.SecondaryFaultId,
                SecondarySystemName = practic.SecondarySystemName,
                Id = Practics.Max(p => p.Id) + 1
            };

            Practics.Add(copy);
        }

        public System.Windows.Input.ICommand OkCloseCommand { get; }
        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it. The later closing
        /// check then sees true and returns without asking to save.
        /// </summary>
        private void OnOkCloseCommandExecuted() => _Win.DialogResult = true;

        public System.Windows.Input.ICommand CheckChangesAndCloseCommand { get; }
        /// <summary>
        /// If any row fails the required-field check, OK discards the changes and Cancel keeps the
        /// window open. Otherwise an unchanged list, or a close already accepted, closes silently.
        /// When there are changes, Yes accepts them, No discards them, and Cancel keeps the window
        /// open.
        /// </summary>
        private void OnCheckChangesAndCloseCommandExecuted(CancelEventArgs EventArgs)
        {
            const string title = "Отменить изменения?";

            if (Practics.Contains(p => !p.IsValidRequaredData()))
                switch (System.Windows.MessageBox.Show(
                    "База содержит изменения\nНо присутствуют строки с незаполненными обязательными полями",
                    title,
                    System.Windows.MessageBoxButton.OKCancel))
                {
                    // The OKCancel box can only return OK or Cancel; the Yes and None labels share
                    // these branches.
                    case System.Windows.MessageBoxResult.OK:
                    case System.Windows.MessageBoxResult.Yes:
                        _Win.DialogResult = false;
                        return;

                    case System.Windows.MessageBoxResult.None:
                    case System.Windows.MessageBoxResult.Cancel:
                        _Win.DialogResult = false;
                        EventArgs.Cancel = true;
                        return;
                }

            // Reached only when every row passes the required-field check, or when the first
            // prompt returned a result not listed above.
            if (!_StateWasChanged || _Win.DialogResult is true) return;
            var (message, caption) = ("База содержит изменения\nСохранить перед закрытием?", "Сохранить?");
            var result = System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.YesNoCancel);
            switch (result)
            {
                // Any result not listed leaves the close untouched and DialogResult unchanged.
                default: return;
                case System.Windows.MessageBoxResult.OK:
                case System.Windows.MessageBoxResult.Yes:
                    _Win.DialogResult = true;
                    return;

                case System.Windows.MessageBoxResult.None:
                case System.Windows.MessageBoxResult.Cancel:
                    EventArgs.Cancel = true;
                    return;

                case System.Windows.MessageBoxResult.No:
                    _Win.DialogResult = false;
                    break;
            }
        }

        private void StateChanged(object Sender, PropertyChangedEventArgs E) => _StateWasChanged = true;
        private void StateChanged(object Sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs E) => _StateWasChanged = true;

        private System.Windows.Window _Win { get; set; }
        public bool? OpenPracticDataWindow()
        {
            var dataWindow = new Views.Range.PracticsView { DataContext = this };
            _Win = dataWindow;
            dataWindow.ShowDialog();
            // Runs a full collection, waits for pending finalizers, then collects again, all after
            // the dialog has closed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Clearing _Win drops the reference to the closed window; the command handlers need it
            // only while the dialog is open.
            _Win = null;
            // Closing with OK but with no edits returns false, as does any close with a non-true
            // DialogResult.
            return dataWindow.DialogResult is true && _StateWasChanged;
        }
    }
}
