using System;

namespace FendeVel.ContainerCore.InterpreterCore;

/// <summary>
/// Базовый класс для написания алгоритмов
/// </summary>
public abstract class AlgorithmProgram : IDisposable
{
    /// <summary>
    /// Параметры алгоритма
    /// </summary>
    protected ParametersContainer DPC;

    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var1;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var2;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var3;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var4;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var5;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var6;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var7;
    /// <summary>
    /// Переменная общего назначения [<see langword="double"/>]
    /// </summary>
    protected double var8;

    /// <summary>
    /// Функция расчёта, которая выполняется один раз в конструкторе
    /// </summary>
    public abstract void Initialize();

    /// <summary>
    /// Функция расчёта, которая запускается во время расчётов
    /// </summary>
    /// <param name="time">Время в секундах от начала симуляции</param>
    /// <returns>Положение штока контейнерной кран стакера в метрах</returns>
    public abstract double AlgorithmAtTime(double time);

    /// <summary>
    /// Дополнительная функция расчёта, вызывается при проверке появления "дребезга" алгоритма, должна выдавать величину дрожания штока тележки
    /// </summary>
    /// <param name="time">Время в секундах от начала симуляции</param>
    /// <returns>Положение штока контейнерной кран стакера в метрах</returns>
    public abstract double AlgorithmRadynessDropAtTime(double time);

    /// <summary>
    /// Результат последнего расчёта
    /// </summary>
    protected double prevValue = double.NegativeInfinity;

    /// <summary>
    /// Конструктор объекта
    /// </summary>
    /// <param name="DPC">Нормированные параметры симуляции</param>
    protected AlgorithmProgram(ParametersContainer DPC) => this.DPC = DPC;

    /// <summary>
    /// Сбрасывает состояние алгоритма
    /// </summary>
    public void Clear()
    {
        // Обнуляем прошлое вычисленное значение
        prevValue = double.NegativeInfinity;

        // Обнуляем значения во всех доступных пользователю переменных
        // NOTE: Вставлять новые значения, генерировать данный код в случае добавления новых переменных нужно вручную
        var1 = var2 = var3 = var4 = var5 = var6 = var7 = var8 = 0;
    }


    /// <summary>
    /// Derived algorithms override this to release their own resources and should call the base
    /// version so DPC is still released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // A false value means the call did not come from Dispose(), so other managed objects must
        // not be touched and nothing is done.
        if (!disposing)
            return;

        // Dropping the reference lets the parameters be collected. After this, an algorithm that
        // reads DPC gets null, and Clear does not restore it.
        DPC = null;
    }

    public void Dispose()
    {
        Dispose(true);
        // Disposal has already run, so a finalizer added by a derived class need not run again.
        GC.SuppressFinalize(this);
    }
}
