/*
 * Finiteness checks for doubles: IsRational is false for NaN and both infinities, and
 * RationalOrDefault replaces such values with the given default.
 */
using System;

namespace NExtensions
{
	/// <summary>
	/// Дополнительные методы для числовых типов
	/// </summary>
	public static class NumericExtensions
	{
		public static bool IsRational(this double value)
		{
			return !(double.IsInfinity(value) || double.IsNaN(value));
		}

		public static bool IsZero(this double value)
		{
			return Math.Abs(value) < 2.220446049250313e-15;
		}
		
		public static double RationalOrDefault(this double value, double defaultValue = 0.0)
		{
			return value.IsRational() ? value : defaultValue;
		}
	}
}
