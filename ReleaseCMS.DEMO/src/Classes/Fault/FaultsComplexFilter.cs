/*
 * Provides eleven value-list filters over the one filtered fault view of a BSTO object. Each
 * filter is keyed by a different FaultComplexInfo field: date, flight start and end time of day,
 * system name, FIM code, flight number, departure, destination, flight phase, fault state and
 * fault ID. All filters share the same CollectionViewSource, and since each one only ever rejects
 * items, an item stays visible only if every enabled filter accepts it. When BSTO reports a change
 * of its Faults value, the selectable values of all filters are rebuilt together.
 */
using System.Threading.Tasks;
using System.Windows;
using MathCore.WPF.ViewModels;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using FendeVel.Utilities;
using BSTO.Domain.Enums;

namespace ReleaseCMS.DEMO.Classes.Fault
{
    public sealed class FaultsComplexFilter : ViewModel
    {
        private readonly BSTO                                                                _BSTO;
        /// <summary>Фильтр по дате</summary>
        private readonly CollectionFilter<FaultComplexInfo, System.DateTime>                 _DateFilter;
        /// <summary>Фильтр по начальному времени полета</summary>
        private readonly CollectionFilter<FaultComplexInfo, System.TimeSpan>                 _StartTimeFilter;
        /// <summary>Фильтр по конечному времени полета</summary>
        private readonly CollectionFilter<FaultComplexInfo, System.TimeSpan>                 _EndTimeFilter;
        /// <summary>Фильтр по имени системы</summary>
        private readonly CollectionFilter<FaultComplexInfo, string>                          _SystemFilter;
        /// <summary>Фильтр по коду FIM</summary>
        private readonly CollectionFilter<FaultComplexInfo, string>                          _FIMCodeFilter;
        /// <summary>Фильтр по номеру рейса</summary>
        private readonly CollectionFilter<FaultComplexInfo, string>                          _FlightNoFilter;
        /// <summary>Фильтр по аэропорту отправления</summary>
        private readonly CollectionFilter<FaultComplexInfo, string>                          _DepartureFilter;
        /// <summary>Фильтр по аэропорту пророжения</summary>
        private readonly CollectionFilter<FaultComplexInfo, string>                          _DestinationFilter;
        /// <summary>Фильтр типов неисправностей</summary>
        private readonly CollectionFilter<FaultComplexInfo, FaultStateEnum>                  _FaultStateFilter;
        /// <summary>Филтр по фазе полета</summary>
        private readonly CollectionFilter<FaultComplexInfo, FlightPhaseEnum>                 _FlightPhaseFilter;
        /// <summary>Фильтр по уникальному номеру неисправности</summary>
        private readonly CollectionFilter<FaultComplexInfo, int>                             _FaultIDFilter;

        /// <summary>Фильтр каталога дат</summary>
        public CollectionFilter<FaultComplexInfo, System.DateTime> DataFilter => _DateFilter;

        /// <summary>Фильтр каталога начальных значений</summary>
        public CollectionFilter<FaultComplexInfo, System.TimeSpan> StartTimeFilter => _StartTimeFilter;

        /// <summary>Фильтр каталога конечных значений</summary>
        public CollectionFilter<FaultComplexInfo, System.TimeSpan> EndTimeFilter => _EndTimeFilter;

        /// <summary>Фильтр каталога систем</summary>
        public CollectionFilter<FaultComplexInfo, string> SystemFilter => _SystemFilter;

        /// <summary>Фильтр каталога кодов FIM</summary>
        public CollectionFilter<FaultComplexInfo, string> FIMCodeFilter => _FIMCodeFilter;

        /// <summary>Фильтр каталога номеров рейсов</summary>
        public CollectionFilter<FaultComplexInfo, string> FlightNoFilter => _FlightNoFilter;

        /// <summary>Фильтр каталога аэропортов отправления</summary>
        public CollectionFilter<FaultComplexInfo, string> DepartureFilter => _DepartureFilter;

        /// <summary>Фильтр каталога аэропортов назначения</summary>
        public CollectionFilter<FaultComplexInfo, string> DestinationFilter => _DestinationFilter;

        /// <summary>Фильтр каталога состояний неисправностей</summary>
        public CollectionFilter<FaultComplexInfo, FaultStateEnum> FaultStateFilter => _FaultStateFilter;

        /// <summary>Фильтр каталога фаз полета</summary>
        public CollectionFilter<FaultComplexInfo, FlightPhaseEnum> FlightPhaseFilter => _FlightPhaseFilter;

        /// <summary>Фильтр неисправностей по их идентификаторам</summary>
        public CollectionFilter<FaultComplexInfo,int> FaultIDFilter => _FaultIDFilter;

        /// <summary>
        /// bsto.FiltredFaults is read once here and the same view source is handed to every filter,
        /// so the filters act on one shared view.
        /// </summary>
        public FaultsComplexFilter(BSTO bsto) : base(true)
        {
            _BSTO = bsto;
            var ViewSource = bsto.FiltredFaults;

            // After this point every change of BSTO.Faults triggers UpdateViewAsync. The filters'
            // value lists are empty until the first such change or an explicit update.
            bsto.SubscribeTo(nameof(BSTO.Faults)).ValueChangeEvent += UpdateViewAsync;

            // Date drops the clock time, so all faults of one day share one entry. The two time
            // filters keep only the time of day, so a flight starting at 14:30 on any date falls
            // under the 14:30 entry.
            _DateFilter       = new CollectionFilter<FaultComplexInfo, System.DateTime>(ViewSource,  f => f.Fault.Time.Date );
            _StartTimeFilter  = new CollectionFilter<FaultComplexInfo, System.TimeSpan>(ViewSource,  f => f.Header.StartTime.TimeOfDay );
            _EndTimeFilter    = new CollectionFilter<FaultComplexInfo, System.TimeSpan>(ViewSource,  f => f.Header.EndTime.TimeOfDay );
            _SystemFilter     = new CollectionFilter<FaultComplexInfo, string>(ViewSource,  f => f.Fault.MSName );
            // A fault whose system is unknown still gets an entry: its FIM code becomes an empty
            // string, and its system name falls back to the braced MsID.
            _FIMCodeFilter    = new CollectionFilter<FaultComplexInfo, string>(ViewSource,  f => f.Fault.MS?.FIMCode ?? "" );
            _FlightNoFilter   = new CollectionFilter<FaultComplexInfo, string>(ViewSource,  f => f.Header.FlightNo );
            _DepartureFilter  = new CollectionFilter<FaultComplexInfo, string>(ViewSource,  f => f.Header.Departure );
            _DestinationFilter = new CollectionFilter<FaultComplexInfo, string>(ViewSource,  f => f.Header.Destination );
            // The enum-keyed and ID-keyed filters list one entry per distinct value found in the
            // current faults, not every defined enum member.
            _FlightPhaseFilter = new CollectionFilter<FaultComplexInfo, FlightPhaseEnum>(ViewSource,  f => f.Fault.FlightPhase );
            _FaultStateFilter = new CollectionFilter<FaultComplexInfo, FaultStateEnum>(ViewSource,  f => f.Fault.FaultState );
            _FaultIDFilter    = new CollectionFilter<FaultComplexInfo, int>(ViewSource,  f => f.Fault.FaultID );
        }

        /// <summary>
        /// Rebuilds each filter's value list one after another on the calling thread, finishing
        /// each before starting the next.
        /// </summary>
        private void UpdateView()
        {
            _DateFilter.Update();
            _StartTimeFilter.Update();
            _EndTimeFilter.Update();
            _SystemFilter.Update();
            _FIMCodeFilter.Update();
            _FlightNoFilter.Update();
            _DepartureFilter.Update();
            _DestinationFilter.Update();
            _FlightPhaseFilter.Update();
            _FaultStateFilter.Update();
            _FaultIDFilter.Update();
        }

        /// <summary>
        /// Starts all eleven rebuilds at once and waits for them all; each filter's list is changed
        /// on the context that started its rebuild. As a void-returning handler, it is not awaited
        /// by the event source. ConfigureAwait(false) affects only code after the await, and none
        /// follows.
        /// </summary>
        private async void UpdateViewAsync()
        {
            await Task.WhenAll(
                _DateFilter.UpdateAsync(),
                _StartTimeFilter.UpdateAsync(),
                _EndTimeFilter.UpdateAsync(),
                _SystemFilter.UpdateAsync(),
                _FIMCodeFilter.UpdateAsync(),
                _FlightNoFilter.UpdateAsync(),
                _DepartureFilter.UpdateAsync(),
                _DestinationFilter.UpdateAsync(),
                _FlightPhaseFilter.UpdateAsync(),
                _FaultStateFilter.UpdateAsync(),
                _FaultIDFilter.UpdateAsync()
            ).ConfigureAwait(false);
        }

    }
}
