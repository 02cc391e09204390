/*
 * Computes the calendar gap between two dates as whole years, months and days, and derives ages in
 * years from it. The two dates are put in order first, so swapping the arguments never changes the
 * result. Only Year, Month and Day are read, so the time of day is ignored.
 */
using System;
using System.Globalization;
using Framework.Formatting;

namespace Framework
{
	public static class DateTimeHelper
	{
		static readonly Calendar Calendar = new GregorianCalendar();

		public static int GetAgeInYears(DateTime birthDate)
		{
			return GetAgeInYears(birthDate, DateTime.Now);
		}

		public static int GetAgeInYears(DateTime birthDate, DateTime comparePoint)
		{
			int years;
			int months;
			int days;
			// GetDifference orders its arguments itself, so a birth date after comparePoint still
			// gives a non-negative age.
			GetDifference(comparePoint, birthDate, out years, out months, out days);
			return years;
		}

		public static void GetDifference(DateTime date1, DateTime date2, out int years, out int months, out int days)
		{
			DateTime earlierDate = GetEarliestDate(date1, date2);
			DateTime laterDate = GetLatestDate(date1, date2);

			months = 12 * (laterDate.Year - earlierDate.Year) + (laterDate.Month - earlierDate.Month);

			if (laterDate.Day < earlierDate.Day)
			{
				--months;
				// When the later day falls short, a month is borrowed and the rest of the earlier
				// date's month is counted. For example, 20 Jan to 5 Mar gives 2 months, which
				// becomes 1, and days = 31 - 20 + 5 = 16.
				days = Calendar.GetDaysInMonth(earlierDate.Year, earlierDate.Month) - earlierDate.Day + laterDate.Day;
			}
			else
			{
				days = laterDate.Day - earlierDate.Day;
			}

			years = months / 12;
			months = months - years * 12;
		}

		public static DateTime GetEarliestDate(params DateTime[] dates)
		{
			DateTime earliest = dates[0];

			foreach (DateTime date in dates)
			{
				if (date < earliest)
				{
					earliest = date;
				}
			}

			return earliest;
		}

		public static DateTime GetLatestDate(params DateTime[] dates)
		{
			DateTime latest = dates[0];

			foreach (DateTime date in dates)
			{
				if (date > latest)
				{
					latest = date;
				}
			}

			return latest;
		}
	}
}
