/*
 * Keeps a window of samples, each holding one value per restriction, as a sorted list of values
 * per restriction plus a running sum and mean. A caller builds a sample with Elem at a given time,
 * then feeds samples through InsertElem and takes them out with RemoveElem, so the window slides.
 * ParameterOutOfRange then checks whether every value of a parameter stays within its tolerance of
 * that parameter's mean. RemoveElem must be given values that were inserted earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FendeVel.ContainerCore;

namespace FendeVel.ExpressCore
{
    /// <summary>
    /// Класс для реализации структуры данных отсортированный змейкой (List)
    /// </summary>
    public class FRCSortedSnake
    {
        private readonly List<FRCRestriction> _Restrictions;
        /// <summary>
        /// One ascending list per restriction, in the same order as _Restrictions, so the first and
        /// last entries are the minimum and maximum.
        /// </summary>
        private readonly List<double>[] _SortedLists;
        /// <summary>
        /// Row i holds the running sum of restriction i in column 0 and the current mean in column
        /// 1.
        /// </summary>
        private readonly double[,] _ArrayIntegralMedium;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public FRCSortedSnake(List<FRCRestriction> restrictions)
        {
            if (restrictions != null)
                _Restrictions = restrictions;
            _SortedLists = new List<double>[_Restrictions.Count];
            for (int i = 0; i < _Restrictions.Count; i++)
                _SortedLists[i] = new List<double>();
            _ArrayIntegralMedium = new double[_Restrictions.Count, 2];
        }

        /// <summary>
        /// Проверка правильности введённого элемента (есть ли все значения для всех параметров кадра)
        /// </summary>
        private void CheckElem(IEnumerable<double> elements)
        {
            // Sample values are matched to restrictions by position, so a shorter or longer sample
            // is rejected before any list changes.
            if (elements.Count() != _Restrictions.Count)
                throw new ArgumentException("invalid number of values in adding snake element");
        }

        /// <summary>
        /// Метод добавления элемента
        /// </summary>
        public void InsertElem(List<double> elem)
        {
            CheckElem(elem);
            for (int i = 0; i < elem.Count; i++)
            {
                // An absent value gives a negative result whose complement is the insertion point;
                // inserting there keeps the list sorted, and duplicates stay side by side.
                int ind = _SortedLists[i].BinarySearch(elem[i]);
                if (ind < 0)
                    ind = ~ind;
                _SortedLists[i].Insert(ind, elem[i]);
                _ArrayIntegralMedium[i, 0] += elem[i];
                // ElementsNumber reads list 0, which was updated in the first pass, so every mean
                // divides by the new count; inserting 2 then 4 gives a sum of 6, a count of 2 and
                // a mean of 3.
                _ArrayIntegralMedium[i, 1] = _ArrayIntegralMedium[i, 0] / ElementsNumber;
            }
        }

        /// <summary>
        /// Метод удаления элемента
        /// </summary>
        public void RemoveElem(List<double> elements)
        {
            CheckElem(elements);
            for (int i = 0; i < _Restrictions.Count; i++)
            {
                int ind = _SortedLists[i].BinarySearch(elements[i]);
                // The value must be present, since a negative search result is passed straight to
                // RemoveAt.
                _SortedLists[i].RemoveAt(ind);
                _ArrayIntegralMedium[i, 0] -= elements[i];
                // Once the last sample is gone, the count is zero and the mean becomes NaN or
                // infinite.
                _ArrayIntegralMedium[i, 1] = _ArrayIntegralMedium[i, 0] / ElementsNumber;
            }
        }

        ///<summary>
        /// Количество элементов
        /// </summary>
        public int ElementsNumber => _SortedLists[0].Count;

        /// <summary>
        /// Параметер, вышедший за границы
        /// </summary>
        public Parameter ParameterOutOfRange
        {
            get
            {
                Parameter parameter = null;
                for (int i = 0; i < _ArrayIntegralMedium.GetLongLength(0); i++)
                {
                    double tolerance = _Restrictions[i].Tolerance;
                    // With values 1, 3 and 5, the mean is 3; with a tolerance of 1.5, the minimum
                    // 1 is below 1.5, so the parameter is reported. The list must not be empty.
                    if (!(_ArrayIntegralMedium[i, 1] - tolerance <= _SortedLists[i][0] && _ArrayIntegralMedium[i, 1] + tolerance >= _SortedLists[i][ElementsNumber - 1]))
                    {
                        parameter = _Restrictions[i].Param;
                        break;
                    }
                }
                // Returns the first restriction that breaks its bound, or null if none does.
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
            var temp = new List<double>();
            foreach (var restriction in restrictions)
                temp.Add(restriction.Param[time]);
            return temp;
        }
    }
}
