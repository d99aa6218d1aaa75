using System;
using System.Collections.Generic;

namespace Bralerio.Shared.VMGold.Common
{
	/// <summary>
	/// Common methods of the plans.
	/// </summary>
	public static class WMCommonMethods
	{
		/// <summary>
		/// Gives the months (1 to 12, comma separated, in order) in which a plan's debits fall:
		/// every month for D, W, F and M, and every 3rd, 6th or 12th month from the start date's
		/// month for Q, H and Y. For example, Q from 5 Feb 2024 gives "2,5,8,11".
		/// </summary>
		public static string GetInvestmentMonthString(DateTime startDate, string frequency)
		{
			int step;
			List<int> months = new List<int>();

			switch (frequency)
			{
				case "D": case "W": case "F": case "M": step = 1; break;
				case "Q": step = 3; break;
				case "H": step = 6; break;
				case "Y": step = 12; break;
				default: throw new ArgumentException("Unknown frequency: " + frequency, nameof(frequency));
			}

			for (int month = 1; month <= 12; month++)
			{
				if ((month - startDate.Month) % step == 0)
					months.Add(month);
			}
			return string.Join(",", months);
		}
	}
}
