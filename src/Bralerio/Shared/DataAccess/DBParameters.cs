using System;
using System.Collections.Generic;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	/// A named value.
	/// </summary>
	public class DBParameter
	{
		public string Name { get; set; }
		public object Value { get; set; }
	}

	/// <summary>
	/// Named values that a caller hands to the data layer, read by name or by position.
	/// </summary>
	public class DBParameters
	{
		#region Private Variables
		private List<DBParameter> items = new List<DBParameter>();
		#endregion

		#region Public Methods
		public void Add(string name, object value)
		{
			items.Add(new DBParameter { Name = name, Value = value });
		}

		public DBParameter Item(int index)
		{
			return items[index];
		}

		public DBParameter Item(string name)
		{
			return items.Find(item => item.Name == name) ?? throw new ArgumentException("No parameter named " + name + ".", nameof(name));
		}
		#endregion
	}
}
