/*
 * Loads a calculator type from an assembly file in the application folder, attaches it to this
 * parameter and runs it to produce the values. The calculator is set only by Initialize or
 * InitializeAsync, so one of them must succeed before Calculate or CalculateAsync is called.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MathCore.Annotations;

namespace FendeVel.ContainerCore
{
    public class DllBasedParameter : Parameter
    {
        private IDllBasedParameterCalculator _Сalculator;
        private double _FileDuration;

        public string DllFilename { get; set; }

        private string DllFilePath => Path.Combine(ParametersContainer.ApplicationFolderPath, DllFilename);

        public bool Initialize([NotNull] ParametersContainer DPC)
        {
            _FileDuration = DPC.MaxSeconds;
            // A missing file returns false and leaves the calculator unset.
            if (!File.Exists(DllFilePath)) return false;
            var asm = Assembly.LoadFrom(DllFilePath);
            // Takes the first exported type whose name contains "Calculator".
            var сalc_type = asm.GetExportedTypes().FirstOrDefault(t => t.Name.Contains("Calculator"));
            _Сalculator = asm.CreateInstance(сalc_type.FullName) as IDllBasedParameterCalculator;
            _Сalculator.Initialize(this, DPC);
            return true;
        }

        public async Task<bool> InitializeAsync([NotNull] ParametersContainer DPC)
        {
            _FileDuration = DPC.MaxSeconds;
            if (!File.Exists(DllFilePath)) return false;
            // Yields first, so the assembly load and calculator setup run as a continuation rather
            // than synchronously in the caller.
            await Task.Yield().ConfigureAwait(false);
            var asm = Assembly.LoadFrom(DllFilePath);
            var сalc_type = asm.GetExportedTypes().FirstOrDefault(t => t.Name.Contains("Calculator"));
            _Сalculator = asm.CreateInstance(сalc_type.FullName) as IDllBasedParameterCalculator;
            _Сalculator.Initialize(this, DPC);
            return true;
        }

        /// <summary>
        /// ReadingComplete runs only after the calculation returns.
        /// </summary>
        public void Calculate() { _Сalculator.Calculate(); ReadingComplete(); }

        [NotNull]
        public Task CalculateAsync() => _Сalculator.Async(calc => { calc.Calculate(); ReadingComplete(); });

        public override Parameter CopyFrom(Parameter parameter)
        {
            // The cast throws InvalidCastException when the source is not a DllBasedParameter.
            DllFilename = ((DllBasedParameter)parameter).DllFilename;
            return base.CopyFrom(parameter);
        }

        /// <summary>
        /// The clone gets DllFilename and the base state but no calculator or file duration, so it
        /// must be initialized again.
        /// </summary>
        public override Parameter Clone() => new DllBasedParameter().CopyFrom(this);
    }
}
