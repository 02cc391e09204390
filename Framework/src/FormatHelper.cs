/*
 * These are thin entry points for template formatting. Each call builds a fresh ObjectFormatter
 * from the template and options, then formats either one target or every item of a list with it,
 * so no parsed state is kept between calls.
 */
using System;
using System.Collections;
using Framework.Formatting;

namespace Framework
{
	public static class FormatHelper
	{
		public static string Format(string template, object target, IFormatProvider formatProvider = null, bool globalDependency = false, int maximumLength = 0, System.Collections.Generic.Dictionary<string, object> namedTargets = null, params object[] additionalTargets)
		{
			return new ObjectFormatter(template, formatProvider, globalDependency, namedTargets, additionalTargets).Format(target, maximumLength);
		}

		public static string[] FormatList(string template, IList targets, IFormatProvider formatProvider = null, bool globalDependency = false, int maximumLength = 0, System.Collections.Generic.Dictionary<string, object> namedTargets = null, params object[] additionalTargets)
		{
			return new ObjectFormatter(template, formatProvider, globalDependency, namedTargets, additionalTargets).FormatList(targets, maximumLength);
		}
	}
}
