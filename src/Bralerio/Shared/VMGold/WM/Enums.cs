namespace Bralerio.Shared.VMGold.WM
{
	/// <summary>
	/// Unit in which DateDiff counts; the data layer sends it as "D", "M" or "YYYY".
	/// </summary>
	public enum DateDiffType
	{
		Day,
		Month,
		Year
	}

	/// <summary>
	/// A licence add-on; its name goes into the add-on's licence key. The code names none.
	/// </summary>
	public enum AddonLicenseType
	{
	}

	/// <summary>
	/// Kind of investment.
	/// </summary>
	public enum Category
	{
		MutualFund,
		Insurance,
		FixedIncome,
		SingleInvestment
	}

	/// <summary>
	/// Alert type, sent to the database as its byte value.
	/// </summary>
	public enum WMAlertTypes
	{
		SIPAlert,
		ValuationAlertSIP
	}

	/// <summary>
	/// Alert status, sent to the database as its byte value. The code names none.
	/// </summary>
	public enum WMAlertStatus
	{
	}

	/// <summary>
	/// Document type, sent to spDocumentsDelete as its byte value. The code names none.
	/// </summary>
	public enum WMDocumentsType
	{
	}

	/// <summary>
	/// Kind of single-investment transaction.
	/// </summary>
	public enum SITranType
	{
		Payment,
		Withdrawal
	}

	/// <summary>
	/// Byte held in a row's RowStatus column; any value but Delete saves the row.
	/// </summary>
	public enum RowStatus
	{
		Delete = 1
	}

	/// <summary>
	/// Edition of the application; any value but EzyRiches (0, say) keeps the one scheme row.
	/// </summary>
	public enum WMEditionType
	{
		EzyRiches = 1
	}

	/// <summary>
	/// Kind of imported record, sent to spMFImpoDataMappDelete; distinct from ImportType.
	/// </summary>
	public enum ImportTablesRef
	{
		AMC = 1,
		Fund = 2,
		Brokers = 3
	}

	/// <summary>
	/// Kind of imported record, sent to spMFImpoDataMappDelete; distinct from ImportTablesRef.
	/// </summary>
	public enum ImportType
	{
		Account = 4
	}

	/// <summary>
	/// Stock exchange, as SWSTBhav.ExchType holds it.
	/// </summary>
	public enum ExchangeType
	{
		BSE = 1,
		NSE = 2
	}
}
