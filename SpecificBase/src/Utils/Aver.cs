/*
 * Guard checks that throw InvalidOperationException carrying the caller's message when a condition
 * fails, so a precondition takes one line.
 */
using System;

namespace ZalriLio.Neptune.Utils
{
	/// <summary>
	/// Checks that throw InvalidOperationException with the given message when they fail.
	/// </summary>
	public static class Aver
	{
		public static void StringEquals(string expected, string actual, bool matchCase, string errorMessage)
		{
			// With matchCase false, "Abc" and "aBC" pass; two nulls are equal either way.
			var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			if (!string.Equals(expected, actual, comparison))
				throw new InvalidOperationException(errorMessage);
		}

		public static void Null(object value, string errorMessage)
		{
			if (value != null)
				throw new InvalidOperationException(errorMessage);
		}

		public static void NotNull(object value, string errorMessage)
		{
			if (value == null)
				throw new InvalidOperationException(errorMessage);
		}

		public static void NotEquals<T>(T notExpected, T actual, string errorMessage)
		{
			// The static object.Equals counts two nulls as equal and otherwise calls the first
			// value's Equals.
			if (Equals(notExpected, actual))
				throw new InvalidOperationException(errorMessage);
		}
	}
}
