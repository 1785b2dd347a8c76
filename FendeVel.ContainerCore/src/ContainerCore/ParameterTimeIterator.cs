/*
 * Exposes one parameter's value at the current time of a shared time iterator, and raises a change
 * notification for Value whenever that iterator's Time changes. The constructor subscribes to Time
 * through a subscriber object, and disposal detaches the handler and drops all references.
 * Equality compares the iterator and parameter pair.
 */
namespace FendeVel.ContainerCore
{
    using MathCore.Annotations;
    using System;
    using System.ComponentModel;
    using MathCore.ViewModels;

    public sealed class ParameterTimeIterator : ViewModel, IEquatable<ParameterTimeIterator>,
        IEquatable<Parameter>
    {
        [NotNull] private ContainerTimeIterator _TimeIterator;

        [NotNull] private Parameter _Parameter;

        private INotifyPropertyChangedExtensions.Subscriber<ContainerTimeIterator> _TimeIteratorPropertyChangedUnsubscriber;

        [NotNull]
        public ContainerTimeIterator TimeIterator => _TimeIterator;

        /// <summary>
        /// The value is looked up by indexing the parameter with the iterator's current time on
        /// every read, so nothing is cached.
        /// </summary>
        public double Value => _Parameter[_TimeIterator.Time];

        internal ParameterTimeIterator([NotNull] ContainerTimeIterator TimeIterator, [NotNull] Parameter parameter) : base (true)
        {
            _TimeIterator = TimeIterator;
            // The subscriber is kept in a field so that disposal can detach the same handler from
            // it.
            _TimeIteratorPropertyChangedUnsubscriber = _TimeIterator.SubscribeTo(nameof(ContainerTimeIterator.Time));
            _TimeIteratorPropertyChangedUnsubscriber.OnPropertyChangedEvent += TimeIterator_PropertyChanged;
            _Parameter = parameter;
        }

        /// <summary>
        /// Value depends on Time, so each Time change is reported as a change of Value.
        /// </summary>
        private void TimeIterator_PropertyChanged(object s, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(Value));

        protected override void DisposeManagedObject()
        {
            base.DisposeManagedObject();

            _Parameter = default;
            _TimeIterator = default;
            _TimeIteratorPropertyChangedUnsubscriber.OnPropertyChangedEvent -= TimeIterator_PropertyChanged;
            _TimeIteratorPropertyChangedUnsubscriber = default;
        }

        public override bool Equals(object obj) => this.Equals(obj as ParameterTimeIterator);
        
        /// <summary>
        /// Two instances are equal when both their time iterators and their parameters are equal by
        /// Equals.
        /// </summary>
        public bool Equals(ParameterTimeIterator other) => !ReferenceEquals(other, null) &&
            (ReferenceEquals(this, other) ||
            Equals(_TimeIterator, other._TimeIterator) && Equals(_Parameter, other._Parameter));

        public bool Equals(Parameter other) => _Parameter.Equals(other);

        /// <summary>
        /// The iterator's hash is multiplied by 397 before the XOR, and any null field contributes
        /// 0.
        /// </summary>
        public override int GetHashCode() => ((_TimeIterator?.GetHashCode() ?? 0) * 397) ^ (_Parameter?.GetHashCode() ?? 0);

        public static bool operator ==(ParameterTimeIterator left, ParameterTimeIterator right) => Equals(left, right);

        public static bool operator !=(ParameterTimeIterator left, ParameterTimeIterator right) => !Equals(left, right);
    }
}
