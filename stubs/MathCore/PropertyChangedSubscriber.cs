// Stand-in for MathCore (package not served here): property-change subscription, only the members this
// product's files call.
using System.ComponentModel;

namespace System;

public static class INotifyPropertyChangedExtensions
{
    /// <summary>Raises OnPropertyChangedEvent when the object's given property changes</summary>
    public sealed class Subscriber<T> where T : INotifyPropertyChanged
    {
        private readonly string _PropertyName;

        public event PropertyChangedEventHandler OnPropertyChangedEvent;

        /// <summary>Raised with OnPropertyChangedEvent, without its arguments</summary>
        public event Action ValueChangeEvent;

        internal Subscriber(T Obj, string PropertyName)
        {
            _PropertyName = PropertyName;
            Obj.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object Sender, PropertyChangedEventArgs E)
        {
            if (string.IsNullOrEmpty(E.PropertyName) || E.PropertyName == _PropertyName)
            {
                OnPropertyChangedEvent?.Invoke(Sender, E);
                ValueChangeEvent?.Invoke();
            }
        }
    }

    public static Subscriber<T> SubscribeTo<T>(this T Obj, string PropertyName) where T : INotifyPropertyChanged =>
        new(Obj ?? throw new ArgumentNullException(nameof(Obj)), PropertyName);
}
