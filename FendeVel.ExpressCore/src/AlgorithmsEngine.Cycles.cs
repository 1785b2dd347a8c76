using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using MathCore.Annotations;
using FendeVel.ContainerCore;
using static FendeVel.ExpressCore.AlgorithmsEngine;

namespace FendeVel.ExpressCore
{
    public partial class AlgorithmsEngine
    {
        /// <summary>Получить результаты расчёта числа циклов работы двигателей</summary>
        /// <param name="sideIn">Сторона двигателя</param>
        /// <returns>Результаты расчёта числа циклов работы двигателей</returns>
        public CyclesResult GetCycles(EngineSide sideIn)
        {
            // Every call rescans the entire record; results are not cached, unlike GetResult.
            CyclesResult result = new CyclesResult();

            /*Информация о заданном и о другом двигателе*/
            EngineInfo[] engines = {
                new EngineInfo(_AlgorithmsParameters, sideIn), 
                new EngineInfo(_AlgorithmsParameters, sideIn == EngineSide.Left ? EngineSide.Right : EngineSide.Left) };

            /*Ищем разгоны на земле*/
            SearchGroundFastAccelerations(result, 0, _DPC.MaxSeconds, engines[0], engines[1]);

            /*Ищем использования APR на земле*/
            SearchGroundAprUsages(result, 0, _DPC.MaxSeconds, engines[0], engines[1]);

            /*Ищем взлёты, касания и прерванные взлёты*/
            SearchTakeoffsAndTouchAndGo(result, 0, _DPC.MaxSeconds, engines[0], engines[1]);

            // ATTCS usages are subtracted from NTO takeoffs and then clamped at 0. Nothing shown
            // here sets ATTCSUsages, so it stays 0.
            result.Takeoffs.Nto -= result.ATTCSUsages;
            // The clamp keeps the count non-negative when ATTCS usages exceed NTO takeoffs.
            result.Takeoffs.Nto = Math.Max(result.Takeoffs.Nto, 0);

            /*(количество_разгонов_на_земле_НТО*1 + количество_разгонов_на_земле_Apr*2 + 
            количество_взлётов_НТО*1 + количество_взлётов_Apr*2 + 
            количество_touch_and_go_НТО*0.6 + количество_touch_and_go_Apr*1.2 + 
            количество_прерванных_взлетов_НТО*1 + 
            количество_прерванных_взлетов_Apr*2)*/
            result.NumTotalEngineCycles = result.GroundNtoFastAccelerations +
                                          result.GroundAprUsages * 2 +
                                          result.Takeoffs.Nto +
                                          result.Takeoffs.Apr * 2 +
                                          (result.TouchAndGo.Nto + result.TouchAndGo.Apr * 2) * 0.6 +
                                          result.InterruptedTakeoffs.Nto +
                                          result.InterruptedTakeoffs.Apr * 2;

            // Builds a readable formula. For example 2 ground NTO runs and 1 APR takeoff give
            // "2P+1Вa*2" for a total of 4.
            StringBuilder sb = new StringBuilder();
            // Terms are emitted only for non-zero counts, so with no events the formula string is
            // empty.
            if (result.GroundNtoFastAccelerations > 0)
                sb.AppendFormat("{0}P+", result.GroundNtoFastAccelerations);
            // The literal "a" marks APR terms.
            if (result.GroundAprUsages > 0)
                sb.AppendFormat("{0}P{1}*2+", result.GroundAprUsages, "a");
            /*“В+”*/
            if (result.Takeoffs.Nto > 0)
                sb.AppendFormat("{0}В+", result.Takeoffs.Nto);
            // Touch-and-go APR is weighted 1.2 (2 x 0.6), which matches the "*1.2" label appended
            // below.
            if (result.Takeoffs.Apr > 0)
                sb.AppendFormat("{0}В{1}*2+", result.Takeoffs.Apr, "a");
            /*“К*0.6+”*/
            if (result.TouchAndGo.Nto > 0)
                sb.AppendFormat("{0}К*0.6+", result.TouchAndGo.Nto);
            /*“Кa*1.2+”*/
            if (result.TouchAndGo.Apr > 0)
                sb.AppendFormat("{0}К{1}*1.2+", result.TouchAndGo.Apr, "a");
            /*“ПВ+”*/
            if (result.InterruptedTakeoffs.Nto > 0)
                sb.AppendFormat("{0}ПВ+", result.InterruptedTakeoffs.Nto);
            /*“ПВa*2+”*/
            if (result.InterruptedTakeoffs.Apr > 0)
                sb.AppendFormat("{0}ПВ{1}*2+", result.InterruptedTakeoffs.Apr, "a");
            // Removes the trailing '+' left by the last term that was appended.
            if (sb.Length > 0 && sb[sb.Length - 1] == '+') sb.Length--;

            /*Для двигателя с признаком Enchanced итог записывается как 1.25*(...)*/
            if (sideIn == EngineSide.Left && EngineLeftEnchanced ||
                sideIn == EngineSide.Right && EngineRightEnchanced)
                result.StrTotalEngineCycles = $"{result.NumTotalEngineCycles} = 1.25*({sb})";
            else
                result.StrTotalEngineCycles = $"{result.NumTotalEngineCycles} = {sb}";

            /*и итоговое число циклов умножается на 1.25*/
            if (EngineLeftEnchanced && sideIn == EngineSide.Left ||
                EngineRightEnchanced && sideIn == EngineSide.Right) result.NumTotalEngineCycles *= 1.25;
            // The string shows the unscaled total before "= 1.25*(...)"; only NumTotalEngineCycles
            // is multiplied. For example 4 becomes 5.
            return result;
        }

        /// <summary>Поиск разгонов на земле</summary>
        /// <param name="cr">Информация о результатах работы двигателей</param>
        /// <param name="t_start">Начальный момент времени</param>
        /// <param name="t_end">Конечный момент времени</param>
        /// <param name="engine">Сведения о заданном двигателе</param>
        /// <param name="engineOther">Сведения о другом двигателe</param>
        private void SearchGroundFastAccelerations(CyclesResult cr, double t_start, double t_end, EngineInfo engine,
            EngineInfo engineOther)
        {
            // Skips samples where not all WOW sensors read 1 or where the engine is off.
            Parameter throttlePosition = engine.Rud;
            Parameter groundSpeed = _AlgorithmsParameters.GroundSpeed;

            // After a hit the loop skips 1 s plus the normal step, so one acceleration is not
            // counted repeatedly over successive ticks.
            for (double cycle = t_start; cycle < t_end; cycle += 0.125)
            {
                // EngineWorks looks 2 s ahead, so each tick reads up to 16 extra samples.
                if (!Wow(cycle) || !EngineWorks(cycle, engine)) continue;
                /*выделяем максимальный режим двигателя на интервале [t, t+1.125]*/
                RegimesNames maxRegime = MaximumRegimeAtTheInterval(cycle, 1.125, engine, engineOther);

                /*если регулятор тяги находится в диапазоне [-0.5; 0.5]*/
                bool throttlePositionNToCondition = throttlePosition[cycle] <= 0.5 && throttlePosition[cycle] >= -0.5;
                /*если GndSpeed < 100*/
                if (OnGround(cycle) && groundSpeed[cycle] < 100)
                {
                    // Counts only when the throttle is near 0 at the tick while the maximum regime
                    // within the next 1.125 s is NTO.
                    if (throttlePositionNToCondition && maxRegime == RegimesNames.NTO)
                    {
                        cycle += 1.0;
                        cr.GroundNtoFastAccelerations++;
                    }
                }
            }
        }

        /// <summary>Поиск использований APR на земле</summary>
        /// <param name="cr">Информация о результатах работы двигателей</param>
        /// <param name="t_start">Начальный момент времени</param>
        /// <param name="t_end">Конечный момент времени</param>
        /// <param name="engine">Сведения о заданном двигателе</param>
        /// <param name="engineOther">Сведения о другом двигателe</param>
        private void SearchGroundAprUsages(CyclesResult cr, double t_start, double t_end, EngineInfo engine,
            EngineInfo engineOther)
        {
            // Each tick where APR is found on the ground at below 100 knots is counted.
            Parameter groundSpeed = _AlgorithmsParameters.GroundSpeed;

            for (double cycle = t_start; cycle < t_end; cycle += 0.125)
            {
                // Skips ticks where not all WOW sensors read 1 or the engine is off.
                if (!Wow(cycle) || !EngineWorks(cycle, engine)) continue;

                // GetRegime promotes NTO to APR when the other engine has failed or its valve is
                // closed.
                RegimesNames regime = GetRegime(cycle, engine, engineOther);
                bool groundAprUsage = OnGround(cycle) && groundSpeed[cycle] < 100;
                // Only APR ticks pass this point. Because APR is the default enum value (0), the
                // loop below runs while the regime stays APR and so consumes the rest of the
                // usage.
                if (!groundAprUsage || regime != RegimesNames.APR) continue;
                // The loop stops at the first non-APR tick or at t_end. If the aircraft leaves the
                // ground during the usage, the count is cancelled.
                while (regime == default)
                {
                    if (cycle >= t_end) break;

                    if (!OnGround(cycle))
                        groundAprUsage = false;

                    regime = GetRegime(cycle, engine, engineOther);
                    cycle += 0.125;
                }

                // The loop's extra advance plus the outer step means the tick right after the
                // usage is skipped.
                if (groundAprUsage) cr.GroundAprUsages++;
            }
        }

        /// <summary>Выделить максимальный режим работы двигателя в заданном диапазоне времени</summary>
        /// <param name="t_start">Нижняя граница интервала времени</param>
        /// <param name="t_delta">Ширина интервала</param>
        /// <param name="engine">Сведения о заданном двигателе</param>
        /// <param name="engineOther">Сведения о другом двигателе</param>
        /// <returns>Максимальный рабочий регим заданном диапазоне времени</returns>
        private RegimesNames MaximumRegimeAtTheInterval(double t_start, double t_delta, EngineInfo engine,
            EngineInfo engineOther)
        {
            /*RegimesNames.TR_MAX - наименьший режим, любой другой режим его превысит*/
            RegimesNames maxLvl = RegimesNames.TR_MAX;
            // The end point is inclusive: with a delta of 1.125 this examines 10 samples.
            for (double t = t_start, t_end = t_start + t_delta; t <= t_end; t += 0.125)
            {
                RegimesNames lvl = GetRegime(t, engine, engineOther);
                // A lower enum value means a higher regime, so "<" keeps the strongest regime.
                // TOTAL (11) can never win, and GetRegime never returns it.
                if (lvl < maxLvl)
                    maxLvl = lvl;
            }

            // Returns TR_MAX when every sample is TR_MAX; GetRegimeFromTLA reports IDLE when no
            // band matches.
            return maxLvl;
        }

        /// <summary>Поиск взлётов, взлётов-посадок и прерванных взлётов</summary>
        /// <param name="cr">Информация о результатах работы двигателей</param>
        /// <param name="t_start">Начальный момент времени</param>
        /// <param name="t_end">Конечный момент времени</param>
        /// <param name="engine">Сведения о заданном двигателе</param>
        /// <param name="engineOther">Сведения о другом двигателe</param>
        private void SearchTakeoffsAndTouchAndGo(CyclesResult cr, double t_start, double t_end, EngineInfo engine,
            EngineInfo engineOther)
        {
            // Arming flags: takeoff checking is armed by throttle above 45 with all wheels on the
            // ground; a low-speed start is marked by speed below 20.
            bool startTakeoffCheck = false, startTouchAndGo = false;
            Parameter throttlePosition = engine.Rud;
            Parameter groundSpeed = _AlgorithmsParameters.GroundSpeed;

            // The inner loop advances cycle, so the outer scan resumes after the event that was
            // classified.
            for (double cycle = t_start; cycle < t_end; cycle += 0.125)
            {
                /*Все WOW'ы шасси включены*/
                bool wow = Wow(cycle);

                // Throttle above 45 means the NTO band or higher.
                if (wow && throttlePosition[cycle] > 45.0)
                    startTakeoffCheck = true;

                // Once set, this flag persists until an event is classified, so any earlier taxi
                // below 20 marks the next event as a takeoff.
                if (groundSpeed[cycle] < 20)
                    startTouchAndGo = true;

                /*если Gnd_Spd > 90*/
                bool GndSpdMore90KnCond = groundSpeed[cycle] > 90.0;
                // Both flags are reset for each candidate so the APR use and airborne state of one
                // event do not carry over to the next.
                bool StatusSCAIsInFLIGHT = false, RudInApr = false;
                // Classification begins only when takeoff checking is armed and ground speed
                // exceeds 90.
                if (!startTakeoffCheck || !GndSpdMore90KnCond) continue;

                // Scans until the event is classified or MaxSeconds is reached; if neither
                // happens, nothing is counted.
                for (; cycle < _DPC.MaxSeconds; cycle += 0.125)
                {
                    /*Самолёт в воздухе, если в ближайшие 3 с WOW'ы не включались*/
                    if (!OnGround(cycle))
                        StatusSCAIsInFLIGHT = true;

                    // One APR sample anywhere in the run classifies the whole event as APR.
                    if (GetRegime(cycle, engine, engineOther) == RegimesNames.APR && EngineWorks(cycle, engine))
                        RudInApr = true;

                    bool groundSpeedLess20 = groundSpeed[cycle] < 20.0;

                    /*Взлёт, если разгон начался с малой скорости, иначе касание*/
                    if (StatusSCAIsInFLIGHT)
                    {
                        // The airborne check comes before the low-speed check, so a sample meeting
                        // both conditions counts as a flight event.
                        if (startTouchAndGo)
                            cr.Takeoffs.Increment(RudInApr);
                        else
                            cr.TouchAndGo.Increment(RudInApr);
                        // The flags are reset after classification so the next event needs fresh
                        // arming.
                        startTakeoffCheck = startTouchAndGo = false;
                        break;
                    }

                    /*Скорость упала ниже 20 на земле - прерванный взлёт*/
                    if (groundSpeedLess20)
                    {
                        // A drop below 20 while still on the ground counts as a rejected takeoff.
                        cr.InterruptedTakeoffs.Increment(RudInApr);
                        startTakeoffCheck = startTouchAndGo = false;
                        break;
                    }
                }
            }
        }

        #region Расчёты

        /// <summary>Проверка того, что все WOW'ы на шасси включены</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool Wow(double t) =>
            _AlgorithmsParameters.Nose_Gear_WOW[t].Equals(1.0) &&
            _AlgorithmsParameters.Left_Gear_WOW[t].Equals(1.0) &&
            _AlgorithmsParameters.Right_Gear_WOW[t].Equals(1.0);

        /// <summary>Проверка того, что включен хотя бы один WOW на шасси</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool AtLeastOneWow(double t) =>
            _AlgorithmsParameters.Nose_Gear_WOW[t].Equals(1.0) ||
            _AlgorithmsParameters.Left_Gear_WOW[t].Equals(1.0) ||
            _AlgorithmsParameters.Right_Gear_WOW[t].Equals(1.0);

        /// <summary>Если в течение ближайших 3 секунд были определены WOW'ы, то самолет находится на земле</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool OnGround(double time)
        {
            // Checks whole-second steps, time, time+1, ... up to time+3, clipped to MaxSeconds, so
            // 4 samples at most; a WOW set only between those samples is missed.
            for (double t = time, t_end = Math.Min(_DPC.MaxSeconds, time + 3.0); t <= t_end; t++)
                if (Wow(t))
                    return true;

            return false;
        }

        /// <summary>
        /// The engine counts as running unless fuel flow is zero and N1 is below 18 for the next 2
        /// s.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool EngineWorks(double time, EngineInfo engineSide) => !CheckIfEngineIsTurnedOff(time, engineSide);

        /// <summary>Получить режим по положению РУД, с учетом отказа или выключения другого двигателя</summary>
        /// <param name="time">Заданное время</param>
        /// <param name="engine">Заданный двигатель</param>
        /// <param name="engineOther">Другой двигатель</param>
        /// <returns>Режим двигателя в заданное время</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private RegimesNames GetRegime(double time, EngineInfo engine, EngineInfo engineOther) =>
            EngineWorks(time, engine) && AtLeastOneWow(time) && GetRegimeFromTLA(time, engine) == RegimesNames.NTO && 
                (engineOther.Fail[time].Equals(1.0) || engineOther.SolveClosed[time].Equals(1.0))
                ? RegimesNames.APR
                : GetRegimeFromTLA(time, engine);

        /// <summary>определения режима двигателя в заданное время</summary>
        /// <param name="time">Заданное время</param>
        /// <param name="engine">Заданный двигатель</param>
        /// <returns>Значения режима двигателя в заданное время</returns>
        private RegimesNames GetRegimeFromTLA(double time, EngineInfo engine)
        {
            // IDLE is the fallback when the throttle lies outside every band (above 53 or at or
            // below -21.5).
            var currentState = RegimesNames.IDLE;
            Parameter throttlePosition = engine.Rud;
            // Bands are tested from high to low with half-open (lower, upper] limits, so each
            // value matches at most one band.
            for (RegimesNames state = RegimesNames.APR; state <= RegimesNames.TR_MAX; state = (RegimesNames)((int)state + 1))
            {
                RegimeLimits value = GetRegimeLimits(state);
                double pruValue = throttlePosition[time];
                // The lower limit of each band is the upper limit of the next band; TR_MAX's lower
                // limit is fixed at -21.5.
                if (pruValue > value.upperLimit || pruValue <= value.lowerLimit) continue;
                currentState = state;
                
                break;
              
            }

            return currentState;
        }

        #endregion
    }
}
