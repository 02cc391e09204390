/*
 * Picks the conditional format element that applies to a value. The constructor splits the
 * elements into complex ones, which are matched against a decimal, and simple ones, which are
 * chosen by index. When no simple ones exist it substitutes a single "@" placeholder, so the
 * simple array is never empty. GetConditionalFormatElement classifies the value through
 * NumberState. Numbers go to the complex conditions when any exist. Otherwise each kind picks a
 * simple format by index, using fewer categories when fewer simple formats are supplied. A value
 * of any other type gets the first simple format.
 */
using Framework.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Formatting
{
	internal class ConditionalFormattingEvaluator
	{
		public ConditionalFormattingEvaluator(IEnumerable<ConditionalFormatElement> conditionElements)
		{
			// OfType splits the elements by runtime type, keeping input order within each array.
			// An element of any other subclass lands in neither array.
			this.complexConditionalFormats = conditionElements.OfType<ComplexConditionalFormatElement>().ToArray();
			this.simpleConditionalFormats = conditionElements.OfType<SimpleConditionalFormatElement>().ToArray();

			// If there weren't any simple conditional expressions, then use the placeholder only simple conditional expression.
			if (this.simpleConditionalFormats.Length == 0)
				this.simpleConditionalFormats = new[] { ConditionalFormattingEvaluator.PlaceholderOnly };
		}

		/// <summary>
		/// Only the Boolean path with a single simple format can return null here, so callers must
		/// handle null.
		/// </summary>
		public ConditionalFormatElement GetConditionalFormatElement(object value)
		{
			var numberState = NumberState.FromObject(value);

			if (numberState.IsNumber)
			{
				// When complex conditions exist they replace the index rules for numbers entirely.
				// A number that matches none of them falls back to the first simple format.
				if (this.complexConditionalFormats.Length != 0)
					return this.GetComplexConditionalFormat(value);
				else
					return this.GetConditionalFormatForNumber(numberState);
			}

			if (value is Boolean)
				return this.GetConditionalFormatForBoolean(numberState);

			if (value is DateTime)
				return this.GetConditionalFormatForDateTime(numberState);

			if (value is TimeSpan)
				return this.GetConditionalFormatForTimeSpan(numberState);

			return this.simpleConditionalFormats[0];
		}

		/// <summary>
		/// Tests the conditions in declaration order and returns the first match. A value that
		/// Convert.ToDecimal rejects skips every condition and yields the first simple format.
		/// </summary>
		private ConditionalFormatElement GetComplexConditionalFormat(object value)
		{
			if (TryGetNumberAsDecimal(value, out decimal numberValue))
				foreach (var condition in this.complexConditionalFormats)
					if (condition.IsMatch(numberValue))
						return condition;

			return this.simpleConditionalFormats[0];
		}

		private SimpleConditionalFormatElement GetConditionalFormatForTimeSpan(NumberState numberState)
		{
			// Capping at 3 ignores any extra formats. With two formats, a zero or negative state
			// uses index 0 and a positive one uses index 1. The default branch cannot be reached
			// because the constructor keeps the array non-empty.
			switch (Math.Min(this.simpleConditionalFormats.Length, 3))
			{
				case 3:
					return this.simpleConditionalFormats[numberState.IsNegative ? 0 :
						numberState.IsZero ? 1 : 2];
				case 2:
					return this.simpleConditionalFormats[numberState.IsNegative || numberState.IsZero ? 0 : 1];
				case 1:
					return this.simpleConditionalFormats[0];
				default:
					throw new CodeShouldBeUnreachableException();
			}
		}

		private SimpleConditionalFormatElement GetConditionalFormatForDateTime(NumberState numberState)
		{
			// Same index mapping as for TimeSpan, driven by NumberState's negative and zero flags.
			switch (Math.Min(this.simpleConditionalFormats.Length, 3))
			{
				case 3:
					return this.simpleConditionalFormats[numberState.IsNegative ? 0 :
						numberState.IsZero ? 1 : 2];
				case 2:
					return this.simpleConditionalFormats[numberState.IsNegative || numberState.IsZero ? 0 : 1];
				case 1:
					return this.simpleConditionalFormats[0];
				default:
					throw new CodeShouldBeUnreachableException();
			}
		}

		private SimpleConditionalFormatElement GetConditionalFormatForBoolean(NumberState numberState)
		{
			switch (Math.Min(this.simpleConditionalFormats.Length, 2))
			{
				case 2:
					return this.simpleConditionalFormats[numberState.IsOne ? 0 : 1];
				case 1:
					// With a single format, only the IsOne state gets it; any other Boolean state
					// yields null rather than falling back.
					return numberState.IsOne ? this.simpleConditionalFormats[0] : null;
				default:
					throw new CodeShouldBeUnreachableException();
			}
		}

		private SimpleConditionalFormatElement GetConditionalFormatForNumber(NumberState numberState)
		{
			// Example with three formats: zero picks 0, one picks 1, and both -5 and 7 pick 2.
			// Sign is only distinguished once four formats exist.
			switch (Math.Min(this.simpleConditionalFormats.Length, 4))
			{
				case 4:
					return this.simpleConditionalFormats[numberState.IsNegative ? 0 :
						numberState.IsZero ? 1 :
						numberState.IsOne ? 2 : 3];
				case 3:
					return this.simpleConditionalFormats[numberState.IsZero ? 0 : numberState.IsOne ? 1 : 2];
				case 2:
					return this.simpleConditionalFormats[numberState.IsOne ? 0 : 1];
				case 1:
					return this.simpleConditionalFormats[0];
				default:
					throw new CodeShouldBeUnreachableException();
			}
		}

		/// <summary>
		/// Catches any conversion failure, such as a type that is not convertible or an overflow,
		/// and reports false with zero.
		/// </summary>
		private static bool TryGetNumberAsDecimal(object value, out decimal decimalValue)
		{
			try
			{
				decimalValue = System.Convert.ToDecimal(value);
				return true;
			}
			catch
			{
				decimalValue = 0m;
				return false;
			}
		}

		/// <summary>
		/// Never empty after construction, which the switch defaults rely on.
		/// </summary>
		private readonly SimpleConditionalFormatElement[] simpleConditionalFormats;
		private readonly ComplexConditionalFormatElement[] complexConditionalFormats;
		/// <summary>
		/// Shared by every evaluator built without simple formats.
		/// </summary>
		private static readonly SimpleConditionalFormatElement PlaceholderOnly = new SimpleConditionalFormatElement(new StringLiteral("@"));
	}
}
