/*
 * Finds time ranges between takeoff and landing where every restricted parameter stays within
 * tolerance, using a window over sampled times. The window grows by moving EndTime one step while
 * no parameter is out of range. When one is, the window shrinks from BegTime, and the first shrink
 * after a growth records a range. Recorded ranges that overlap too much are then pruned, keeping
 * the longer one, and finally renumbered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVel.ExpressCore
{
    public class FlatRangeCalculation
    {
        private readonly AlgorithmsReadinesses _AlgorithmsReadinesses;
        private readonly ContainerCore.ParametersContainer _DPC;

        public FlatRangeCalculation(ContainerCore.ParametersContainer container, AlgorithmsReadinesses readinesses)
        {
            _DPC = container;
            _AlgorithmsReadinesses = readinesses;
        }

        public List<FRCResult> RangeFlatCalculationFast2(
            double MinDuration, double MaxOverlap, List<FRCRestriction> Restrictions)
        {
            // Returns null, not an empty list, when there are no restrictions.
            if (Restrictions.Count <= 0) return null;
            var result = new List<FRCResult>();
            // Step size is one over the highest sampling frequency among restrictions with
            // Tolerance below 5999. Those at or above it do not set the step.
            var max_freq = Restrictions.Where(elem => elem.Tolerance < 5999).Max(elem => elem.Param.Frequency);
            var delta_t = 1 / max_freq; // Delta между измерениями

            var EndTime = _AlgorithmsReadinesses.Time_Takeoff;
            var BegTime = _AlgorithmsReadinesses.Time_Takeoff;

            // Добавим все элементы на EndTime
            var sorted_snake = new FRCSortedSnake(Restrictions);
            sorted_snake.InsertElem(FRCSortedSnake.Elem(Restrictions, BegTime));

            var first_step = true; // Первый шаг из двух
            var LandingTime = _AlgorithmsReadinesses.Time_Landing;
            // A landing time of 0 means the container's full length is searched.
            if (LandingTime.Equals(0)) LandingTime = _DPC.MaxSeconds;

            while (EndTime < LandingTime)
            {
                // An emptied window is refilled one step ahead so that it is never checked empty.
                if (sorted_snake.ElementsNumber == 0)
                {
                    EndTime += delta_t;
                    sorted_snake.InsertElem(FRCSortedSnake.Elem(Restrictions, EndTime));
                }

                if (sorted_snake.ParameterOutOfRange is { } parameter)
                {
                    // The sample at BegTime is removed before BegTime advances, so the window's
                    // start and its contents move together.
                    sorted_snake.RemoveElem(FRCSortedSnake.Elem(Restrictions, BegTime));
                    BegTime += delta_t;
                    // Only the first shrink after growth records a range, so one range is not
                    // recorded again at each following shrink step. It is kept only if longer than
                    // MinDuration, and at most 999 are recorded.
                    if (first_step)
                        if (EndTime - BegTime > MinDuration && result.Count < 999)
                        {
                            var ec = new FRCResult
                            {
                                Number = result.Count,
                                TimeBeg = BegTime,
                                TimeFin = EndTime,
                                ParameterThatLimitedRange = parameter,
                                MeanValues = sorted_snake.AverageValues,
                            };
                            result.Add(ec);
                        }

                    first_step = false;
                }
                else
                {
                    first_step = true;
                    EndTime += delta_t;
                    sorted_snake.InsertElem(FRCSortedSnake.Elem(Restrictions, EndTime));
                }
            }

            // For each neighbouring pair overlapping by more than MaxOverlap, the shorter is
            // removed, or the later one on a tie, and the survivor is compared with the next. For
            // example, with [10,40] and [35,60] and MaxOverlap 3, 37 > 35 and 30 ≥ 25, so the
            // second range is removed.
            for (var i = 0; i + 1 < result.Count;)
            {
                if (result[i].TimeFin - MaxOverlap > result[i + 1].TimeBeg)
                {
                    if (result[i].Duration < result[i + 1].Duration) // Меньший убираем
                        result.RemoveAt(i);
                    else
                        result.RemoveAt(i + 1);
                }
                else
                    i++;
            }

            // FRCResult is a struct, so each element is copied, updated and written back. This
            // gives consecutive Numbers after pruning.
            for (var i = 0; i < result.Count; i++) // Перенумерация дырок
            {
                var a = result[i];
                a.Number = i;
                result[i] = a;
            }

            return result;
        }
    }
}
