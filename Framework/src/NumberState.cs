/*
 * Reduces a value to a sign, negative, zero or positive, plus whether it is exactly 1 or -1,
 * packed as bit flags beside the value's TypeCode. FromObject dispatches on the runtime type to
 * one of the typed constructors. Numeric types set the number bit, while strings, chars, booleans,
 * dates and time spans become pseudo-numbers read by their meaning, such as "yes" as one or a past
 * date as negative. A value that cannot be classified keeps no sign bit and reads as IsError, and
 * a null or unsupported object gets TypeCode.Empty.
 */
using System;
using System.Linq;

namespace Framework
{
	public struct NumberState
	{
		private const byte IsNegativeMask         = 0x01;
		private const byte IsZeroMask             = 0x02;
		private const byte IsPositiveMask         = 0x04;
		private const byte IsOneMask              = 0x08;
		private const byte IsMinusOneMask         = 0x10;
		private const byte IsNumberMask           = 0x20;

		/// <summary>
		/// Holds the bit masks above; with no sign bit set, the state reads as an error.
		/// </summary>
		private readonly byte flags;
		/// <summary>
		/// Stored as a byte, which every TypeCode value fits.
		/// </summary>
		private readonly byte typeCode;


		public static NumberState FromObject(object value)
		{
			if (value != null)
			{
				var typeCode = Type.GetTypeCode(value.GetType());
				// Set only for the pseudo-number cases, so the catch below can tell them apart
				// from real numbers.
				bool isNumber = false;

				try
				{
					switch (typeCode)
					{
						case TypeCode.Char:
							isNumber = true;
							return new NumberState(Convert.ToChar(value));

						case TypeCode.String:
							isNumber = true;
							return new NumberState(Convert.ToString(value));

						case TypeCode.Byte:
							return new NumberState(Convert.ToByte(value));

						case TypeCode.Int16:
							return new NumberState(Convert.ToInt16(value));

						case TypeCode.Int32:
							return new NumberState(Convert.ToInt32(value));

						case TypeCode.SByte:
							return new NumberState(Convert.ToSByte(value));

						case TypeCode.Decimal:
							return new NumberState(Convert.ToDecimal(value));

						case TypeCode.Double:
							return new NumberState(Convert.ToDouble(value));

						case TypeCode.Int64:
							return new NumberState(Convert.ToInt64(value));

						case TypeCode.Single:
							return new NumberState(Convert.ToSingle(value));

						case TypeCode.UInt16:
							return new NumberState(Convert.ToUInt16(value));

						case TypeCode.UInt32:
							return new NumberState(Convert.ToUInt32(value));

						case TypeCode.UInt64:
							return new NumberState(Convert.ToUInt64(value));

						case TypeCode.Boolean:
							isNumber = true;
							return new NumberState(Convert.ToBoolean(value));

						case TypeCode.DateTime:
							isNumber = true;
							var dateTime = Convert.ToDateTime(value);
							// A value with no time part is compared with today, and any other
							// value with now, each in the value's own Kind; a UTC value is read
							// against the UTC clock. A date equal to today therefore reads as zero.
							var now = dateTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
							return dateTime == dateTime.Date ? new NumberState(dateTime, DateTime.SpecifyKind(now.Date, dateTime.Kind)) : new NumberState(dateTime, DateTime.SpecifyKind(now, dateTime.Kind));

						case TypeCode.Object:
							if (value is TimeSpan)
							{
								isNumber = true;
								return new NumberState((TimeSpan)value);
							}
							break;
					}

					// Unknown object
				}
				catch
				{
					// On a failed conversion the result keeps the type but no sign bits, so
					// IsError is true. The number bit is set for real numeric types and left clear
					// for the pseudo-number ones.
					return new NumberState(typeCode, isNumber == false);
				}
			}

			// Null, DBNull and objects other than TimeSpan reach here; TypeCode.Empty makes
			// IsNumberOrPseudoNumber false.
			return new NumberState(TypeCode.Empty, false);
		}


		/// <summary>
		/// Chaining to this() zeroes both fields before flags are added, which a struct constructor
		/// needs before it may use this.
		/// </summary>
		private NumberState(TypeCode typeCode, bool isNumber = true)
			: this()
		{
			this.typeCode = (byte)typeCode;

			if (isNumber)
				this.flags |= IsNumberMask;
		}

		/// <summary>
		/// Compares against the supplied reference instead of zero, and never sets the one or
		/// minus-one bits.
		/// </summary>
		public NumberState(DateTime value, DateTime reference)
			: this(TypeCode.DateTime, false)
		{
			TimeSpan difference = value - reference;
			if (difference < TimeSpan.Zero)
				this.flags |= IsNegativeMask;
			else if (difference == TimeSpan.Zero)
				this.flags |= IsZeroMask;
			else
				this.flags |= IsPositiveMask;
		}

		/// <summary>
		/// Recorded under TypeCode.Object, since TimeSpan has no TypeCode of its own.
		/// </summary>
		public NumberState(TimeSpan timeSpan)
			: this(TypeCode.Object, false)
		{
			if (timeSpan < TimeSpan.Zero)
				this.flags |= IsNegativeMask;
			else if (timeSpan == TimeSpan.Zero)
				this.flags |= IsZeroMask;
			else
				this.flags |= IsPositiveMask;
		}

		public NumberState(float value)
			: this(TypeCode.Single, true)
		{
			// NaN sets no sign bit, so it reads as an error while still counting as a number.
			if (float.IsNaN(value))
				return;

			if (value < 0)
			{
				this.flags |= IsNegativeMask;
				// The negative branch is tested first, so the 1e-6 tolerance only widens zero
				// upward: 1e-7f reads as zero, but -1e-7f reads as negative.
				if (Math.Abs(value + 1) < 0.000001f)
					this.flags |= IsMinusOneMask;
			}
			else if (Math.Abs(value) < 0.000001f)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (Math.Abs(value - 1) < 0.000001f)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(double value)
			: this(TypeCode.Double, true)
		{
			this.flags |= GetStateFromDouble(value);
		}

		/// <summary>
		/// Same rules as the float constructor, in double precision; positive infinity reads as
		/// positive and negative infinity as negative.
		/// </summary>
		private static byte GetStateFromDouble(double value)
		{
			byte flags = 0;

			if (double.IsNaN(value))
				return flags;

			if (value < 0)
			{
				flags = IsNegativeMask;
				if (Math.Abs(value + 1) < 0.000001)
					flags |= IsMinusOneMask;
			}
			else if (Math.Abs(value) < 0.000001)
			{
				flags = IsZeroMask;
			}
			else
			{
				flags = IsPositiveMask;
				if (Math.Abs(value - 1) < 0.000001)
					flags |= IsOneMask;

			}

			return flags;
		}

		public NumberState(int value)
			: this(TypeCode.Int32, true)
		{
			if (value < 0)
			{
				this.flags |= IsNegativeMask;
				if (value == -1)
					this.flags |= IsMinusOneMask;
			}
			else if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == +1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(long value)
			: this(TypeCode.Int64, true)
		{
			if (value < 0)
			{
				this.flags |= IsNegativeMask;
				if (value == -1)
					this.flags |= IsMinusOneMask;
			}
			else if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == +1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(decimal value)
			: this(TypeCode.Decimal, true)
		{
			this.flags |= GetStateFromDecimal(value);
		}

		/// <summary>
		/// The comparison is exact, and decimal equality ignores scale, so 1.0m and 1.00m both set
		/// the one bit.
		/// </summary>
		private static byte GetStateFromDecimal(decimal value)
		{
			byte flags;

			if (value < 0)
			{
				flags = IsNegativeMask;
				if (value == -1)
					flags |= IsMinusOneMask;
			}
			else if (value == 0)
			{
				flags = IsZeroMask;
			}
			else
			{
				flags = IsPositiveMask;
				if (value == +1)
					flags |= IsOneMask;
			}

			return flags;
		}

		/// <summary>
		/// Unsigned types can only be zero or positive, so the negative and minus-one bits are
		/// never set here.
		/// </summary>
		public NumberState(ulong value)
			: this(TypeCode.UInt64, true)
		{
			if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == 1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(byte value)
			: this(TypeCode.Byte, true)
		{
			if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == 1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(sbyte value)
			: this(TypeCode.SByte, true)
		{
			if (value < 0)
			{
				this.flags |= IsNegativeMask;
				if (value == -1)
					this.flags |= IsMinusOneMask;
			}
			else if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == 1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(short value)
			: this(TypeCode.Int16, true)
		{
			if (value < 0)
			{
				this.flags |= IsNegativeMask;
				if (value == -1)
					this.flags |= IsMinusOneMask;
			}
			else if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == +1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(ushort value)
			: this(TypeCode.UInt16, true)
		{
			if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == 1)
					this.flags |= IsOneMask;
			}
		}

		public NumberState(uint value)
			: this(TypeCode.UInt32, true)
		{
			if (value == 0)
			{
				this.flags |= IsZeroMask;
			}
			else
			{
				this.flags |= IsPositiveMask;
				if (value == 1)
					this.flags |= IsOneMask;
			}
		}


		/// <summary>
		/// A string is a pseudo-number; empty or all-space text keeps no sign bit and reads as an
		/// error.
		/// </summary>
		public NumberState(string value)
			: this(TypeCode.String, false)
		{
			if (value.Length == 0)
				return;

			int iCharStart = 0;
			for (; iCharStart < value.Length; ++iCharStart)
				if (!char.IsWhiteSpace(value[iCharStart]))
					break;

			// All spaces
			if (iCharStart == value.Length)
				return;

			// Scans to the next whitespace, so only the first word counts: "  yes please" becomes
			// "yes" and "12 apples" becomes "12".
			int iCharEnd = iCharStart + 1;
			for (; iCharEnd < value.Length; ++iCharEnd)
				if (char.IsWhiteSpace(value[iCharEnd]))
					break;

			--iCharEnd;

			int iStringLength = iCharEnd - iCharStart + 1;
			if (iStringLength < value.Length)
				value = value.Substring(iCharStart, iStringLength);

			// Words are matched case-insensitively through ToLowerInvariant, so "YES" and "Yes"
			// both read as one.
			switch (value.ToLowerInvariant())
			{
				case "n":
				case "no":
				case "f":
				case "false":
				case "0":
					this.flags |= IsZeroMask;
					return;

				case "y":
				case "yes":
				case "t":
				case "true":
				case "1":
					this.flags |= (byte)(IsPositiveMask | IsOneMask);
					return;

				case "-1":
					this.flags |= (byte)(IsNegativeMask | IsMinusOneMask);
					return;
			}

			decimal decimalValue;
			// decimal.TryParse uses the current culture and allows no exponent, so text like "1e5"
			// falls through to double.TryParse, which accepts it. Text that neither can parse
			// keeps no sign bit.
			if (decimal.TryParse(value, out decimalValue))
			{
				this.flags |= GetStateFromDecimal(decimalValue);
				return;
			}

			double doubleValue;
			if (double.TryParse(value, out doubleValue))
			{
				this.flags |= GetStateFromDouble(doubleValue);
				return;
			}
		}

		public NumberState(char value)
			: this(TypeCode.Char, false)
		{
			// Matching is case-sensitive per listed letter; any other character, including digits
			// other than 0 and 1, reads as an error.
			switch (value)
			{
				case '0':
				case 'f':
				case 'F':
				case 'n':
				case 'N':
					this.flags |= IsZeroMask;
					return;

				case '1':
				case 't':
				case 'T':
				case 'y':
				case 'Y':
					this.flags |= (byte)(IsPositiveMask | IsOneMask);
					return;
			}
		}

		public NumberState(bool value)
			: this(TypeCode.Boolean, false)
		{
			if (value == false)
			{
				// Plain assignment works here because the chained constructor was given isNumber
				// false and set no bits.
				this.flags = IsZeroMask;
			}
			else
			{
				flags = (byte)(IsPositiveMask | IsOneMask);
			}
		}

		public bool IsNegative
		{
			get { return (this.flags & IsNegativeMask) != 0; }
		}

		public bool IsZero
		{
			get { return (this.flags & IsZeroMask) != 0; }
		}

		public bool IsPositive
		{
			get { return (this.flags & IsPositiveMask) != 0; }
		}

		public bool IsOne
		{
			get { return (this.flags & IsOneMask) != 0; }
		}

		public bool IsMinusOne
		{
			get { return (this.flags & IsMinusOneMask) != 0; }
		}

		public TypeCode TypeCode
		{
			get { return (TypeCode)this.typeCode; }
		}

		public bool IsError
		{
			// True when no sign bit was set: failed conversions, NaN, unparseable text, unmatched
			// chars and the default value.
			get { return !this.IsNegative && !this.IsPositive && !this.IsZero; }
		}

		public bool IsNumberOrPseudoNumber
		{
			// TypeCode.Empty is 0, so default(NumberState) also reads as neither a number nor a
			// pseudo-number.
			get { return this.TypeCode != TypeCode.Empty; }
		}

		public bool IsPseudoNumber
		{
			get { return this.IsNumberOrPseudoNumber && !this.IsNumber; }
		}

		public bool IsNumber
		{
			get { return (this.flags & IsNumberMask) != 0; }
		}

		public bool IsFloatingPointNumber
		{
			get { return this.TypeCode == TypeCode.Double || this.TypeCode == TypeCode.Single; }
		}

		public bool IsDecimalNumber
		{
			get { return this.TypeCode == TypeCode.Decimal; }
		}

		public bool IsIntegralNumber
		{
			// Relies on the number bit, so strings, chars and other pseudo-numbers are never
			// integral even when they hold "1".
			get { return this.IsNumber && !this.IsFloatingPointNumber && !this.IsDecimalNumber; }
		}
	}
}
