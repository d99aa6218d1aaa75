using System;
using System.Data;
using System.Data.OleDb;

namespace Bralerio.Shared.DataAccess
{
	/// <summary>
	/// Runs the DAL's commands against the Access database named by an OLE DB connection string
	/// (Provider=Microsoft.Jet.OLEDB.4.0;Data Source=file). A call given a transaction runs on it
	/// and its connection, a call given a connection runs on it; without either, the call runs on
	/// the library's own connection, opened on first use and kept open.
	/// </summary>
	public class DataLib
	{
		#region "Member Variables"
		private string connectionString = null;
		private OleDbConnection ownConnection = null;
		#endregion

		#region "Constructor"
		public DataLib(string connectionString)
		{
			this.connectionString = connectionString;
		}
		#endregion

		#region "Public Methods"
		/// <summary>
		/// Returns a new open connection; the caller begins its own transactions on it.
		/// </summary>
		public IDbConnection GetConnection()
		{
			OleDbConnection connection = new OleDbConnection(connectionString);
			connection.Open();
			return connection;
		}

		public object ExecuteScalar(CommandType commandType, string commandText)
		{
			return ExecuteScalar(commandType, commandText, null);
		}

		public object ExecuteScalar(CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			return CreateCommand(null, null, commandType, commandText, parameters).ExecuteScalar();
		}

		public object ExecuteScalar(IDbTransaction transaction, CommandType commandType, string commandText)
		{
			return CreateCommand(transaction, null, commandType, commandText, null).ExecuteScalar();
		}

		public int ExecuteNonQuery(CommandType commandType, string commandText)
		{
			return ExecuteNonQuery(commandType, commandText, null);
		}

		public int ExecuteNonQuery(CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			return CreateCommand(null, null, commandType, commandText, parameters).ExecuteNonQuery();
		}

		public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText)
		{
			return ExecuteNonQuery(transaction, commandType, commandText, null);
		}

		public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			return CreateCommand(transaction, null, commandType, commandText, parameters).ExecuteNonQuery();
		}

		public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
		{
			return CreateCommand(null, connection, commandType, commandText, null).ExecuteNonQuery();
		}

		public DataTable GetDataTable(string commandText)
		{
			return GetDataTable(null, commandText, CommandType.Text);
		}

		public DataTable GetDataTable(string commandText, CommandType commandType)
		{
			return GetDataTable(null, commandText, commandType);
		}

		public DataTable GetDataTable(string commandText, string tableName)
		{
			DataTable dataTable = GetDataTable(null, commandText, CommandType.Text);
			dataTable.TableName = tableName;
			return dataTable;
		}

		public DataTable GetDataTable(IDbTransaction transaction, string commandText)
		{
			return GetDataTable(transaction, commandText, CommandType.Text);
		}

		public DataTable GetDataTable(IDbTransaction transaction, string commandText, CommandType commandType)
		{
			DataTable dataTable = new DataTable();
			new OleDbDataAdapter(CreateCommand(transaction, null, commandType, commandText, null)).Fill(dataTable);
			return dataTable;
		}
		#endregion

		#region "Private Methods"
		/// <summary>
		/// Builds the command on the transaction given, else on the connection given, else on the
		/// library's own connection. A stored procedure's name is trimmed; its parameters are bound
		/// in the order given.
		/// </summary>
		private OleDbCommand CreateCommand(IDbTransaction transaction, IDbConnection connection, CommandType commandType, string commandText, IDbDataParameter[] parameters)
		{
			OleDbCommand command = null;

			if (transaction != null)
				connection = transaction.Connection;
			if (connection == null)
			{
				if (ownConnection == null || ownConnection.State != ConnectionState.Open)
					ownConnection = (OleDbConnection)GetConnection();
				connection = ownConnection;
			}

			command = new OleDbCommand(commandType == CommandType.StoredProcedure ? commandText.Trim() : commandText, (OleDbConnection)connection, (OleDbTransaction)transaction);
			command.CommandType = commandType;
			if (parameters != null)
			{
				foreach (IDbDataParameter parameter in parameters)
					command.Parameters.Add(parameter);
			}
			return command;
		}
		#endregion
	}
}
