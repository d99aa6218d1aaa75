/*
 * Passes policy data requests (cash-flow rules, premium dates, fund values, policy master data) to
 * one PolicyCommonLibDataAccessDAL built over the DataLib given to the constructor. Each method
 * forwards its arguments and returns the result unchanged, with no try block, so exceptions pass
 * straight out to the caller. An instance reuses the same data-access object for every call
 * instead of building one per call.
 */
using System.Data;

using Bralerio.Shared;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold.WM;

using Bralerio.AppServices.DataAccess.IDAL.VMGold.WM;

namespace Bralerio.AppServices.DataAccess.AccessDAL.VMGold.WM
{
    public class PolicyCommonLibAccessDAL : IPolicyCommonLibDAL
    {
        private DataLib dataLibrary = null;
        private PolicyCommonLibDataAccessDAL policyCommonLibDataDAL = null;

        public PolicyCommonLibAccessDAL(DataLib dataLib)
		{
			dataLibrary= dataLib;
            // The field is always null at this point in a new instance, so the test always passes
            // and exactly one data-access object is created per instance.
            if (policyCommonLibDataDAL == null)
            {
                policyCommonLibDataDAL = new PolicyCommonLibDataAccessDAL(dataLibrary);
            }
		}
        public DataTable GetProductCashFlowRules(DBParameters parameters)
        {
            return policyCommonLibDataDAL.GetProductCashFlowRules(parameters);
        }
        public bool IsPremDepoOrRecordUpdated(int poliKey)
        {
            return policyCommonLibDataDAL.IsPremDepoOrRecordUpdated(poliKey);
        }
        public void SaveNextPremiumDate(object fupDate, object dueDate, int policyKey, IDbTransaction trans)
        {
            policyCommonLibDataDAL.SaveNextPremiumDate(fupDate, dueDate, policyKey, trans);
        }
        public void SaveNextPremiumDate(object fupDate, object dueDate, int policyKey)
        {
            // Same save as the overload above, but with null passed in place of the transaction.
            policyCommonLibDataDAL.SaveNextPremiumDate(fupDate, dueDate, policyKey,null);
        }
        public DataTable GetPolicyFundValues(object policyKey)
        {
            return policyCommonLibDataDAL.GetPolicyFundValues(policyKey);
        }
        /// <summary>
        /// Overloads are picked by static type: an argument typed as string binds here, and any
        /// other type binds to the object overload above.
        /// </summary>
        public DataTable GetPolicyFundValues(string whereClause)
        {
            return policyCommonLibDataDAL.GetPolicyFundValues(whereClause);
        }
        public bool TransferLIFundNAVToWMagicDB(string mdbFilePath, int fundID, IDbTransaction transaction)
        {
            return policyCommonLibDataDAL.TransferLIFundNAVToWMagicDB(mdbFilePath, fundID, transaction);
        }
        public DataSet LifePolicyMasterDataGet(object parameters)
        {
            return policyCommonLibDataDAL.LifePolicyMasterDataGet(parameters);
        }
        public DataTable GetAllPolicies()
        {
            return policyCommonLibDataDAL.GetAllPolicies();
        }
    }
}
