using System;
using System.Collections.Generic;
using System.Linq;

using FendeVel.ContainerCore;

namespace FendeVel.ExpressCore
{
    /// <summary>
    /// Класс для реализации структуры данных отсортированный змейкой (Sorted Dictionary)
    /// </summary>
    public class FRCSortedSnake2
    {
        private readonly List<FRCRestriction> _Restrictions;
        /// <summary>
        /// Each value is a key and the int is how many times it occurs in the window.
        /// </summary>
        private readonly SortedDictionary<double, int>[] _SortedDicts;
        private int _ElementsNumber;
        private readonly double[,] _ArrayIntegralMedium;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public FRCSortedSnake2(List<FRCRestriction> restrictions)
        {
            // With a null argument, _Restrictions stays null and the next line throws.
            if (restrictions != null)
                _Restrictions = restrictions;
            _SortedDicts = new SortedDictionary<double, int>[_Restrictions.Count];
            for (int i = 0; i < _Restrictions.Count; i++)
                _SortedDicts[i] = new SortedDictionary<double, int>();
            _ArrayIntegralMedium = new double[_Restrictions.Count, 2];
        }

        /// <summary>
        /// Проверка правильности введённого элемента (есть ли все значения для всех параметров кадра)
        /// </summary>
        private void CheckElem(List<double> elem)
        {
            if (elem.Count != _Restrictions.Count)
                throw new ArgumentException("invalid number of values in adding snake element");
        }

        /// <summary>
        /// Метод добавления элемента
        /// </summary>
        public void InsertElem(List<double> elem)
        {
            CheckElem(elem);
            _ElementsNumber++;
            for (int i = 0; i < elem.Count; i++)
            {
                // A value already present for this parameter has its occurrence count increased.
                int count;
                _SortedDicts[i].TryGetValue(elem[i], out count);
                _SortedDicts[i][elem[i]] = count + 1;
                _ArrayIntegralMedium[i, 0] += elem[i];
                // The divisor is the element count, which already includes the new element,
                // so the mean uses the new count.
                _ArrayIntegralMedium[i, 1] = _ArrayIntegralMedium[i, 0] / ElementsNumber;
            }

        }

        /// <summary>
        /// Метод удаления элемента
        /// </summary>
        public void RemoveElem(List<double> elem)
        {
            CheckElem(elem);
            _ElementsNumber--;
            for (int i = 0; i < _Restrictions.Count; i++)
            {
                // An absent value is ignored without throwing, but the sum is still
                // reduced, so the mean drifts from the keys actually held.
                int count;
                if (_SortedDicts[i].TryGetValue(elem[i], out count))
                {
                    if (count > 1)
                        _SortedDicts[i][elem[i]] = count - 1;
                    else
                        _SortedDicts[i].Remove(elem[i]);
                }
                _ArrayIntegralMedium[i, 0] -= elem[i];
                // When the window is emptied, the mean becomes 0/0, which is NaN.
                _ArrayIntegralMedium[i, 1] = _ArrayIntegralMedium[i, 0] / ElementsNumber;
            }
        }

        ///<summary>
        /// Количество элементов
        /// </summary>
        public int ElementsNumber => _ElementsNumber;

        /// <summary>
        /// Параметер, вышедший за границы
        /// </summary>
        public Parameter ParameterOutOfRange
        {
            get
            {
                Parameter parameter = null;
                for (int i = 0; i < _ArrayIntegralMedium.GetLength(0); i++)
                {
                    double tolerance = _Restrictions[i].Tolerance;
                    // Keys are kept in ascending order, so First is the minimum and Last the
                    // maximum. First and Last on an empty window throw InvalidOperationException.
                    if (!(_ArrayIntegralMedium[i, 1] - tolerance <= _SortedDicts[i].Keys.First() && _ArrayIntegralMedium[i, 1] + tolerance >= _SortedDicts[i].Keys.Last()))
                    {
                        parameter = _Restrictions[i].Param;
                        // Stops at the first parameter whose spread exceeds the tolerance. If all
                        // stay within it, the property returns null.
                        break;
                    }
                }
                return parameter;
            }
        }

        /// <summary>
        /// Значения среднего (интегрального) по массиву ограничений
        /// </summary>
        public FRCMeanValue[] AverageValues
        {
            get
            {
                var tempValues = new FRCMeanValue[_ArrayIntegralMedium.GetLength(0)];
                for (int i = 0; i < _ArrayIntegralMedium.GetLength(0); i++)
                {
                    // Writing through the array element works in place only if FRCMeanValue is a
                    // struct.
                    tempValues[i].Param = _Restrictions[i].Param;
                    tempValues[i].Value = _ArrayIntegralMedium[i, 1];
                }
                return tempValues;
            }
        }

        /// <summary>
        /// Метод получения элемента
        /// </summary>
        public static List<double> Elem(IEnumerable<FRCRestriction> restrictions, double time)
        {
            // Values are taken in the enumeration order of restrictions, which must match the
            // order this snake was built with.
            return restrictions.Select(restriction => restriction.Param[time]).ToList();
        }

        /// <summary>
        /// Класс сравнения чисел типа double для Sorted Dictionary
        /// </summary>
        public class DoubleComparerForFRC : IComparer<double>
        {
            /// <summary>
            /// Сравнение двух чисел
            /// </summary>
            public int Compare(double x, double y)
            {
                // This is the default ordering of double.
                return x.CompareTo(y);
            }
        }
    }
}
