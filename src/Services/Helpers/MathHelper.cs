/*
 * Converts minor currency units to decimals and computes or applies percentages, rounding applied
 * amounts to two places.
 */
namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    using System;

    public static class MathHelper
    {
        #region Public Methods

        /// <summary>
        /// For example, 12345 becomes 123.45.
        /// </summary>
        public static decimal ConvertToDecimal(int minorUnits)
        {
            return (decimal)minorUnits / 100;
        }

        public static decimal GetPercent(decimal lowerValue, decimal higherValue)
        {
            // A zero higherValue throws DivideByZeroException.
            return (lowerValue / higherValue) * 100;
        }

        public static decimal ApplyPercent(decimal value, decimal percent)
        {
            // For example, 15 percent of 19.99 is 2.9985, which rounds to 3.00.
            return Round(percent / 100 * value);
        }

        #endregion Public Methods

        #region Private Methods

        private static decimal Round(decimal value)
        {
            // Math.Round uses banker's rounding by default, so 0.125 becomes 0.12.
            return Math.Round(value, 2);
        }

        #endregion Private Methods
    }
}
