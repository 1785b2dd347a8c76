/*
 * Performs linear interpolation and extrapolation over tabulated data. It works in one dimension,
 * over a node array or between two points, and in two dimensions over a grid. On a grid it either
 * averages separate X and Y interpolations or blends bilinearly. Node arrays are taken to be in
 * ascending order.
 */
using System;

namespace FendeVel.Utilities
{
    /// <summary>Класс для выполнения аппроксимации моментальных значений.</summary>
    public class Approximator
    {
        #region Methods

        // ReSharper disable once ParameterHidesMember
        public static Double Approximate(Double[] X, Double[] Y, Double x)
        {
            if (Y.Length != X.Length) throw new ArgumentException("Массивы имеют разную длину", nameof(X));
            var count = X.Length;
            // With fewer than two nodes there is no segment, so 0 is returned.
            if (count <= 1)
                return 0;
            // Points outside the table are extrapolated along the nearest end segment: with X
            // {0,10} and Y {0,100}, x = -2 gives -20 and x = 12 gives 120.
            if (x < X[0]) return Approximate(x, X[0], X[1], Y[0], Y[1]);
            if (x > X[X.Length - 1]) return Approximate(x, X[X.Length - 2], X[X.Length - 1], Y[Y.Length - 2], Y[Y.Length - 1]);

            // Every segment is tested, the last one included; a point on a node uses the segment
            // ending there.
            for (var i = 1; i < count; i++)
                if (x <= X[i])
                    return Approximate(x, X[i - 1], X[i], Y[i - 1], Y[i]);
            // Reached when every comparison fails, as for a NaN x.
            return 0;
        }

        // ReSharper disable once ParameterHidesMember
        public static Double Approximate(Double X, Double X1, Double X2, Double Y1, Double Y2)
        {
            // The result is the line through both points evaluated at X: for (0,0) and (10,100), k
            // = 10 and b = 0, so X = 5 gives 50. Equal Y values return Y1 at once, even when X1
            // equals X2.
            if (Y1.Equals(Y2)) return Y1;
            var k = (Y2 - Y1) / (X2 - X1);
            var b = ((Y1 * X2) - (Y2 * X1)) / (X2 - X1);
            return (k * X) + b;
        }

        // ReSharper disable once ParameterHidesMember
        public static Double Approximate2(Double[] matrix_X, Double[] matrix_Y, Object Matrix, Double X, Double Y)
        {
            // Returns the mean of two one-dimensional interpolations: inside cell (i, j), FX runs
            // along Y row j and FY along X column i. With nodes {0,1} on both axes and F[1,0] =
            // F[0,1] = 1, F[1,1] = 2, the point (0.5, 0.5) gives FX = FY = 1.5 and so returns 1.5.
            if (Math.Max(matrix_X.Length, matrix_Y.Length) <= 1) return 0;
            var xCount = matrix_X.Length;
            var yCount = matrix_Y.Length;

            // Приближение работает только внутри таблицы, за пределами таблицы работает по двум ближним узлам решетки для соответсвующих координат, и усреднением этих двух приближений
            var F = (Double[,])Matrix;
            if (X < matrix_X[0] || Y < matrix_Y[0])
            {
                if (X < matrix_X[0] && Y < matrix_Y[0])
                {
                    var FX = Approximate(X, matrix_X[0], matrix_X[1], F[0, 0], F[1, 0]);
                    var FY = Approximate(Y, matrix_Y[0], matrix_Y[1], F[0, 0], F[0, 1]);
                    return (FX + FY) / 2;
                }
                if (X < matrix_X[0])
                {
                    // With Y inside its range, the first node above Y fixes j. X is then
                    // extrapolated along row j while Y is interpolated along column 0.
                    if (Y < matrix_Y[yCount - 1])
                    {
                        for (var j = 1; j < yCount; j++)
                            if (Y < matrix_Y[j])
                            {
                                var FX = Approximate(X, matrix_X[0], matrix_X[1], F[0, j], F[1, j]);
                                var FY = Approximate(Y, matrix_Y[j - 1], matrix_Y[j], F[0, j - 1], F[0, j]);
                                return (FX + FY) / 2;
                            }
                    }
                    else
                    {
                        // за пределами
                        var FX = Approximate(X, matrix_X[0], matrix_X[1], F[0, yCount - 1], F[1, yCount - 1]);
                        var FY = Approximate(Y, matrix_Y[yCount - 2], matrix_Y[yCount - 1], F[0, yCount - 2], F[0, yCount - 1]);
                        return (FX + FY) / 2;
                    }
                }
                else if (Y < matrix_Y[0])
                {
                    // This mirrors the case above: X picks the segment, and Y is extrapolated on
                    // the column at the upper X node.
                    if (X < matrix_X[xCount - 1])
                    {
                        for (var j = 1; j < xCount; j++)
                            if (X < matrix_X[j])
                            {
                                var FX = Approximate(X, matrix_X[j - 1], matrix_X[j], F[j - 1, 0], F[j, 0]);
                                var FY = Approximate(Y, matrix_Y[0], matrix_Y[1], F[j, 0], F[j, 1]);
                                return (FX + FY) / 2;
                            }
                    }
                    else
                    {
                        var FX = Approximate(X, matrix_X[xCount - 2], matrix_X[xCount - 1], F[xCount - 2, 0], F[xCount - 1, 0]);
                        var FY = Approximate(Y, matrix_Y[0], matrix_Y[1], F[xCount - 1, 0], F[xCount - 1, 1]);
                        return (FX + FY) / 2;
                    }
                }
                return 0;
            }
            if (X > matrix_X[xCount - 1] && Y > matrix_Y[yCount - 1])
            {
                var FX = Approximate(X, matrix_X[xCount - 2], matrix_X[xCount - 1], F[xCount - 2, yCount - 1], F[xCount - 1, yCount - 1]);
                var FY = Approximate(Y, matrix_Y[yCount - 2], matrix_Y[yCount - 1], F[xCount - 1, yCount - 2], F[xCount - 1, yCount - 1]);
                return (FX + FY) / 2;
            }
            else if (X > matrix_X[xCount - 1])
            {
                // Unlike the below-range branches, these searches use <=, so a coordinate exactly
                // on a node takes the segment ending there.
                for (var j = 1; j < yCount; j++)
                    if (Y <= matrix_Y[j])
                    {
                        var FX = Approximate(X, matrix_X[xCount - 2], matrix_X[xCount - 1], F[xCount - 2, j], F[xCount - 1, j]);
                        var FY = Approximate(Y, matrix_Y[j - 1], matrix_Y[j], F[xCount - 1, j - 1], F[xCount - 1, j]);
                        return (FX + FY) / 2;
                    }
            }
            else if (Y > matrix_Y[yCount - 1])
            {
                for (var i = 1; i < xCount; i++)
                    if (X <= matrix_X[i])
                    {
                        var FX = Approximate(X, matrix_X[i - 1], matrix_X[i], F[i - 1, yCount - 1], F[i, yCount - 1]);
                        var FY = Approximate(Y, matrix_Y[yCount - 2], matrix_Y[yCount - 1], F[i, yCount - 2], F[i, yCount - 1]);
                        return (FX + FY) / 2;
                    }
            }

            // В случае, если координаты в таблице
            for (var i = 1; i < xCount; i++)
            for (var j = 1; j < yCount; j++)
                if (X <= matrix_X[i] && Y <= matrix_Y[j])
                {
                    var FX = Approximate(X, matrix_X[i - 1], matrix_X[i], F[i - 1, j], F[i, j]);
                    var FY = Approximate(Y, matrix_Y[j - 1], matrix_Y[j], F[i, j - 1], F[i, j]);
                    return (FX + FY) / 2;
                }

            // Reached when no cell matches, as for a NaN coordinate.
            return 0;
        }

        /// <summary>
        /// R1 and R2 interpolate along Y on columns i-1 and i, and FX then blends them along X. For
        /// nodes {0,1} with F = x + y at the corners, (0.5, 0.5) gives R1 = 0.5, R2 = 1.5 and a
        /// result of 1.0. The strict &lt; means a point on the last node of either axis, or outside
        /// the grid, returns 0.
        /// </summary>
        public static Double BiInterpolate(Double[] matrix_X, Double[] matrix_Y, Double[,] Matrix, Double X, Double Y)
        {
            if (Math.Max(matrix_X.Length, matrix_Y.Length) <= 1) return 0;
            var xCount = matrix_X.Length;
            var yCount = matrix_Y.Length;
            for (var i = 1; i < xCount; i++)
            for (var j = 1; j < yCount; j++)
                if (X < matrix_X[i] && Y < matrix_Y[j])
                {
                    var R1 = Matrix[i - 1, j - 1] + ((Y - matrix_Y[j - 1]) * ((Matrix[i - 1, j] - Matrix[i - 1, j - 1]) / (matrix_Y[j] - matrix_Y[j - 1])));
                    var R2 = Matrix[i, j - 1] + ((Y - matrix_Y[j - 1]) * ((Matrix[i, j] - Matrix[i, j - 1]) / (matrix_Y[j] - matrix_Y[j - 1])));
                    var FX = R1 + ((X - matrix_X[i - 1]) * ((R2 - R1) / (matrix_X[i] - matrix_X[i - 1])));
                    return FX;
                }

            return 0;
        }

        #endregion
    }
}
