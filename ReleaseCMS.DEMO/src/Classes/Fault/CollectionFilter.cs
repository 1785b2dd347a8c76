/*
 * Builds a checklist of the distinct values a selector takes from the items of a
 * CollectionViewSource, and uses the ticked entries to filter that same source. Update or
 * UpdateAsync rebuilds the Filters list from the source. Ticking an entry's Enable refreshes the
 * main view. While this filter's own Enable is on, FilterMethod keeps only items whose value
 * matches a ticked entry. A second view over the entries sorts them by value and narrows them by
 * the FiltersFilterStr text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;

using MathCore.WPF.ViewModels;

namespace ReleaseCMS.DEMO.Classes.Fault
{
    /// <summary>
    /// TObject is the type of the items in the filtered source, and TValue is the type of value the
    /// selector takes from each item.
    /// </summary>
    public sealed class CollectionFilter<TObject, TValue> : ViewModel, INotifyCollectionChanged
    {
        #region Ctor

        public CollectionFilter(CollectionViewSource ViewSource, Func<TObject, TValue> Selector) : base(true)
        {
            _ViewSource = ViewSource;
            _Selector   = Selector;

            // Watching the entries list lets each entry's Enable change be observed as entries
            // come and go.
            _Filters.CollectionChanged += OnFiltersChanged;

            // The entries get their own view, so the list shown for picking can be searched and
            // sorted without touching the filtered source.
            _FiltersView = new CollectionViewSource { Source = _Filters };
            _FiltersView.Filter += OnFiltersViewOnFilter;
            _FiltersView.SortDescriptions.Add(new SortDescription(nameof(FilterValue<TValue>.Value), ListSortDirection.Ascending));
        }

        #endregion

        #region Event CollectionChanged

        /// <summary>
        /// Handlers are attached straight to the entries list, so they receive its events with the
        /// list, not this object, as sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => _Filters.CollectionChanged += value;
            remove => _Filters.CollectionChanged -= value;
        }

        #endregion

        #region Поля и свойства

        /// <summary>Источник данных для фильтрации коллекций</summary>
        private readonly CollectionViewSource _ViewSource;

        private readonly ObservableCollection<FilterValue<TValue>> _Filters = new ObservableCollection<FilterValue<TValue>>();
        /// <summary>Коллекция фильтров значений коллекции</summary>
        public ObservableCollection<FilterValue<TValue>> Filters => _Filters;

        /// <summary>Селектор значений</summary>
        private readonly Func<TObject, TValue> _Selector;

        private bool _Enabled;

        /// <summary>Фильтр включён</summary>
        public bool Enable
        {
            get => _Enabled;
            set
            {
                // Set reports whether the value changed, and returning early stops FilterMethod
                // from being attached twice or detached when it was never attached.
                if (!Set(ref _Enabled, value)) return;
                if (value)
                    _ViewSource.Filter += FilterMethod;
                else
                    _ViewSource.Filter -= FilterMethod;
            }
        }

        private readonly CollectionViewSource _FiltersView;
        /// <summary>Вид коллекции фильтров</summary>
        public ICollectionView FiltersView => _FiltersView.View;

        private string _FiltersFilterStr;
        public string FiltersFilterStr
        {
            get => _FiltersFilterStr;
            set
            {
                if (Set(ref _FiltersFilterStr, value))
                    _FiltersView.View.Refresh();
            }
        }

        #endregion

        #region Методы

        /// <summary>Обработчик события фильтрации для коллекции фильрованных значений</summary>
        /// <param name="S">Источник</param>
        /// <param name="E">Аргументы события фильтрации значений</param>
        private void OnFiltersViewOnFilter(object S, FilterEventArgs E)
        {
            // With no search text the handler leaves Accepted at its default of true, so every
            // entry is shown.
            if (_FiltersFilterStr is null) return;
            var item = (FilterValue<TValue>)E.Item;
            // This is a case-insensitive substring match on the value's text; for example, the
            // search "ab" keeps an entry whose value prints as "Cab".
            E.Accepted = item.Value.ToString().ToUpperInvariant().Contains(_FiltersFilterStr.ToUpperInvariant());
        }

        /// <summary>Обработчик события изменения коллекции фильтров</summary>
        /// <param name="Sender">Источник события</param>
        /// <param name="E">Аргументы события</param>
        private void OnFiltersChanged(object Sender, NotifyCollectionChangedEventArgs E)
        {
            // Added entries are subscribed and removed entries unsubscribed, and entries without
            // INotifyPropertyChanged are skipped.
            switch (E.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    E.NewItems.OfType<INotifyPropertyChanged>().ForEach(f => f.PropertyChanged += OnFilterChanged);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    E.OldItems.OfType<INotifyPropertyChanged>().ForEach(f => f.PropertyChanged -= OnFilterChanged);
                    break;
            }
        }

        /// <summary>Обработчик события изменения свойства фильра</summary>
        /// <param name="Sender">Источник события</param>
        /// <param name="E">Аргументы события</param>
        private void OnFilterChanged(object Sender, PropertyChangedEventArgs E)
        {
            // Only a change of an entry's Enable affects filtering; the refresh reruns
            // FilterMethod over every item of the source.
            if (E.PropertyName != nameof(FilterValue.Enable)) return;
            _ViewSource.View.Refresh();
        }

        #region Update

        /// <summary>Синхронное обновление</summary>
        public void Update()
        {
            // The old entries are dropped first, so their ticks are lost; if the source is not an
            // IEnumerable<TObject>, the list stays empty.
            _Filters.Clear();
            if (!(_ViewSource.Source is IEnumerable<TObject> src)) return;
            // Distinct uses the default equality of TValue, giving one entry per value: selector
            // results 3, 5, 3 give entries 3 and 5.
            _Filters.AddItems(src.Select(_Selector).Distinct().Select(v => new FilterValue<TValue>(v)));
        }

        /// <summary>Асинхронное обновление</summary>
        /// <returns>Дождаться окончания обновления,не блокируя текущий, однако изменения коллекции будут произведены в потоке вызывающего кода</returns>
        public async Task UpdateAsync()
        {
            if (!(_ViewSource.Source is IEnumerable<TObject> src))
            {
                _Filters.Clear();
                return;
            }

            // The selection, de-duplication and wrapping into entries are handed to the Async
            // extension as one array-producing step.
            var src_values = src.Async(_Selector, (items, selector) => items
                    .Select(selector)
                    .Distinct()
                    .Select(v => new FilterValue<TValue>(v))
                    .ToArray());

            // Clear runs before the await, so the list is empty while new entries are computed;
            // ConfigureAwait(true) resumes on the captured context, so AddItems runs on the
            // caller's thread.
            _Filters.Clear();
            _Filters.AddItems(await src_values.ConfigureAwait(true));
        }

        #endregion

        /// <summary>Метод фильтрации коллекции</summary>
        /// <param name="Sender">Источник события</param>
        /// <param name="E">Аргументы события</param>
        private void FilterMethod(object Sender, FilterEventArgs E)
        {
            // check turns true only when an enabled entry is tested; with no enabled entries it
            // stays false and the item passes.
            var check = false;
            var value = _Selector((TObject)E.Item);
            // Any stops at the first enabled entry equal to the value. Example: entry 3 enabled,
            // entry 5 disabled, item value 5: entry 3 is tested, check is true, there is no match,
            // and the item is rejected. Accepted is only ever set to false here, so a rejection by
            // another handler stands.
            if (_Filters
                    .Where(f => f.Enable)
                    .Where(f =>
                    {
                        check = true;
                        return f.Equals(value);
                    })
                    .Any() || !check) return;
            E.Accepted = false;
        }

        #endregion
    }

    /// <summary>
    /// This non-generic base holds the Enable flag, so OnFilterChanged can name the property
    /// without the value type.
    /// </summary>
    public abstract class FilterValue : ViewModel
    {
        public bool Enable
        {
            get => Get<bool>();
            set => Set(value);
        }

        protected FilterValue() : base(true) { }
    }

    /// <summary>
    /// Equals(T) uses static object.Equals, so two nulls count as equal; otherwise the stored
    /// value's Equals decides.
    /// </summary>
    public class FilterValue<T> : FilterValue, IEquatable<T>
    {
        private readonly T _Value;
        public T Value => _Value;

        public FilterValue(T Value) { _Value = Value; }

        public bool Equals(T other) => Equals(_Value, other);
    }
}
