using System;
using System.Linq;
using System.Runtime.CompilerServices;
using MathCore.Annotations;
using FendeVel.ContainerCore;
using static FendeVel.ExpressCore.AlgorithmsEngine;

namespace FendeVel.ExpressCore
{
    public partial class AlgorithmsEngine
    {
        /// <summary>Сведения о двигателе в сборе</summary>
        public sealed class EngineInfo
        {
            /// <summary>Положение регулятора тяги</summary>
            public Parameter Rud { get; }
            /// <summary>Cостояние отсечного клапана (закрыт/открыт)</summary>
            public Parameter SolveClosed { get; }
            /// <summary>Параметр расхода топлива</summary>
            public Parameter Qt { get; }
            /// <summary>Обороты раскрутки двигателя</summary>
            public Parameter N1 { get; }
            /// <summary>Отказ двигателя</summary>
            public Parameter Fail { get; }
            /// <summary>Сведения о использовании реверса</summary>
            public Parameter Reverse { get; }

            /// <summary>Конструктор нового объекта сведений некотором двигателе</summary>
            /// <param name="algorithms">Каталог алгоритмов</param>
            /// <param name="side">Сторона двигателя</param>
            public EngineInfo(AlgorithmsParametersCatalog algorithms, EngineSide side)
            {
                // Any side other than Left or Right leaves every property null.
                switch (side)
                {
                    case EngineSide.Left:
                        Rud = algorithms.Throttle_Pos_L;
                        SolveClosed = algorithms.Left_Engine_SOV_Closed;
                        Qt = algorithms.Fuel_Consumption_Eng_L;
                        N1 = algorithms.N1_Eng_L;
                        Fail = algorithms.Eng_L_Fail;
                        Reverse = algorithms.ENG1_TR_DEPLOYED;
                        break;
                    case EngineSide.Right:
                        Rud = algorithms.Throttle_Pos_R;
                        SolveClosed = algorithms.Right_Engine_SOV_Closed;
                        Qt = algorithms.Fuel_Consumption_Eng_R;
                        N1 = algorithms.N1_Eng_R;
                        Fail = algorithms.Eng_R_Fail;
                        // The right engine's reverser, as GetReverseCount reads it.
                        Reverse = algorithms.ENG2_TR_DEPLOYED;
                        break;
                }
            }

            /// <summary>Получить количество использований реверса в двигателе</summary>
            /// <returns>Количество использований реверса в двигателе</returns>
            public int GetCountOfEngineReverse()
            {
                // Throws when the parameter is missing, rather than returning 0.
                if (Reverse == null || Reverse.Equals(ParametersContainer.EmptyParameter))
                    throw new ArgumentNullException(nameof(Reverse),
                        "Параметер ENG(1-2)_TR_DEPLOYED не найден, расчёт реверса невозможен");
                // Counts every sample equal to 1, not deployment events, so a longer deployment
                // adds more to the count.
                return Reverse.Values.RegistredValues.Count(v => v.Value == 1.0F);
            }
        }
    }
}
