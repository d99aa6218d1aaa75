/*
 * Implements IDeleteFunctionsDAL by forwarding most delete requests to a
 * DeleteFunctionsDataAccessDAL built on the DataLib given to the constructor. The caller's
 * transaction is passed through unchanged, so the deletes take part in whatever transaction the
 * caller controls. Each call creates a fresh DeleteFunctionsDataAccessDAL, so the only state
 * shared between calls is dataLibrary. AMC, fund and broker import-mapping deletes share one
 * DeleteFromImpoDataMapp call distinguished by an ImportTablesRef value, while accounts use their
 * own method.
 */
using System;
using System.Data;
using Bralerio.Shared;
using Bralerio.Shared.VMGold.WM;
using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;
using Bralerio.Shared.DataAccess;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    /// <summary>
    /// This class contains methods which deletes a record or multiple records based on specified conditions
    /// </summary>
    public class DeleteFunctionsAccessDAL : IDeleteFunctionsDAL
    {
        #region Private Variable
        /// <summary>
        /// Set once by the constructor and handed to every DeleteFunctionsDataAccessDAL created
        /// here; it is not checked for null in this class.
        /// </summary>
        private DataLib dataLibrary = null;
        #endregion

        #region Constructor
        public DeleteFunctionsAccessDAL(DataLib dataLib)
        {
            this.dataLibrary = dataLib;
        }
        #endregion

        #region IDeleteFunctionsDAL Members

        /// <summary>
        /// The returned flag and any exception come straight from DeleteFunctionsDataAccessDAL,
        /// since the catch only rethrows.
        /// </summary>
        public bool DeleteCustomerAccount(int accoID, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteCustomerAccount(accoID, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        public bool DeleteBankAccountByCustomer(int accoID, IDbTransaction transaction)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool DeleteDeMatAccountByCustomer(int accoID, IDbTransaction transaction)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool DeleteCreditCardByCustomer(int accoID, IDbTransaction transaction)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// RecordID and docType are passed on unchanged; this layer applies no checks of its own.
        /// </summary>
        public bool DeleteDocument(int RecordID, WMDocumentsType docType, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteDocument(RecordID, docType, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Both investorID and ecsCategoryID are forwarded as given; no validation happens at this
        /// level.
        /// </summary>
        public bool DeleteECSDetails(int investorID, int ecsCategoryID, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteECSDetails(investorID, ecsCategoryID, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Forwards noteID and the transaction unchanged to the data access class.
        /// </summary>
        public bool DeleteNotes(int noteID, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteNotes(noteID, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Passes ImportTablesRef.AMC, cast to int, as the second argument of the shared
        /// DeleteFromImpoDataMapp; the fund and broker methods below differ only in that value.
        /// </summary>
        public bool DeleteAMCFromImpoDataMapp(int amcId, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteFromImpoDataMapp(amcId, (int)ImportTablesRef.AMC, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Same path as the AMC case, with ImportTablesRef.Fund as the second argument.
        /// </summary>
        public bool DeleteFundFromImpoDataMapp(int fundId, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteFromImpoDataMapp(fundId, (int)ImportTablesRef.Fund, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Same path as the AMC case, with ImportTablesRef.Brokers as the second argument.
        /// </summary>
        public bool DeleteBrokerFromImpoDataMapp(int brokerId, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteFromImpoDataMapp(brokerId, (int)ImportTablesRef.Brokers, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }

        /// <summary>
        /// Unlike the AMC, fund and broker cases, accounts go through the dedicated
        /// DeleteAccountFromImpoDataMapp, with no ImportTablesRef value passed.
        /// </summary>
        public bool DeleteAccountFromImpoDataMapp(int accountId, IDbTransaction transaction)
        {
            DeleteFunctionsDataAccessDAL deleteFunctionsDataAccessDAL = null;

            try
            {
                deleteFunctionsDataAccessDAL = new DeleteFunctionsDataAccessDAL(dataLibrary);
                return deleteFunctionsDataAccessDAL.DeleteAccountFromImpoDataMapp(accountId, transaction);
            }
            catch
            {
                throw;
            }
            finally
            {
                deleteFunctionsDataAccessDAL = null;
            }
        }
        #endregion
    }
}
