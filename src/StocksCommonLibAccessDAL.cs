/*
 * Implements IStocksCommonLibDAL by handing each call to a StocksCommonLibDataAccessDAL built over
 * the stored DataLib. Unlike the mutual-fund facade, each method creates a fresh helper per call
 * instead of keeping one. Overloads without a transaction pass null, and GetScripPrice has no
 * transaction form at all.
 */
using System;
using System.Data;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;
using Bralerio.Shared.VMGold.WM.CommonLibrary;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
	//***********************************************************************************/
	//	File NAME		: StocksCommonLibAccessDAL.cs
	//	DATE CREATED	: Dec 24 2004
	//	PURPOSE			: To access the DB
	//*************************************************************************************/

	public class StocksCommonLibAccessDAL : IStocksCommonLibDAL
	{
		/// <summary>
		/// The only state kept between calls; each per-call helper is constructed from it.
		/// </summary>
		private DataLib dataLibrary = null;
		
		public StocksCommonLibAccessDAL(DataLib dataLib)
		{
			dataLibrary = dataLib;
		}

		public bool TransferStockPricesToWMagicDB(string mdbFilePath, int scriID, int exchange, IDbTransaction idbTransaction)
		{
			// Declared outside the try so the finally block can reach it.
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				// A new helper is made on every call, so no helper state carries from one call to
				// the next.
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				return objStocksCommonLibDataAccessDAL.TransferStockPricesToWMagicDB(mdbFilePath,scriID, exchange, idbTransaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				// Runs after the return value has been computed, so clearing the local does not
				// change what the caller receives; it also runs when the call throws.
				objStocksCommonLibDataAccessDAL = null;
			}
		}

		public bool TransferStockPricesToWMagicDB(string mdbFilePath, int scriID, int exchange)
		{
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				// The shorter overload is identical except that null takes the transaction's
				// place.
				return objStocksCommonLibDataAccessDAL.TransferStockPricesToWMagicDB(mdbFilePath,scriID, exchange, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				objStocksCommonLibDataAccessDAL = null;
			}
		}

		public DataTable GetBhavOfScrip(int scripID, DateTime fromDate, DateTime toDate, IDbTransaction idbTransaction)
		{
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				return objStocksCommonLibDataAccessDAL.GetBhavOfScrip(scripID, fromDate, toDate, idbTransaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				objStocksCommonLibDataAccessDAL = null;
			}
		}

		public DataTable GetBhavOfScrip(int scripID, DateTime fromDate, DateTime toDate)
		{
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				// GetBhavOfScrip(id, from, to) runs the helper with a null transaction.
				return objStocksCommonLibDataAccessDAL.GetBhavOfScrip(scripID, fromDate, toDate, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				objStocksCommonLibDataAccessDAL = null;
			}
		}

		public bool DeleteStocksAccountScripTransactions(int accountID, int scripID, IDbTransaction idbTransaction)
		{
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				return objStocksCommonLibDataAccessDAL.DeleteStocksAccountScripTransactions(accountID, scripID, idbTransaction);
			}
			catch
			{
				throw;
			}
			finally
			{
				objStocksCommonLibDataAccessDAL = null;
			}
		}

		public bool DeleteStocksAccountScripTransactions(int accountID, int scripID)
		{
			StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

			try
			{
				objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
				// Deletes through the helper with no transaction; the overload above passes the
				// caller's transaction instead.
				return objStocksCommonLibDataAccessDAL.DeleteStocksAccountScripTransactions(accountID, scripID, null);
			}
			catch
			{
				throw;
			}
			finally
			{
				objStocksCommonLibDataAccessDAL = null;
			}
		}

        public double GetScripPrice(int scripID, byte exchangeID, DateTime date)
        {
            StocksCommonLibDataAccessDAL objStocksCommonLibDataAccessDAL = null;

            try
            {
                objStocksCommonLibDataAccessDAL = new StocksCommonLibDataAccessDAL(dataLibrary);
                // exchangeID is a byte here, while the transfer methods above take the exchange as
                // an int.
                return objStocksCommonLibDataAccessDAL.GetScripPrice(scripID, exchangeID, date);
            }
            catch
            {
                throw;
            }
            finally
            {
                objStocksCommonLibDataAccessDAL = null;
            }
        }

	}
}
