using System;

namespace Bralerio.Shared.VMGold.WM.CommonLibrary
{
	/// <summary>
	/// The application's own settings.
	/// </summary>
	public static class WMConfigSettings
	{
		/// <summary>
		/// Gives the setting of that name from the application's runtime configuration
		/// (AppContext); throws InvalidOperationException when it is missing or empty.
		/// </summary>
		public static string GetValue(string key)
		{
			string value = AppContext.GetData(key) as string;

			if (string.IsNullOrEmpty(value))
				throw new InvalidOperationException("The setting " + key + " is not configured.");
			return value;
		}
	}
}
