using System;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	/// Helpers for values read from the database.
	/// </summary>
	public static class DBLibrary
	{
		/// <summary>
		/// Gives defaultValue for null or DBNull, else value converted to type.
		/// </summary>
		public static object IsNull(object value, Type type, object defaultValue)
		{
			if (value == null || value == DBNull.Value)
				return defaultValue;
			return Convert.ChangeType(value, type);
		}
	}
}
