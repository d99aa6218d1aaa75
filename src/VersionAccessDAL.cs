using System.Data;
using System.Data.OleDb;
using System.Resources;

using Bralerio.Shared.DataAccess;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	/// <summary>
	/// Summary description for VersionAccessDAL.
	/// </summary>
	public class VersionAccessDAL
	{
		#region "Member Variables"

		/// <summary>
		/// Stored as given and handed to each VersionAccessDataDAL this class creates.
		/// </summary>
		private DataLib dataLibrary=null;
		#endregion

		#region "Public Methods"

		public VersionAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}
		public DataRow GetWMCurrentDBVersion()
		{
			// A fresh VersionAccessDataDAL is built for each call, and any exception passes up
			// unchanged.
			VersionAccessDataDAL versionAccessDataDAL = null;
			DataRow versionDataRow = null;

			try
			{
				// Instansiation of version data access data DAL class
				versionAccessDataDAL = new VersionAccessDataDAL(dataLibrary);

				// Invoke method to retrieve version data from data access data layer
				versionDataRow = versionAccessDataDAL.GetWMCurrentDBVersion();
			}
			catch
			{
				// Catch and rethrow any unhandled exception
				throw; 
			}
			finally
			{
				// Destroy version access data DAL object(s)
				versionAccessDataDAL = null;
			}

			// Return the version data row retrieved from data access data layer
			return versionDataRow;
		}

		#endregion
	}
}
