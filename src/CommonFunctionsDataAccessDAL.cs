using System;
using System.Data; 
using System.Data.OleDb;
using System.Globalization;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold.WM.CommonLibrary;
using Bralerio.Shared.CommonLibrary;
using Bralerio.AppServices.Exception;
namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Helper for the mutual fund data layer: temporary ID tables, date arithmetic, settings,
	/// holidays, version checks and add-on licences, all run through the DataLib passed in.
	/// </summary>
	internal class CommonFunctionsDataAccessDAL
	{
		/// <summary>
		/// This value is used to represent Mutual Funds type in the eqtFundType table
		/// </summary>
		private const byte MUTUAL_FUND = 2;

		private const byte PREMIUM_POSTING = 1;

		/// <summary>
		/// This value is used to represent Fixed Income type in the eqtFundType table
		/// </summary>
		private const byte FIXED_INCOME = 4;
		/// <summary>
		/// Key to encrypt decrypt
		/// </summary>
		private const string KEY = "<encryption-key>";
		
		/// <summary>
		/// Every query in this class goes through this instance, so it must be set by the
		/// constructor before any method is called.
		/// </summary>
		private DataLib dataLibrary = null;

		internal CommonFunctionsDataAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		//***********************************************************************************/
		//	PURPOSE		: To return difference of two dates.
		//	OVERLOADING	: DateDiff()
		//	INPUT PARMS	: DateDiff,firstDate,secondDate
		//	OUTPUT PARMS	: integer value.
		//***********************************************************************************/
		internal int DateDiff(DateDiffType dateDiffType, DateTime firstDate, DateTime secondDate)
		{
			// Three parameters in a fixed order: unit, first date, second date. The stored
			// procedure binds them by position.
			IDbDataParameter[] parameters = null;
			int dateDiff = 0;
			object result = 0;

			try
			{
				parameters = new OleDbParameter[3];

				// Any DateDiffType other than Day, Month or Year leaves slot 0 null, and the array
				// is still passed to the stored procedure.
				if (dateDiffType == DateDiffType.Day)
					parameters[0] = new OleDbParameter("@unit", "D");
				else if (dateDiffType == DateDiffType.Month)
					parameters[0] = new OleDbParameter("@unit", "M");
				else if (dateDiffType == DateDiffType.Year)
					parameters[0] = new OleDbParameter("@unit", "YYYY");

				// Both dates are sent as dd/MM/yyyy text, not as DateTime values, so the procedure
				// receives day-first strings.
				parameters[1] = new OleDbParameter("@firstDate", firstDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
				parameters[2] = new OleDbParameter("@secondDate", secondDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

				result = dataLibrary.ExecuteScalar(CommandType.StoredProcedure, "spDateDiffGet", parameters);

				// A DBNull result gives 0.
				if (result != DBNull.Value)
					dateDiff = Convert.ToInt32(result);
			}
			catch
			{
				throw;
			}
			finally
			{
				parameters = null;
			}

			return dateDiff;
		}

        /// <summary>
        /// Drops and recreates tableName as a one-column table (IDFld Double), then returns the
        /// same name. The caller's connection is used, so the table belongs to that connection's
        /// database.
        /// </summary>
        internal string CreateTemp(IDbConnection conn, string tableName)
        {
            string strQuery = null;
            string dropTable = null;
            string tempTableName = tableName;

            try
            {
                // The drop runs first so a table left by an earlier run does not make CREATE TABLE
                // fail. An OleDbException here, such as when the table does not exist, is
                // swallowed.
                dropTable = "Drop Table " + tempTableName.ToString() + "";
                dataLibrary.ExecuteNonQuery(conn, CommandType.Text, dropTable);
            }
            catch (OleDbException eX)
            { }

            try
            {
                // tableName is concatenated into the SQL unquoted, so it must be a plain
                // identifier.
                strQuery = "CREATE TABLE " + tempTableName + "( IDFld Double )";
                dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQuery);
            }
            catch
            {
                throw;
            }

            return tempTableName;
        }
        /// <summary>
		/// This method will create a temporary table and populates it with IDs received in a dataTable
		/// Note that: When no column name is given, the second column is used as ID
		/// </summary>
		internal string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName)
		{
			// CreateTemp always empties the table first, so calling this again replaces the IDs
			// rather than adding to them.
			string strQuery = CreateTemp(conn, tableName);
			string strData = null;
			string strQueryInsert = null;

			try
			{
				// Each row becomes its own INSERT statement. With no rows the table is left empty
				// and its name is still returned.
				for(int idIndex = 0; idIndex < tblID.Rows.Count; idIndex++)
				{
					// An empty or null columnName means column index 1 is read, which is the
					// second column, not the first.
					if (columnName == "" || columnName == null)
						strData = tblID.Rows[idIndex][1].ToString();
					else
						strData = tblID.Rows[idIndex][columnName].ToString();

					strQueryInsert = "INSERT INTO " + strQuery + " VALUES (" + Convert.ToDouble(strData).ToString(CultureInfo.InvariantCulture) + ")";
					dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQueryInsert);
				}

			}
			catch
			{
				throw;
			}
			return strQuery;
		}

        /// <summary>
        /// This method will create a temporary table and populates it with IDs received in a dataView
        /// Note that: When no column name is given, the second column is used as ID
        /// </summary>
        internal string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName)
        {
            // DataView version of the method above. It reads the rows visible through the view, in
            // the view's sort order and filter.
            string strQuery = CreateTemp(conn, tableName);
            string strData = null;
            string strQueryInsert = null;
            int count = 0;
            // The count is taken once, before the loop, so rows added to the view during the loop
            // are not inserted.
            count = viewID.Count;
            try
            {
                for (int idIndex = 0; idIndex < count; idIndex++)
                {
                    if (columnName == "" || columnName == null)
                        strData = viewID[idIndex].Row[1].ToString();
                    else
                        strData = viewID[idIndex].Row[columnName].ToString();

                    strQueryInsert = "Insert Into " + strQuery + " values  (" + Convert.ToDouble(strData).ToString(CultureInfo.InvariantCulture) + ")";
                    dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQueryInsert);
                }
            }
            catch
            {
                throw;
            }
            return strQuery;
        }


        /// <summary>
        /// This method will drop an existing table and create a new table with the specified column(s)
        /// </summary>
        internal void CreateTempTable(IDbConnection conn, string tableName, string commaSeperatedColumnsWithItsType, IDbTransaction transaction)
        {
            string strQuery = null;
            try
            {
                // A failed drop is ignored so that CREATE always runs on a fresh table.
                strQuery = "DROP TABLE " + tableName;
                if (transaction == null)
                    dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQuery);
                else
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strQuery);
            }
            catch (OleDbException eX)
            { }

            try
            {
                strQuery = "CREATE TABLE " + tableName + "( " + commaSeperatedColumnsWithItsType + " )";
                if (transaction == null)
                    dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQuery);
                else
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strQuery);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Any error is swallowed, so dropping a table that does not exist is a silent no-op.
        /// </summary>
        internal void DropTempTable(IDbConnection conn, string tableName, IDbTransaction transaction)
        {
            string strQuery = "";
            try
            {
                strQuery = "DROP TABLE " + tableName;
                if (transaction == null)
                    dataLibrary.ExecuteNonQuery(conn, CommandType.Text, strQuery);
                else
                    dataLibrary.ExecuteNonQuery(transaction, CommandType.Text, strQuery);
            }
            catch
            { }
        }
        //***********************************************************************************/
		//	OVERLOADING	:	GetApplicationSetting()
		//	PURPOSE			: To returns the Application setting record
		//	INPUT PARMS		: Setting ID(int)
		//	OUTPUT PARMS	: Return DataRow.
		//***********************************************************************************/
		internal DataRow GetApplicationSetting(int settID)
		{
			DataTable dt = null;

			try
			{
				// settID is an int, so concatenating it cannot add quotes to the statement. Only
				// the first row returned is used.
				dt = dataLibrary.GetDataTable("EXECUTE spApplicationSettingGet " + settID);

				// Null or empty results both give null, so callers must check for null.
				if (dt == null || dt.Rows.Count == 0)
					return null;
				else
					return dt.Rows[0];

			}
			catch
			{
				throw;
			}
		}

        //***********************************************************************************/
        //	PURPOSE		: TO Get Date Diffrence i.e. It could be a Day, Week, Month, Quarter, Half Yearly, Yearly
        //	OVERLOADING	:
        //	INPUT PARMS	:diffrenceType,startDate,endDate,count
        //	OUTPUT PARMS:void.
        //***********************************************************************************/
        internal void GetDateDiffrence(string diffrenceType, DateTime startDate, DateTime endDate, ref int count)
        {
            // Counts by recursion how many steps of the given unit fit from startDate to endDate,
            // both ends inclusive, and adds them to count. Example: D from 1 Jan to 3 Jan adds 3.
            // M from 31 Jan to 31 Mar adds 3, because AddMonths clamps 31 Jan to 28/29 Feb.
            // Recursion depth equals the result, so long daily ranges can overflow the stack.
            try
            {
                // The round trip through dd/MMM/yyyy text drops the time of day, so only the dates
                // are compared.
                if (Convert.ToDateTime(startDate.ToString("dd/MMM/yyyy")) <= Convert.ToDateTime(endDate.ToString("dd/MMM/yyyy")))
                {
                    // An unknown unit matches no case, so count is left unchanged. A null
                    // diffrenceType throws NullReferenceException.
                    switch (diffrenceType.ToUpper())
                    {
                        case "D":
                            startDate = startDate.AddDays(1);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                        case "W":
                            startDate = startDate.AddDays(7);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                        case "M":
                            startDate = startDate.AddMonths(1);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                        case "Q":
                            startDate = startDate.AddMonths(3);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                        case "H":
                            startDate = startDate.AddMonths(6);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                        case "Y":
                            startDate = startDate.AddYears(1);
                            count = count + 1;
                            GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
                            break;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	PURPOSE		: TO Get Required Date.
        //	OVERLOADING	:
        //	INPUT PARMS	:date,frequency
        //	OUTPUT PARMS:DateTime.
        //***********************************************************************************/
        private DateTime GetRequiredDate(DateTime date, char frequency)
        {

            try
            {
                switch (frequency)
                {
                    case 'M':
                        return date.AddMonths(+1);
                    case 'Q':
                        return date.AddMonths(+3);
                    case 'H':
                        return date.AddMonths(+6);
                    case 'Y':
                        return date.AddMonths(+12);
                    case 'D':
                        return date.AddDays(+1);
                    case 'W':
                        return date.AddDays(+7);
                    case 'F':
                        return date.AddDays(+14);

                    default:
                        return date;
                }
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	OVERLOADING	: GetLastIdentityValue(IDbTransaction transaction)
        //	PURPOSE		: To returns the last added Identity value.
        //	INPUT PARMS	: 
        //	OUTPUT PARMS	: Returns the sequence no (int).
        //***********************************************************************************/
        private int GetLastIdentityValue(IDbTransaction transaction)
        {
            try
            {
                // @@Identity is read on the same transaction so that it reflects the last insert
                // made on that connection.
                return Convert.ToInt32(dataLibrary.ExecuteScalar(transaction, CommandType.Text, "SELECT @@Identity"));
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	OVERLOADING	:	GetCurrentDBVersion();
        //	PURPOSE			: To returns the database version information
        //	INPUT PARMS		: NA
        //	OUTPUT PARMS	: Return DataTable.
        //***********************************************************************************/
        internal DataTable GetCurrentDBVersion()
        {
            string query = "spCurrentDBVersionGet";
            try
            {
                return dataLibrary.GetDataTable(query, CommandType.StoredProcedure);
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	PURPOSE			: To returns the minimum database version information
        //	OVERLOADING		:	GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion)
        //	INPUT PARMS		: byte applMajorVer, byte applMinorVer, byte applBuildVersion
        //	OUTPUT PARMS	: Return DataTable.
        //***********************************************************************************/
        internal DataTable GetMinDBVersion(byte applMajorVer, byte applMinorVer, byte applBuildVersion)
        {
            DataTable dt = null;
            string strSql = "";

            try
            {
                // The three bytes are concatenated as unquoted numbers, for example "EXECUTE
                // spMinDBVersionGet 5, 2, 10".
                strSql = "EXECUTE spMinDBVersionGet " + applMajorVer + ", " + applMinorVer + ", " + applBuildVersion;
                dt = dataLibrary.GetDataTable(strSql);
            }
            catch
            {
                throw;
            }

            return dt;
        }

        //***********************************************************************************/
        //	OVERLOADING	:	GetHolidays( IDbTransaction transaction)
        //	PURPOSE			: To returns the holidays
        //	INPUT PARMS		: Transaction(IDbTransaction)
        //	OUTPUT PARMS	: Returns datatable
        //***********************************************************************************/
        internal DataTable GetHolidays(IDbTransaction trans)
        {
            try
            {
                // A null transaction means the query runs outside any transaction.
                if (trans == null)
                    return dataLibrary.GetDataTable("EXECUTE spHolidaysGet");
                else
                    return dataLibrary.GetDataTable(trans, "EXECUTE spHolidaysGet");
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	PURPOSE			: To returns the Report Theme Colors
        //	OVERLOADING		:
        //	INPUT PARMS		: 
        //	OUTPUT PARMS	: Returns DataTable.
        //***********************************************************************************/
        internal DataTable GetReportThemeColors(string reportName)
        {
            DataTable themeColorsTable = null;

            //Get the ReportThemeColor from ReportThemeColor Table
            try
            {
                // Single quotes in reportName are doubled so the name stays inside its string
                // literal.
                themeColorsTable = dataLibrary.GetDataTable("EXECUTE spReportThemeColorsGet '" + EscapeSqlString(reportName) + "'", CommandType.Text);

                return themeColorsTable;
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	OVERLOADING		: PopulateTempTable(string tempTableName, string columnName, DataTable dataTable)
        //	PURPOSE			: To Populates the temp table. It insert records to table according to the column name
        //	INPUT PARMS		: string tempTableName, string columnName, DataTable dataTable
        //	OUTPUT PARMS	: no returns
        //***********************************************************************************/
        internal void PopulateTempTable(string tempTableName, string columnName, DataTable dataTable)
        {
            object strTempValue = null;
            string strSql = null;

            try
            {
                foreach (DataRow tempRow in dataTable.Rows)
                {
                    if (columnName == "" || columnName == null)
                    {
                        // Only Int32 values are written unquoted. Every other type, including
                        // Int64, decimal and DBNull, is written as quoted text with inner quotes
                        // doubled.
                        if (tempRow[0].GetType() == typeof(Int32))
                            strTempValue = tempRow[0];
                        else
                            strTempValue = "'" + tempRow[0].ToString().Replace("'", "''") + "'";
                    }
                    else
                    {
                        if (tempRow[columnName].GetType() == typeof(Int32))
                            strTempValue = tempRow[columnName];
                        else
                            strTempValue = "'" + tempRow[columnName].ToString().Replace("'", "''") + "'";
                    }

                    strSql = "INSERT INTO " + tempTableName + " VALUES (" + strTempValue + ")";
                    dataLibrary.ExecuteNonQuery(CommandType.Text, strSql);
                }
            }
            catch
            {
                throw;
            }
        }

        //***********************************************************************************/
        //	OVERLOADING		: GetAddonLicenseInfo(AddonLicenseType addonType)
        //	PURPOSE			: To return info for License addon. If trial period is over this method
        //					  will return NULL else it will return a record

        //	INPUT PARMS		: AddonLicenseType addonType
        //	OUTPUT PARMS	: DataRow
        //***********************************************************************************/
        internal DataRow GetAddonLicenseInfo(AddonLicenseType addonType)
        {
            DataTable dataTable = null;
            string strSql = "";
            string licensekey = "";
            string secKey = "";

            string encryptedKey = "";

            Security objSecurity = null;
            DataRow dataRow = null;

            try
            {
                objSecurity = new Security();

                licensekey = GetLicenseKey(objSecurity);

                secKey = licensekey + "~" + addonType.ToString();
                encryptedKey = objSecurity.Encrypt256(KEY, secKey);

                strSql = "EXECUTE spSchemeDetailsGet '" + EscapeSqlString(encryptedKey) + "'";
                dataTable = dataLibrary.GetDataTable(strSql);

                if (dataTable != null)
                {
                    if (dataTable.Rows.Count != 0)
                    {
                        dataRow = dataTable.Rows[0];
                        // The NAV Upto column must exist in the result, otherwise the indexer
                        // throws ArgumentException.
                        if (dataRow["NAV Upto"] != null && dataRow["NAV Upto"] != DBNull.Value && dataRow["NAV Upto"].ToString() != "")
                            return dataRow;
                        else
                        {
                            // The delete uses the same encrypted key as the lookup, so it removes
                            // exactly the record that was just read.
                            strSql = "EXECUTE spWEBEXTSchemeDetailsDelete '" + EscapeSqlString(encryptedKey) + "'";
                            dataLibrary.ExecuteNonQuery(CommandType.Text, strSql);
                            dataRow = null;
                        }

                    }
                }
            }
            catch
            {
                throw;
            }
            return dataRow;
        }

        //***********************************************************************************/
        //	OVERLOADING		: GetLicenseKey(Security securityClass)
        //	PURPOSE			: Get info about WMagic licence
        //	INPUT PARMS		: Security securityClass
        //	OUTPUT PARMS	: Returns the license key (string).
        //***********************************************************************************/
        private string GetLicenseKey(Security securityClass)
        {
            string licensekey = "";
            string key = "";
            string[] decryptedKey;
            Security objSecurity = null;

            objSecurity = new Security();

            //Get the encrypted key from the settings.
            key = WMConfigSettings.GetValue("WMMSMQ");

            //Decrypt
            string decryptedMsg = objSecurity.Decrypt256(KEY, key);

            //Parse to get the keys.
            decryptedKey = decryptedMsg.Split('~');

            //Key one is the license key.
            licensekey = decryptedKey[0].ToString();

            objSecurity = null;

            return licensekey;
        }

        /// <summary>
        /// Null passes through unchanged. When it is concatenated into SQL between quotes, the
        /// result is ''.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

    }
}
