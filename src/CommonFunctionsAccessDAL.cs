using System;
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Access-layer facade for the general helpers such as date differences, temp tables, versions
	/// and holidays; each call builds a fresh CommonFunctionsDataAccessDAL over the shared DataLib.
	/// </summary>
	public class CommonFunctionsAccessDAL : ICommonFunctionsDAL
	{
		private DataLib dataLibrary = null;

		public CommonFunctionsAccessDAL(DataLib dataLib)
		{
			dataLibrary= dataLib;
		}

		public int DateDiff(DateDiffType dateDiffType, DateTime firstDate, DateTime secondDate)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// The returned int comes from the data layer; the unit is set by dateDiffType.
				return commonFunctionsDataAccessDAL.DateDiff (dateDiffType, firstDate, secondDate);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Creates new empty table with the tablename
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns>Temp table name</returns>
		public string CreateTemp(IDbConnection conn, string tableName)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// Returns the name the data layer gives the temp table, which callers must use
				// rather than the tableName they passed in.
				return commonFunctionsDataAccessDAL.CreateTemp (conn, tableName);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Creates new temp table and fills the rows with argument row(s)
		/// </summary>
		/// <param name="tableName">name of the temp table tbe created</param>
		/// <param name="tblID">DataTable to be added in this temp table (only one column)</param>
		/// <param name="columnName">columnName in temp table to be created with the values of tblID</param>
		/// <returns></returns>
		public string CreateTempTable(IDbConnection conn, string tableName, DataTable tblID, string columnName)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.CreateTempTable (conn, tableName, tblID, columnName);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Creates new temp table and fills the rows with argument row(s)
		/// </summary>
		/// <param name="tableName">name of the temp table tbe created</param>
		/// <param name="viewID">DataView to be added in this temp table (only one column)</param>
		/// <param name="columnName">columnName in temp table to be created with the values of tblID</param>
		/// <returns></returns>
		public string CreateTempTable(IDbConnection conn, string tableName, DataView viewID, string columnName)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.CreateTempTable (conn, tableName, viewID, columnName);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <param name="commaSeperatedColumnsWithItsType">comma seperated column</param>
		public void CreateTempTable(IDbConnection conn, string tableName, string commaSeperatedColumnsWithItsType)
		{			
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// Connection form: the transaction argument is null, so the table is created on
				// the connection given.
				commonFunctionsDataAccessDAL.CreateTempTable(conn, tableName, commaSeperatedColumnsWithItsType,null);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <remarks>don not call this function with connection objects other than
		/// connection against which transaction was opened used
		/// </remarks>
		/// <param name="commaSeperatedColumnsWithItsType">comma seperated column</param>
		public void CreateTempTable(IDbTransaction transaction, string tableName, string commaSeperatedColumnsWithItsType)
		{			
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// Transaction form: the connection is passed as null, so the data layer must take
				// the connection from the transaction, which is why the remark above ties the two
				// together.
				commonFunctionsDataAccessDAL.CreateTempTable(null, tableName, commaSeperatedColumnsWithItsType,transaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Drop the temp table from the database
		/// </summary>
		/// <param name="tableName"></param>
		public void DropTempTable(IDbConnection conn, string tableName)
		{			
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// The drop must run on the same connection the table was created on.
				commonFunctionsDataAccessDAL.DropTempTable(conn, tableName, null);
			}
			catch 
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <remarks>don not call this function with connection objects other than
		/// connection against which transaction was opened used
		/// </remarks>
		/// <param name="tableName"></param>
		public void DropTempTable(IDbTransaction transaction, string tableName)
		{			
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// Passing a null connection makes the data layer use the transaction's own
				// connection.
				commonFunctionsDataAccessDAL.DropTempTable(null, tableName,transaction);
			}
			catch 
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		/// <summary>
		/// Gets same row for the ApplicationSetting Table for community user
		/// </summary>
		/// <returns>datarow</returns>
		public DataRow GetApplicationSetting(int settID)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.GetApplicationSetting(settID);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		public void GetDateDiffrence(string diffrenceType, DateTime startDate, DateTime endDate, ref int count)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// The result comes back through count rather than a return value; the steps are
				// added to whatever count held before the call.
				commonFunctionsDataAccessDAL.GetDateDiffrence(diffrenceType, startDate, endDate, ref count);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		// function to check supported db version
		public DataTable GetCurrentDBVersion()
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.GetCurrentDBVersion();
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		// function to check supported db version
		public DataTable GetMinDBVersion(byte applMajorVer,byte applMinorVer, byte applBuildVersion)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// The three version bytes are passed separately, each limited to 0 to 255.
				return commonFunctionsDataAccessDAL.GetMinDBVersion(applMajorVer, applMinorVer, applBuildVersion);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		public DataTable GetHolidays(IDbTransaction trans)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.GetHolidays(trans);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		public DataTable GetHolidays()
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				// Reads holidays without a transaction.
				return commonFunctionsDataAccessDAL.GetHolidays(null);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

		public DataTable GetReportThemeColors(string reportName)
		{
			CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

			try
			{
				commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
				return commonFunctionsDataAccessDAL.GetReportThemeColors(reportName);
			}
			catch
			{
				throw;
			}
			finally
			{
				commonFunctionsDataAccessDAL = null;
			}
		}

        #region new temp table code
        /// <summary>
        /// Takes no connection or transaction, so the data layer decides which connection it writes
        /// on; the temp table must be visible on that connection.
        /// </summary>
        public void PopulateTempTable(string tempTableName, string columnName, DataTable dataTable)
        {
            CommonFunctionsDataAccessDAL commonFunctionsDataAccessDAL = null;

            try
            {
                commonFunctionsDataAccessDAL = new CommonFunctionsDataAccessDAL(dataLibrary);
                commonFunctionsDataAccessDAL.PopulateTempTable(tempTableName, columnName, dataTable);
            }
            catch
            {
                throw;
            }
            finally
            {
                commonFunctionsDataAccessDAL = null;
            }
        }
        #endregion



        public DataRow GetAddonLicenseInfo(AddonLicenseType addonType)
        {
            CommonFunctionsDataAccessDAL dataLib = null;

            try
            {
                dataLib = new CommonFunctionsDataAccessDAL(dataLibrary);
                return dataLib.GetAddonLicenseInfo(addonType);
            }
            catch
            {
                throw;
            }
            finally
            {
                dataLib = null;
            }
        }
    }
}
