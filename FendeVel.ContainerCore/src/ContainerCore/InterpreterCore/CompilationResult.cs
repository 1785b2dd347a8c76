/*
 * Wraps a Roslyn EmitResult together with its output assembly path. It exposes the success flag
 * and the diagnostics, either as plain strings or as ErrorInfo values with positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.Emit;

namespace FendeVel.ContainerCore.InterpreterCore
{
    public class CompilationResult
    {
        private readonly EmitResult _Result;

        public Boolean Success => _Result.Success;


        /// <summary>
        /// Errors and ErrorInfos are lazy projections rebuilt on each enumeration. They include
        /// every diagnostic the emit produced, warnings as well as errors.
        /// </summary>
        public IEnumerable<String> Errors => _Result.Diagnostics.Select(info => info.ToString());

        public IEnumerable<ErrorInfo> ErrorInfos => _Result.Diagnostics.Select(info => new ErrorInfo(info));

        public String PathToAssembly { get; }

        public CompilationResult(EmitResult result, String PathToAssembly)
        {
            this.PathToAssembly = PathToAssembly;
            _Result = result;
        }

        public readonly struct ErrorInfo
        {
            public String Id { get; }
            public Int32 Line { get; }
            public Int32 Column { get; }
            public String Description { get; }

            public ErrorInfo(Microsoft.CodeAnalysis.Diagnostic Info)
            {
                Id = Info.Id;

                var LineInfo = Info.Location.GetLineSpan();
                Line = LineInfo.StartLinePosition.Line;
                Column = LineInfo.StartLinePosition.Character;
                // Takes the formatted message, so argument placeholders are filled.
                Description = Info.GetMessage();
            }

            public override String ToString()
            {
                return $"[{Id}]({Line + 1}:{Column + 1}) {Description}";
            }
        }
    }
}
