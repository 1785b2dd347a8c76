using MathCore.Annotations;

namespace FendeVel.ContainerCore
{
    /// <summary>
    /// Implementations locate the library that calculates a parameter; Calculate is meaningful only
    /// after Initialize has returned true for that parameter and result container.
    /// </summary>
    public interface IDllBasedParameterCalculator
    {
        /// <summary>Поиск и инициализация библиотеки расчёта</summary>
        /// <param name="Parameter">Вычисляемый параметр</param>
        /// <param name="DPC">Результирующий контейнер</param>
        /// <returns>Возвращает значение, показывающее, что библиотека, расчитывающая данный параметр обнаружена и готова к запуску </returns>
        bool Initialize([NotNull] Parameter Parameter, [NotNull] ParametersContainer DPC);
        /// <summary>Расчёт значения параметра</summary>
        void Calculate();
    }
}
