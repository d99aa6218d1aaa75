using System;

namespace Bralerio.Shared.CommonLibrary
{
	/// <summary>
	/// Common number helpers.
	/// </summary>
	public static class CommonLibrary
	{
		/// <summary>
		/// Rounds a number to 3 decimals.
		/// </summary>
		public static double ScaleUpto3(object value)
		{
			return Math.Round(Convert.ToDouble(value), 3);
		}
	}
}
