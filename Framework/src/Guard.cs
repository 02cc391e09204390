/*
 * Argument and state checks that throw a standard exception when a condition fails and return
 * silently otherwise. Most checks come in pairs, one with a default or no message and one taking
 * the caller's message. A private nested Debug class repeats the null checks but is compiled only
 * into DEBUG builds, and NotRunning uses an interlocked flag to reject reentry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Framework.CodeAnnotations;

namespace Framework
{
	public static class Guard
	{
		/// <summary>
		/// Because this nested class is named Debug, a bare Debug call inside Guard binds here
		/// rather than to System.Diagnostics.Debug.
		/// </summary>
		private static class Debug
		{
			/// <summary>
			/// The Conditional attribute removes calls, including the evaluation of their
			/// arguments, from any build that does not define DEBUG.
			/// </summary>
			[Conditional("DEBUG")]
			public static void NotNull(object value, [InvokerParameterName]string paramName)
			{
				if (value == null)
				{
					throw new ArgumentNullException(paramName);
				}
			}

			[Conditional("DEBUG")]
			public static void NotNullInList(IEnumerable values, [InvokerParameterName]string paramName)
			{
				// A null list is accepted; only its elements are checked.
				if (values == null)
				{
					return;
				}

				foreach (object value in values)
				{
					Debug.NotNull(value, paramName);
				}
			}
		}

		#region Strings

		internal const string DefaultNotNullInListMessage = "List cannot contain a null value";
		internal const string DefaultNotNullOrEmptyMessage = "Cannot be a null or empty string";
		internal const string DefaultRunningMessage = "Already running.";

		#endregion

		public static void NotNull(object value, [InvokerParameterName]string parameterName)
		{
			if(value == null)
			{
				throw new ArgumentNullException(parameterName);
			}
		}

		public static void NotNull(object value, [InvokerParameterName]string parameterName, string message)
		{
			if(value == null)
			{
				throw new ArgumentNullException(parameterName, message);
			}
		}

		public static void ValidArgumentRange(bool validCondition, [InvokerParameterName]string parameterName)
		{
			if(validCondition)
				return;

			throw new ArgumentOutOfRangeException(parameterName);
		}

		public static void ValidArgumentRange(bool validCondition, [InvokerParameterName]string parameterName, string message)
		{
			if(validCondition)
				return;

			throw new ArgumentOutOfRangeException(parameterName, message);
		}

		/// <summary>
		/// MoveNext on a fresh enumerator reports whether at least one element exists; for a lazy
		/// sequence this starts producing items.
		/// </summary>
		public static void NotNullOrEmpty(IEnumerable list, [InvokerParameterName]string parameterName)
		{
			NotNull(list, parameterName);
			if(!list.GetEnumerator().MoveNext())
			{
				throw new ArgumentOutOfRangeException(parameterName, DefaultNotNullOrEmptyMessage);
			}
		}

		public static void NotNullOrEmpty(IEnumerable list, [InvokerParameterName]string parameterName, string message)
		{
			NotNull(list, parameterName);
			if(!list.GetEnumerator().MoveNext())
			{
				throw new ArgumentOutOfRangeException(parameterName, message);
			}
		}

		/// <summary>
		/// A string argument picks this overload over the IEnumerable one, so only Length is read
		/// rather than enumerating the characters.
		/// </summary>
		public static void NotNullOrEmpty(string value, [InvokerParameterName]string parameterName)
		{
			NotNull(value, parameterName);
			if(value.Length == 0)
			{
				throw new ArgumentOutOfRangeException(parameterName, DefaultNotNullOrEmptyMessage);
			}
		}

		public static void NotNullOrEmpty(string value, [InvokerParameterName]string parameterName, string message)
		{
			// The caller's message is used for both the null case and the empty case.
			NotNull(value, parameterName, message);
			if(value.Length == 0)
			{
				throw new ArgumentOutOfRangeException(parameterName, message);
			}
		}

		public static void ValidOperation(bool validCondition, string message)
		{
			if(validCondition)
				return;

			throw new InvalidOperationException(message);
		}

		public static void ValidOperation(bool validCondition, string message, string methodName)
		{
			if(validCondition)
				return;

			// For example, methodName "Start" with message "Already running." gives "Start:
			// Already running.".
			throw new InvalidOperationException(string.Format("{0}: {1}", methodName, message));
		}

		public static void NotNullInList(IEnumerable values, [InvokerParameterName]string parameterName)
		{
			NotNullInList(values, parameterName, DefaultNotNullInListMessage);
		}

		public static void NotNullInList(IEnumerable values, [InvokerParameterName]string parameterName, string message)
		{
			// As in the Debug variant, a null list passes; callers wanting a non-null list must
			// also call NotNull.
			if (values == null)
			{
				return;
			}

			foreach(object value in values)
			{
				NotNull(value, parameterName, message);
			}
		}
		/// <summary>
		/// Atomically sets the flag to 1 and throws if it was already 1, so only the first of
		/// concurrent callers gets through. Nothing here clears the flag; it stays 1 until the
		/// caller sets it back to 0.
		/// </summary>
		public static void NotRunning(ref int runFlag)
		{
			if (Interlocked.Exchange(ref runFlag, 1) == 1)
			{
				throw new InvalidOperationException(Guard.DefaultRunningMessage);
			}
		}

		public static void NotRunning(ref int runFlag, string message)
		{
			if (Interlocked.Exchange(ref runFlag, 1) == 1)
			{
				throw new InvalidOperationException(message);
			}
		}

		public static void ValidEnumValue(object value, [InvokerParameterName]string parameterName, Type enumType)
		{
			Guard.NotNull(value, "value");
			// Enum.IsDefined accepts the enum value, or a number of the underlying type, only when
			// it matches a declared member; a combination of flags with no member of its own is
			// rejected.
			if (!Enum.IsDefined(enumType, value))
			{
				throw new ArgumentException(string.Format("{0} is not a valid Enum value for Type {1}", value, enumType), parameterName);
			}
		}
		public static void ExpectedType(object value, [InvokerParameterName]string parameterName, Type expectedType)
		{
			Guard.NotNull(value, "value");

			Type valueType = value.GetType();
			if (!expectedType.IsAssignableFrom(valueType))
			{
				throw new ArgumentOutOfRangeException(parameterName, string.Format("Type mismatch: Expected '{0}', was '{1}'.", expectedType, valueType));
			}
		}

		public static void ExpectedType(object value, [InvokerParameterName]string parameterName, string message, params Type[] typeList)
		{
			Guard.NotNull(value, "value");

			// A value that is itself a Type is checked as that type, so callers may pass typeof(X)
			// instead of an instance.
			Type valueType = value is Type ? (Type)value : value.GetType();

			foreach (Type expectedType in typeList)
			{
				if (expectedType.IsAssignableFrom(valueType))
				{
					return;
				}
			}

			// Reached when no listed type is assignable, including when typeList is empty.
			throw new ArgumentOutOfRangeException(parameterName, message);
		}
	}
}
