/*
 * Compiles a derived parameter's algorithm through an AssemblyMaker and returns the resulting
 * AlgorithmProgram. The build runs once and is shared between blocking and asynchronous callers
 * through a cached task. Disposing releases the maker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVel.ContainerCore.InterpreterCore
{
    public sealed class Interpreter : IDisposable
    {
        private AssemblyMaker _AssemblyMaker;
        private Task<AlgorithmProgram> _GetComputerTask;

        public String LogFile => _AssemblyMaker.LogFile;

        public IReadOnlyCollection<Parameter> ParameterDependencies => _AssemblyMaker.Translator.ParameterDependencies;
        [MathCore.Annotations.CanBeNull]
        public Parameter TimeDependency => _AssemblyMaker.Translator.TimeDependency;

        public Interpreter(InterpreterLanguage Language, DerivedParameter Parameter) => _AssemblyMaker = new AssemblyMaker(Language, Parameter);
        #region Implementation of IDisposable

        private Boolean _Disposed;
        public void Dispose()
        {
            if (_Disposed) return;
            _AssemblyMaker?.Dispose();
            _AssemblyMaker = null;
            _Disposed = true;
        }

        #endregion

        #region Компиляция

        public AlgorithmProgram GetComputer()
        {
            Task<AlgorithmProgram> task;
            // Under the lock, the cached task is reused unless it was cancelled, so a faulted
            // build is handed out again. The blocking call starts the build on the thread pool and
            // waits on Result, which wraps failures in AggregateException.
            lock (_AssemblyMaker) task = _GetComputerTask is { IsCanceled: false } ? _GetComputerTask : (_GetComputerTask = Task.Run(() => MakeComputerTask()));
            return task.Result;
        }

        public async Task<AlgorithmProgram> GetComputerAsync(CancellationToken Cancel = default)
        {
            Task<AlgorithmProgram> task;
            lock(_AssemblyMaker)
                task = _GetComputerTask is { IsCanceled: false } ? _GetComputerTask : (_GetComputerTask = MakeComputerTask(Cancel));
            return await task;
        }

        private async Task<AlgorithmProgram> MakeComputerTask(CancellationToken Cancel = default)
        {
            await _AssemblyMaker.InitializeAsync(Cancel).ConfigureAwait(false);
            // CalcInstance is read only after InitializeAsync has completed.
            return _AssemblyMaker.CalcInstance;
        }

        #endregion
    }
}
