/*
 * Computes sum, mean, minimum, maximum and population standard deviation over decimal arrays, plus
 * a division that yields zero when it throws. Average divides Sum by the count, and StDev measures
 * squared distances from Average. Sum, Average and StDev return zero for null or empty input,
 * while Min and Max return the opposite end of the decimal range.
 */
using System;

namespace GalbeRia.EGateway
{
    /// <summary>
    /// Summary description for MathUtils.
    /// </summary>
    public class MathUtils
    {
        //////////////////////////////////////////////////////
        /// calculate the sum for the numbers in the 'values'
        //////////////////////////////////////////////////////
        public static Decimal Sum(Decimal[] values)
        {
            Decimal result = new Decimal(0.0);
            if (values == null)
                return result;

            foreach (Decimal val in values)
                result = result + val;

            return result;
        }

        //////////////////////////////////////////////////////
        /// calculate the average for the 'values'
        //////////////////////////////////////////////////////
        public static Decimal Average(Decimal[] values)
        {
            int count = (values == null) ? 0 : values.Length;

            if ((values == null) || (count == 0))
                return new Decimal(0.0);

            // Example: {2, 4, 9} gives 15 / 3 = 5; the empty check above keeps this from dividing
            // by zero.
            return Sum(values) / count;
        }

        //////////////////////////////////////////////////////
        /// get the minimum number in the 'values'
        //////////////////////////////////////////////////////
        public static Decimal Min(Decimal[] values)
        {
            // Starting at the largest decimal means a null or empty array returns
            // Decimal.MaxValue, not zero; Max mirrors this with Decimal.MinValue.
            Decimal result = Decimal.MaxValue;
            if (values != null)
            {
                foreach (Decimal val in values)
                {
                    if (val < result)
                        result = val;
                }
            }
            return result;
        }

        //////////////////////////////////////////////////////
        /// get the maximum number in the 'values'
        //////////////////////////////////////////////////////
        public static Decimal Max(Decimal[] values)
        {
            Decimal result = Decimal.MinValue;
            if (values != null)
            {
                foreach (Decimal val in values)
                {
                    if (val > result)
                        result = val;
                }
            }
            return result;
        }

        //////////////////////////////////////////////////////
        /// stadard deviation
        //////////////////////////////////////////////////////
        public static Decimal StDev(Decimal[] values)
        {
            Decimal result = new Decimal(0.0);
            int count = (values == null) ? 0 : values.Length;
            if ((values == null) || (count == 0))
                return result;

            Decimal avg = Average(values);
            Decimal S = new Decimal(0.0);
            foreach (Decimal val in values)
                S = S + (val - avg) * (val - avg);

            // Divides by count, not count - 1, so this is the population deviation, and the square
            // root is taken in double precision. Example: {2, 4, 9} has mean 5, squared deviations
            // 9 + 1 + 16 = 26, and sqrt(26 / 3) ≈ 2.944.
            return (Decimal)Math.Sqrt((double)S / count);
        }

        //////////////////////////////////////////////////////
        /// To be Called ONLY after verifying that the 
        /// denominator is NOT zero!!!
        //////////////////////////////////////////////////////        
        public static Decimal SafeDivide(Decimal enumerator, Decimal denominator)
        {
            Decimal result;
            try
            {
                // Decimal division by zero or an overflowing quotient throws, and the catch turns
                // either into 0, so 1 / 0 returns 0 rather than failing.
                result = enumerator / denominator;
            }
            catch (Exception)
            {
                return new Decimal(0.0);
            }
            return result;
        }

        public MathUtils()
        {
        }

    }
}
