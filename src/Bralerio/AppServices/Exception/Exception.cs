using System.Collections.ObjectModel;
using System.Linq;

namespace Bralerio.AppServices.Exception
{
	/// <summary>
	/// Kind of error.
	/// </summary>
	public enum ErrorTypes
	{
		InvalidData
	}

	/// <summary>
	/// Severity of an error.
	/// </summary>
	public enum SeverityTypes
	{
		Application
	}

	/// <summary>
	/// One error: its kind, severity, number, key and message.
	/// </summary>
	public class Error
	{
		#region Constructor
		public Error(ErrorTypes errorType, SeverityTypes severity, int number, string key, string message)
		{
			ErrorType = errorType;
			Severity = severity;
			Number = number;
			Key = key;
			Message = message;
		}
		#endregion

		#region Properties
		public ErrorTypes ErrorType { get; }
		public SeverityTypes Severity { get; }
		public int Number { get; }
		public string Key { get; }
		public string Message { get; }
		#endregion
	}

	/// <summary>
	/// The errors that one Exception carries.
	/// </summary>
	public class ErrorCollection : Collection<Error>
	{
	}

	/// <summary>
	/// An exception carrying errors; its message gives each error as "key: message", one a line.
	/// </summary>
	public class Exception : System.Exception
	{
		#region Constructor
		public Exception(ErrorCollection errors)
		{
			Errors = errors;
		}
		#endregion

		#region Properties
		public ErrorCollection Errors { get; }

		public override string Message
		{
			get { return string.Join("\n", Errors.Select(error => error.Key + ": " + error.Message)); }
		}
		#endregion
	}
}
