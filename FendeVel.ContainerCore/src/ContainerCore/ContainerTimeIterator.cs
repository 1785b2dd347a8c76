/*
 * Holds one time value and raises a Time change notification only when a set differs from the
 * stored value.
 */
using MathCore.ViewModels;

namespace FendeVel.ContainerCore
{
    /// <summary>Курсор времени, по которому ParameterTimeIterator читают значения параметров</summary>
    public class ContainerTimeIterator : ViewModel
    {
        private double _Time;

        public double Time
        {
            get => _Time;
            set
            {
                // double.Equals treats NaN as equal to NaN, so setting NaN again raises no
                // notification.
                if (_Time.Equals(value)) return;
                _Time = value;
                OnPropertyChanged(nameof(Time));
            }
        }
    }
}
