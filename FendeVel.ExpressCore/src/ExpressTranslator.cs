/*
 * Translates an event's three level algorithms into Visual Basic code that is evaluated over time.
 * It also gathers the parameters the code depends on into one map returned in a TranslatorResult.
 * It holds only the parameter container, and disposing it does nothing.
 */
using System;
using System.Collections.Generic;
using FendeVel.ContainerCore;
using FendeVel.ContainerCore.InterpreterCore;
using FendeVel.ExpressCore.Extensions;
using MathCore.Annotations;

using static FendeVel.ContainerCore.CurrentLanguage;

namespace FendeVel.ExpressCore
{
    public class ExpressTranslator : IDisposable
    {
        [NotNull] private readonly ParametersContainer _DPC;

        public ExpressTranslator([NotNull] ParametersContainer DPC) => _DPC = DPC;

        /// <summary>Транслирует алгоритм теста на возможность реализации события</summary>
        /// <param name="e">Событие</param>
        [NotNull]
        public TranslatorResult TranslateAlgorithm([NotNull] Event e)
        {
            // A null event throws ArgumentNullException before any translation.
            if (e is null) throw new ArgumentNullException(nameof(e));
            // Each of the three levels is translated separately, with the same call settings for
            // all three. ExpressInterpreter builds Visual Basic source, so parameters are read as
            // _P_x(time).
            var translate_result = AlgorithmTranslator.TranslateAlgorithmWithTime(e.Algorithm, false, "Express", _DPC, InterpreterLanguage.VisualBasic);
            var translatedAlgorithm = translate_result.Code;
            var parameters = translate_result.Dependencies;
            translate_result = AlgorithmTranslator.TranslateAlgorithmWithTime(e.Algorithm2, false, "Express", _DPC, InterpreterLanguage.VisualBasic);
            var translatedAlgorithm2 = translate_result.Code;
            var parameters2 = translate_result.Dependencies;
            translate_result = AlgorithmTranslator.TranslateAlgorithmWithTime(e.Algorithm3, false, "Express", _DPC, InterpreterLanguage.VisualBasic);
            var translatedAlgorithm3 = translate_result.Code;
            var parameters3 = translate_result.Dependencies;
            // The return value is discarded, so Parameters is the first level's map after these
            // Merge calls.
            parameters.Merge(parameters2).Merge(parameters3);
            return new TranslatorResult
            {
                Event = e,
                TranslatedAlgorithm = translatedAlgorithm,
                TranslatedAlgorithm2 = translatedAlgorithm2,
                TranslatedAlgorithm3 = translatedAlgorithm3,
                Parameters = parameters,
            };
        }

        /// <summary>
        /// Explicit implementation that releases nothing, so using blocks around the translator
        /// have no effect on resources.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }

    /// <summary>
    /// Names a container parameter by Id and how GetParamToBlankString reduces it over an
    /// occurrence: minimum, maximum or mean.
    /// </summary>
    public class ParameterToBlank
    {
        public int Id { get; set; }

        public ParameterValueType Type { get; set; }
    }

    /// <summary>
    /// TranslateAlgorithm fills Event, the three translated texts and Parameters.
    /// ParameterDependencies and TimeDependency keep their defaults there.
    /// </summary>
    public class TranslatorResult
    {
        public Event Event { get; set; }
        public string TranslatedAlgorithm { get; set; } = "";

        public string TranslatedAlgorithm2 { get; set; } = "";

        public string TranslatedAlgorithm3 { get; set; } = "";

        public List<Parameter> ParameterDependencies { get; set; } = new List<Parameter>();

        public Parameter TimeDependency { get; set; }

        public Dictionary<string, (string TranslatedBuffer, Parameter Parameter)> Parameters { get; set; }
    }
}
