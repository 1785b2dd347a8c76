// Stand-in for MathCore.WPF (package not served here): LambdaCommand<T>, written from its callers in
// ReleaseCMS.DEMO (a command made of an action on its parameter).
using System.Windows.Input;

namespace MathCore.WPF.Commands;

public class LambdaCommand<T> : ICommand
{
    private readonly Action<T> _Execute;

    public LambdaCommand(Action<T> Execute) => _Execute = Execute ?? throw new ArgumentNullException(nameof(Execute));

    /// <summary>The command can always run, so it never changes</summary>
    public event EventHandler CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object parameter) => true;

    /// <summary>A parameter of another type than T (or none) runs the action with default(T)</summary>
    public void Execute(object parameter) => _Execute(parameter is T value ? value : default);
}
