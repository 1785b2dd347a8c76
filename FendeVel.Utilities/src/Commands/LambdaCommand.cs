using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace FendeVel.Utilities.Commands;

/// <summary>A command that runs the given action; WPF asks it again whenever it requeries commands.</summary>
public class LambdaCommand : ICommand
{
    private readonly Action _Execute;
    private readonly Func<bool> _CanExecute;

    public LambdaCommand(Action Execute, Func<bool> CanExecute = null)
    {
        _Execute = Execute ?? throw new ArgumentNullException(nameof(Execute));
        _CanExecute = CanExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object Parameter) => _CanExecute?.Invoke() ?? true;

    /// <summary>The parameter is not used.</summary>
    public void Execute(object Parameter) => _Execute();
}

/// <summary>
/// A command whose parameter is handed on as <typeparamref name="T"/>: null gives the type's default,
/// and a value of another type is converted (a XAML string "5" to 5). A parameter that cannot be
/// converted makes <see cref="CanExecute"/> false.
/// </summary>
public class LambdaCommand<T> : ICommand
{
    private readonly Action<T> _Execute;
    private readonly Func<T, bool> _CanExecute;

    public LambdaCommand(Action<T> Execute, Func<T, bool> CanExecute = null)
    {
        _Execute = Execute ?? throw new ArgumentNullException(nameof(Execute));
        _CanExecute = CanExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object Parameter) => TryConvert(Parameter, out var value) && (_CanExecute?.Invoke(value) ?? true);

    public void Execute(object Parameter)
    {
        if (!TryConvert(Parameter, out var value))
            throw new InvalidCastException($"Command parameter {Parameter.GetType()} is not {typeof(T)}");
        _Execute(value);
    }

    private static bool TryConvert(object Parameter, out T Value)
    {
        switch (Parameter)
        {
            case T value:
                Value = value;
                return true;
            case null:
                Value = default;
                return true;
        }

        var converter = TypeDescriptor.GetConverter(typeof(T));
        if (converter.CanConvertFrom(Parameter.GetType()))
            try
            {
                Value = (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, Parameter);
                return true;
            }
            catch (Exception e) when (e is FormatException or NotSupportedException || e.InnerException is FormatException) { }

        Value = default;
        return false;
    }
}
