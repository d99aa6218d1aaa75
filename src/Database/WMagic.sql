-- WMagic.sql: the schema of the MS Access (Jet) database that the data-access layer expects,
-- in Jet DDL, one statement each, ended by ';' at the end of its last line. Tables and views
-- come first; the saved queries (CREATE PROCEDURE) follow them. No rows ship in it.

-- Accounts and groups
CREATE TABLE UWAccoMast (
	AccoID COUNTER,
	AccoName TEXT(100),
	CustIdenNumb TEXT(50),
	GrouID LONG
);
CREATE TABLE UWGrouMast (
	GrouID COUNTER,
	GrouName TEXT(100),
	HeadMembID LONG
);
-- The account limit of the licence (spTotalAccountsAllowed); 0 or no row means no limit.
CREATE TABLE UWAccoAllo (
	TotaAccoAllo LONG
);
-- The account identification details (spAccountIDDetailsGet/Save): the latest row is current.
CREATE TABLE UWAccoIDDeta (
	AccoIDDetaID COUNTER,
	CustIdenNumb TEXT(50),
	ChecSum TEXT(255)
);
CREATE TABLE UWBankAccoMast (
	BankAccoID COUNTER,
	AccoID LONG
);
CREATE TABLE UWDemaAccoMast (
	DemaAccoID COUNTER,
	AccoID LONG
);
CREATE TABLE UWNotes (
	NoteID COUNTER,
	AccoID LONG
);
CREATE TABLE UWDocuments (
	DocuID COUNTER,
	RecoID LONG,
	DocuType BYTE
);
CREATE TABLE UWAssetTransaction (
	TranID COUNTER,
	AccoID LONG
);
CREATE TABLE UWAgenInfo (
	AgenID COUNTER,
	AgenLiceKey TEXT(255),
	RepoHead MEMO
);
CREATE TABLE UWBrokMast (
	BrokID COUNTER,
	BrokName TEXT(100)
);

-- Application settings, licence scheme, versions, holidays, report colours
CREATE TABLE UWApplSett (
	SettID LONG,
	SettValue TEXT(255),
	CONSTRAINT PK_UWApplSett PRIMARY KEY (SettID)
);
CREATE TABLE UWScheme (
	ScheID COUNTER,
	ScheInfo TEXT(255),
	OtheInfo MEMO
);
CREATE TABLE UWWEBEXTScheDeta (
	ScheInfo TEXT(255),
	[NAV Upto] DATETIME,
	CONSTRAINT PK_UWWEBEXTScheDeta PRIMARY KEY (ScheInfo)
);
CREATE TABLE SWDBVers (
	DBVersID COUNTER,
	DBMajoVers BYTE,
	DBMinoVers BYTE,
	DBBuilVers BYTE
);
CREATE TABLE SWApplDBVers (
	ApplMajoVers BYTE,
	ApplMinoVers BYTE,
	ApplBuilVers BYTE,
	DBMajoVers BYTE,
	DBMinoVers BYTE,
	DBBuilVers BYTE,
	CONSTRAINT PK_SWApplDBVers PRIMARY KEY (ApplMajoVers, ApplMinoVers, ApplBuilVers)
);
CREATE TABLE SWHoliMast (
	HoliDate DATETIME,
	CONSTRAINT PK_SWHoliMast PRIMARY KEY (HoliDate)
);
CREATE TABLE UWRepoThemColo (
	RepoName TEXT(100),
	ElemName TEXT(50),
	ColoValue LONG,
	CONSTRAINT PK_UWRepoThemColo PRIMARY KEY (RepoName, ElemName)
);

-- Deletion log
CREATE TABLE SWTablMast (
	TablID LONG,
	TablName TEXT(64),
	CONSTRAINT PK_SWTablMast PRIMARY KEY (TablID)
);
CREATE TABLE UWTablDataDeleLog (
	DeleLogID COUNTER,
	TablID LONG,
	PrimKeyValue LONG,
	DeleBy LONG
);

-- Alerts
CREATE TABLE UWAlerSett (
	AlerTypeID BYTE,
	SettValue LONG,
	PrevDays INTEGER,
	CONSTRAINT PK_UWAlerSett PRIMARY KEY (AlerTypeID)
);
CREATE TABLE UWAlerts (
	AlerID COUNTER,
	AlerTypeID BYTE,
	AlertTypeMasterID LONG,
	DueDate DATETIME,
	StatusID BYTE
);

-- ECS plans and their debit schedules
CREATE TABLE UWECSMast (
	ECSID COUNTER,
	ECSDesc TEXT(100),
	BankAccoID LONG,
	EcsType TEXT(1),
	Amount DOUBLE,
	ECSFreq TEXT(1),
	ECSStarDate DATETIME,
	ECSExpiDate DATETIME,
	ECSCeasDate DATETIME,
	DebiDay BYTE,
	DebiMont TEXT(100),
	ECSCate BYTE,
	InveID LONG,
	AutoPost YESNO,
	ModiBy LONG,
	SIPID LONG,
	PoliKey LONG,
	FIInveID LONG
);
CREATE TABLE UWECSDeta (
	ECSDetaID COUNTER,
	ECSID LONG,
	DueDate DATETIME,
	PropDate DATETIME,
	ECSStat TEXT(1)
);

-- Mutual funds
CREATE TABLE SWMFAMCMast (
	AMCID LONG,
	AMCShorName TEXT(50),
	CONSTRAINT PK_SWMFAMCMast PRIMARY KEY (AMCID)
);
CREATE TABLE SWMFFundMast (
	FundID LONG,
	AMCID LONG,
	FundShorName TEXT(100),
	ConsNAVOf BYTE,
	DateCons BYTE,
	CONSTRAINT PK_SWMFFundMast PRIMARY KEY (FundID)
);
CREATE TABLE SWMFTranType (
	TranTypeID BYTE,
	IsInward YESNO,
	CONSTRAINT PK_SWMFTranType PRIMARY KEY (TranTypeID)
);
CREATE TABLE SWMFNAV (
	FundID LONG,
	NAVDate DATETIME,
	NAV DOUBLE,
	SaleNAV DOUBLE,
	RepuNAV DOUBLE,
	UpdaActi TEXT(1),
	ActiDateTime DATETIME,
	CONSTRAINT PK_SWMFNAV PRIMARY KEY (FundID, NAVDate)
);
CREATE TABLE UWMFDIVIMast (
	DIVIID COUNTER,
	FundID LONG,
	RecoDate DATETIME,
	DIVIRate DOUBLE,
	CorpDIVIRate DOUBLE,
	DIVIAmou DOUBLE,
	CorpDIVIAmou DOUBLE,
	EntrMode BYTE,
	CreaOn DATETIME,
	ModiOn DATETIME,
	ModiBy LONG,
	UpdaActi TEXT(1),
	ActiDateTime DATETIME
);
CREATE TABLE UWMFFolio (
	FoliID COUNTER,
	AccoID LONG,
	FundID LONG,
	FoliNumb TEXT(50),
	BankAccoID LONG
);
CREATE TABLE UWMFSIP (
	SIPID COUNTER,
	FoliID LONG,
	StarDate DATETIME,
	EndDate DATETIME,
	CeasDate DATETIME,
	Frequency TEXT(1),
	SIPDay BYTE,
	Amount DOUBLE,
	EntrLoad DOUBLE,
	DiviOpti BYTE,
	BankAccoID LONG,
	PaymMode BYTE,
	BrokID LONG,
	ECSID LONG,
	ModiBy LONG
);
CREATE TABLE UWMFTransaction (
	TranID COUNTER,
	FoliID LONG,
	TranDate DATETIME,
	TranTypeID BYTE,
	Amount DOUBLE,
	Units DOUBLE,
	CBUnits DOUBLE,
	NettNAV DOUBLE,
	STT DOUBLE,
	DiviOpti BYTE,
	ApplNumb TEXT(50),
	LockInPeri INTEGER,
	LockInUnit TEXT(1),
	WithAvaiDate DATETIME,
	TranMode BYTE,
	TranRefeNumb TEXT(50),
	EntrMode BYTE,
	SystematicID LONG,
	BankAccoID LONG,
	BrokID LONG,
	PropDate DATETIME,
	ShorRema TEXT(255),
	ModiBy LONG,
	FMTranID LONG,
	AgentFMTranID LONG,
	AgentId LONG
);
CREATE TABLE UWMFImpoDataMapp (
	ImpoDataMappID COUNTER,
	WMDataID LONG,
	ImpoType BYTE
);

-- Fixed income
CREATE TABLE SWFIScheRate (
	ScheCode LONG,
	EffeDate DATETIME,
	InteRate DOUBLE,
	CONSTRAINT PK_SWFIScheRate PRIMARY KEY (ScheCode, EffeDate)
);
CREATE TABLE SWFISchePreMatuAmt (
	ScheCode LONG,
	EffeDate DATETIME,
	Mont INTEGER,
	WithAmou DOUBLE,
	CONSTRAINT PK_SWFISchePreMatuAmt PRIMARY KEY (ScheCode, EffeDate, Mont)
);
CREATE TABLE UWFIInveMast (
	InveID COUNTER,
	AccoID LONG,
	ScheCode LONG,
	ECSID LONG
);
CREATE TABLE UWFIScheTranDeta (
	InveTranID COUNTER,
	InveID LONG,
	TranType BYTE,
	TranDate DATETIME,
	Amount DOUBLE,
	TranModeID BYTE,
	TranRefeNumb TEXT(50),
	BankAccoID LONG,
	ReceTypeID BYTE,
	ShorRema TEXT(255),
	ModiBy LONG,
	SSInveTranID LONG
);

-- Life insurance
CREATE TABLE SWLIInsuMast (
	InsuID LONG,
	InsuShorName TEXT(50),
	CONSTRAINT PK_SWLIInsuMast PRIMARY KEY (InsuID)
);
CREATE TABLE SWLIProdMast (
	ProdID LONG,
	ProdCode TEXT(50),
	ProdShorName TEXT(100),
	CONSTRAINT PK_SWLIProdMast PRIMARY KEY (ProdID)
);
CREATE TABLE SWLIFundMast (
	FundID LONG,
	VMProFundID LONG,
	FundName TEXT(100),
	FundShorName TEXT(50),
	CONSTRAINT PK_SWLIFundMast PRIMARY KEY (FundID)
);
CREATE TABLE SWLIRideMast (
	RideID LONG,
	VMProRideID LONG,
	RideShorName TEXT(50),
	CONSTRAINT PK_SWLIRideMast PRIMARY KEY (RideID)
);
CREATE TABLE SWLIProdGrouMast (
	ProdGrouID LONG,
	ProdGrouName TEXT(100),
	CONSTRAINT PK_SWLIProdGrouMast PRIMARY KEY (ProdGrouID)
);
CREATE TABLE SWLIProdGrouMapp (
	ProdID LONG,
	ProdGrouID LONG,
	CONSTRAINT PK_SWLIProdGrouMapp PRIMARY KEY (ProdID, ProdGrouID)
);
CREATE TABLE SWLIProdCashFlowRule (
	ProdID LONG,
	Term INTEGER,
	PoliYear INTEGER,
	SumAssuPerc DOUBLE,
	CONSTRAINT PK_SWLIProdCashFlowRule PRIMARY KEY (ProdID, Term, PoliYear)
);
CREATE TABLE SWLIPoliStat (
	PoliStatID BYTE,
	PoliStatName TEXT(50),
	CONSTRAINT PK_SWLIPoliStat PRIMARY KEY (PoliStatID)
);
CREATE TABLE SWLINAVHist (
	FundID LONG,
	NAVDate DATETIME,
	NAV DOUBLE,
	UpdaActi TEXT(1),
	ActiDateTime DATETIME,
	CONSTRAINT PK_SWLINAVHist PRIMARY KEY (FundID, NAVDate)
);
CREATE TABLE UWLIPolicy (
	PoliKey COUNTER,
	PoliNumb TEXT(50),
	AccoID LONG,
	PoliStatCode BYTE,
	FUPDate DATETIME,
	DueDate DATETIME,
	ECSID LONG,
	FirsPremECSDate DATETIME
);
CREATE TABLE UWLIPoliFundBala (
	PoliKey LONG,
	FundID LONG,
	CBUnits DOUBLE,
	CONSTRAINT PK_UWLIPoliFundBala PRIMARY KEY (PoliKey, FundID)
);
CREATE TABLE UWLIPremDepo (
	PremDepoKey COUNTER,
	PoliKey LONG,
	CreaOn DATETIME,
	ModiOn DATETIME
);
CREATE TABLE UWLIPremSche (
	PremScheID COUNTER,
	PoliKey LONG,
	DueDate DATETIME,
	Amount DOUBLE
);

-- Stocks
CREATE TABLE SWSTBhav (
	ScriID LONG,
	ExchType BYTE,
	BhavDate DATETIME,
	Bhav DOUBLE,
	CONSTRAINT PK_SWSTBhav PRIMARY KEY (ScriID, ExchType, BhavDate)
);
CREATE TABLE UWSTTransaction (
	TranID COUNTER,
	DemaAccoID LONG,
	ScriID LONG,
	ExchID BYTE
);

-- Views
-- Entries through a bank account or card: mutual fund and fixed income transactions.
CREATE VIEW vwBankEntry AS
	SELECT BankAccoID, TranMode FROM UWMFTransaction WHERE BankAccoID IS NOT NULL
	UNION ALL
	SELECT BankAccoID, TranModeID AS TranMode FROM UWFIScheTranDeta WHERE BankAccoID IS NOT NULL;
-- Funds that some folio holds.
CREATE VIEW vwMFInvestedFunds AS
	SELECT DISTINCT FundID FROM UWMFFolio;
-- Scrips, by exchange, that some stock transaction holds.
CREATE VIEW vwSTInvestedStocks AS
	SELECT DISTINCT ScriID, ExchID FROM UWSTTransaction;
-- Life funds that some policy holds.
CREATE VIEW vwLIInvestedFunds AS
	SELECT DISTINCT FundID FROM UWLIPoliFundBala;
-- Each life fund's latest NAV row.
CREATE VIEW vwLILatestNavs AS
	SELECT N.FundID, N.NAV, N.NAVDate AS AsOnDate
	FROM SWLINAVHist AS N
	WHERE N.NAVDate = (SELECT Max(H.NAVDate) FROM SWLINAVHist AS H WHERE H.FundID = N.FundID);
CREATE VIEW vwPolicyStatus AS
	SELECT PoliStatID, PoliStatName FROM SWLIPoliStat;
CREATE VIEW vwLIInsurers AS
	SELECT InsuID, InsuShorName FROM SWLIInsuMast;
CREATE VIEW vwLIProducts AS
	SELECT ProdID, ProdCode, ProdShorName FROM SWLIProdMast;
CREATE VIEW vwProductFunds AS
	SELECT FundID, VMProFundID, FundShorName FROM SWLIFundMast;

-- Saved queries of the accounts, common functions, scheme and version jobs.

-- Common functions
-- The difference between two dates (sent as dd/MM/yyyy text) in the unit given (D, M or YYYY), as Jet's DateDiff counts it.
CREATE PROCEDURE spDateDiffGet (prmUnit TEXT(4), prmFirstDate DATETIME, prmSecondDate DATETIME) AS
	SELECT DateDiff(prmUnit, prmFirstDate, prmSecondDate) AS DateDiffValue;
CREATE PROCEDURE spHolidaysGet AS
	SELECT HoliDate FROM SWHoliMast ORDER BY HoliDate;
CREATE PROCEDURE spApplicationSettingGet (prmSettID LONG) AS
	SELECT SettID, SettValue FROM UWApplSett WHERE SettID = prmSettID;
-- The database's version: the latest row of SWDBVers.
CREATE PROCEDURE spCurrentDBVersionGet AS
	SELECT TOP 1 DBMajoVers, DBMinoVers, DBBuilVers FROM SWDBVers ORDER BY DBVersID DESC;
-- The least database version that the given application version needs.
CREATE PROCEDURE spMinDBVersionGet (prmApplMajoVers BYTE, prmApplMinoVers BYTE, prmApplBuilVers BYTE) AS
	SELECT DBMajoVers, DBMinoVers, DBBuilVers FROM SWApplDBVers WHERE ApplMajoVers = prmApplMajoVers AND ApplMinoVers = prmApplMinoVers AND ApplBuilVers = prmApplBuilVers;
CREATE PROCEDURE spReportThemeColorsGet (prmRepoName TEXT(100)) AS
	SELECT RepoName, ElemName, ColoValue FROM UWRepoThemColo WHERE RepoName = prmRepoName ORDER BY ElemName;
-- An add-on's licence record, keyed by its encrypted licence key.
CREATE PROCEDURE spSchemeDetailsGet (prmScheInfo TEXT(255)) AS
	SELECT ScheInfo, [NAV Upto] FROM UWWEBEXTScheDeta WHERE ScheInfo = prmScheInfo;
CREATE PROCEDURE spWEBEXTSchemeDetailsDelete (prmScheInfo TEXT(255)) AS
	DELETE FROM UWWEBEXTScheDeta WHERE ScheInfo = prmScheInfo;

-- Scheme: the account identification details; the latest row is current.
CREATE PROCEDURE spAccountIDDetailsGet AS
	SELECT TOP 1 CustIdenNumb, ChecSum FROM UWAccoIDDeta ORDER BY AccoIDDetaID DESC;
CREATE PROCEDURE spAccountIDDetailsSave (prmCustIdenNumb TEXT(50), prmChecSum TEXT(255)) AS
	INSERT INTO UWAccoIDDeta (CustIdenNumb, ChecSum) VALUES (prmCustIdenNumb, prmChecSum);

-- Version: the current database version row.
CREATE PROCEDURE spCurrDBVersionGet AS
	SELECT TOP 1 DBMajoVers, DBMinoVers, DBBuilVers FROM SWDBVers ORDER BY DBVersID DESC;

-- Accounts
-- The account's ID when it holds an investment (a folio, policy, demat account or fixed income investment); no row when none.
CREATE PROCEDURE spCheckIfPortFolioExists (prmAccoID LONG) AS
	SELECT TOP 1 P.AccoID FROM (SELECT AccoID FROM UWMFFolio UNION ALL SELECT AccoID FROM UWLIPolicy UNION ALL SELECT AccoID FROM UWDemaAccoMast UNION ALL SELECT AccoID FROM UWFIInveMast) AS P WHERE P.AccoID = prmAccoID;
CREATE PROCEDURE spAccountsCountGet AS
	SELECT Count(*) FROM UWAccoMast;
-- The licence's account limit; no row gives no value (read as 0: no limit).
CREATE PROCEDURE spTotalAccountsAllowed AS
	SELECT TOP 1 TotaAccoAllo FROM UWAccoAllo;
CREATE PROCEDURE spAllAccountsHavingCustIdenNumbGet AS
	SELECT AccoID, AccoName, CustIdenNumb FROM UWAccoMast WHERE CustIdenNumb IS NOT NULL AND CustIdenNumb <> '' ORDER BY AccoID;
CREATE PROCEDURE spGroupHeadMemberUpdate (prmHeadMembID LONG, prmGrouID LONG) AS
	UPDATE UWGrouMast SET HeadMembID = prmHeadMembID WHERE GrouID = prmGrouID;

-- The saved queries of WMCommonFunctionsDataAccessDAL (ECS plans and their debit
-- schedules, alerts, groups, brokers, agent info, deletion log). Parameters are declared in the
-- order that the callers send them. A debit row's status (ECSStat) is 'P' while it is pending;
-- any other status means the debit took place.

-- ECS plans
CREATE PROCEDURE spECSPlanGet (prmECSID LONG) AS
	SELECT ECSID, ECSDesc, BankAccoID, EcsType, Amount, ECSFreq, ECSStarDate, ECSExpiDate, ECSCeasDate, DebiDay, DebiMont, ECSCate, InveID, AutoPost, ModiBy, SIPID, PoliKey, FIInveID
	FROM UWECSMast WHERE ECSID = prmECSID;
CREATE PROCEDURE spECSPlanSave (prmECSDesc TEXT(100), prmBankAccoID LONG, prmEcsType TEXT(1), prmAmount DOUBLE, prmECSFreq TEXT(1), prmECSStarDate DATETIME, prmECSExpiDate DATETIME, prmECSCeasDate DATETIME, prmDebiDay BYTE, prmDebiMont TEXT(100), prmECSCate BYTE, prmInveID LONG, prmAutoPost YESNO, prmModiBy LONG, prmSIPID LONG, prmPoliKey LONG, prmFIInveID LONG) AS
	INSERT INTO UWECSMast (ECSDesc, BankAccoID, EcsType, Amount, ECSFreq, ECSStarDate, ECSExpiDate, ECSCeasDate, DebiDay, DebiMont, ECSCate, InveID, AutoPost, ModiBy, SIPID, PoliKey, FIInveID)
	VALUES (prmECSDesc, prmBankAccoID, prmEcsType, prmAmount, prmECSFreq, prmECSStarDate, prmECSExpiDate, prmECSCeasDate, prmDebiDay, prmDebiMont, prmECSCate, prmInveID, prmAutoPost, prmModiBy, prmSIPID, prmPoliKey, prmFIInveID);
CREATE PROCEDURE spECSPlanUpdate (prmECSDesc TEXT(100), prmBankAccoID LONG, prmEcsType TEXT(1), prmAmount DOUBLE, prmECSFreq TEXT(1), prmECSStarDate DATETIME, prmECSExpiDate DATETIME, prmECSCeasDate DATETIME, prmDebiDay BYTE, prmDebiMont TEXT(100), prmECSCate BYTE, prmInveID LONG, prmAutoPost YESNO, prmModiBy LONG, prmSIPID LONG, prmPoliKey LONG, prmFIInveID LONG, prmECSID LONG) AS
	UPDATE UWECSMast SET ECSDesc = prmECSDesc, BankAccoID = prmBankAccoID, EcsType = prmEcsType, Amount = prmAmount, ECSFreq = prmECSFreq, ECSStarDate = prmECSStarDate, ECSExpiDate = prmECSExpiDate, ECSCeasDate = prmECSCeasDate, DebiDay = prmDebiDay, DebiMont = prmDebiMont, ECSCate = prmECSCate, InveID = prmInveID, AutoPost = prmAutoPost, ModiBy = prmModiBy, SIPID = prmSIPID, PoliKey = prmPoliKey, FIInveID = prmFIInveID
	WHERE ECSID = prmECSID;
CREATE PROCEDURE spECSPlanDelete (prmECSID LONG) AS
	DELETE FROM UWECSMast WHERE ECSID = prmECSID;
CREATE PROCEDURE spECSExpiryDateGet (prmECSID LONG) AS
	SELECT ECSExpiDate FROM UWECSMast WHERE ECSID = prmECSID;
CREATE PROCEDURE spECSCeaseDateGet (prmECSID LONG) AS
	SELECT ECSCeasDate FROM UWECSMast WHERE ECSID = prmECSID;
CREATE PROCEDURE spECSCeaseDateUpdate (prmECSCeasDate DATETIME, prmECSID LONG) AS
	UPDATE UWECSMast SET ECSCeasDate = prmECSCeasDate WHERE ECSID = prmECSID;
-- The plans linked to an investment of a category (2 SIP, 1 policy, 4 fixed income).
CREATE PROCEDURE spECSListForPlanGet (prmECSCate BYTE, prmInveID LONG) AS
	SELECT ECSID, ECSDesc, BankAccoID, EcsType, Amount, ECSFreq, ECSStarDate, ECSExpiDate, ECSCeasDate, DebiDay, ECSCate, InveID
	FROM UWECSMast WHERE ECSCate = prmECSCate AND InveID = prmInveID ORDER BY ECSID;

-- Debit schedules
CREATE PROCEDURE spECSDetailSave (prmECSID LONG, prmDueDate DATETIME, prmPropDate DATETIME, prmECSStat TEXT(1)) AS
	INSERT INTO UWECSDeta (ECSID, DueDate, PropDate, ECSStat) VALUES (prmECSID, prmDueDate, prmPropDate, prmECSStat);
-- The plan's debit rows due after the date; 1 Jan 1900 takes them all.
CREATE PROCEDURE spECSDebitDetailsDelete (prmECSID LONG, prmDueDate DATETIME) AS
	DELETE FROM UWECSDeta WHERE ECSID = prmECSID AND DueDate > prmDueDate;
-- The debits of the plan that took place after the date.
CREATE PROCEDURE spECSTransactionsCountGet (prmECSID LONG, prmDueDate DATETIME) AS
	SELECT Count(*) FROM UWECSDeta WHERE ECSID = prmECSID AND DueDate > prmDueDate AND ECSStat <> 'P';
CREATE PROCEDURE spECSDetailStatusUpdate (prmECSStat TEXT(1), prmECSDetaID LONG) AS
	UPDATE UWECSDeta SET ECSStat = prmECSStat WHERE ECSDetaID = prmECSDetaID;
CREATE PROCEDURE spECSDebitTranStatusUpdate (prmECSStat TEXT(1), prmECSID LONG, prmPropDate DATETIME) AS
	UPDATE UWECSDeta SET ECSStat = prmECSStat WHERE ECSID = prmECSID AND PropDate = prmPropDate;
-- The last debit that took place.
CREATE PROCEDURE spECSLastTransactionDetailsGet (prmECSID LONG) AS
	SELECT TOP 1 ECSDetaID, ECSID, DueDate, PropDate, ECSStat FROM UWECSDeta
	WHERE ECSID = prmECSID AND ECSStat <> 'P' ORDER BY DueDate DESC, ECSDetaID DESC;
-- The last debit scheduled.
CREATE PROCEDURE spECSLastDebitGet (prmECSID LONG) AS
	SELECT TOP 1 ECSDetaID, ECSID, DueDate, PropDate, ECSStat FROM UWECSDeta
	WHERE ECSID = prmECSID ORDER BY DueDate DESC, ECSDetaID DESC;

-- The plans that an ECS plan pays for
CREATE PROCEDURE spMFSipECSUpdate (prmECSID LONG, prmSIPID LONG) AS
	UPDATE UWMFSIP SET ECSID = prmECSID WHERE SIPID = prmSIPID;
CREATE PROCEDURE spMFSIPBankAndPaymModeUpdate (prmBankAccoID LONG, prmPaymMode BYTE, prmSIPID LONG) AS
	UPDATE UWMFSIP SET BankAccoID = prmBankAccoID, PaymMode = prmPaymMode WHERE SIPID = prmSIPID;
CREATE PROCEDURE spPolicyECSUpdate (prmECSID LONG, prmPoliKey LONG) AS
	UPDATE UWLIPolicy SET ECSID = prmECSID WHERE PoliKey = prmPoliKey;
CREATE PROCEDURE spPolicyFirstPremECSDateUpdate (prmFirsPremECSDate DATETIME, prmPoliKey LONG) AS
	UPDATE UWLIPolicy SET FirsPremECSDate = prmFirsPremECSDate WHERE PoliKey = prmPoliKey;
CREATE PROCEDURE spFixedIncomeECSUpdate (prmECSID LONG, prmInveID LONG) AS
	UPDATE UWFIInveMast SET ECSID = prmECSID WHERE InveID = prmInveID;
CREATE PROCEDURE spECSSIPDetailsGet (prmECSID LONG) AS
	SELECT S.SIPID, S.FoliID, F.FoliNumb, F.AccoID, F.FundID, S.StarDate, S.EndDate, S.CeasDate, S.Frequency, S.SIPDay, S.Amount, S.BankAccoID, S.PaymMode
	FROM (UWECSMast AS E INNER JOIN UWMFSIP AS S ON E.SIPID = S.SIPID) INNER JOIN UWMFFolio AS F ON S.FoliID = F.FoliID
	WHERE E.ECSID = prmECSID;
CREATE PROCEDURE spECSPolicyDetailsGet (prmECSID LONG) AS
	SELECT P.PoliKey, P.PoliNumb, P.AccoID, P.PoliStatCode, P.FUPDate, P.DueDate, P.FirsPremECSDate
	FROM UWECSMast AS E INNER JOIN UWLIPolicy AS P ON E.PoliKey = P.PoliKey
	WHERE E.ECSID = prmECSID;
CREATE PROCEDURE spECSFixedIncomeDetailsGet (prmECSID LONG) AS
	SELECT I.InveID, I.AccoID, I.ScheCode
	FROM UWECSMast AS E INNER JOIN UWFIInveMast AS I ON E.FIInveID = I.InveID
	WHERE E.ECSID = prmECSID;
CREATE PROCEDURE spMFSIPTransactionsCountGet (prmSIPID LONG) AS
	SELECT Count(*) FROM UWMFTransaction WHERE SystematicID = prmSIPID;
CREATE PROCEDURE spPolicyPremDepositCountGet (prmPoliKey LONG) AS
	SELECT Count(*) FROM UWLIPremDepo WHERE PoliKey = prmPoliKey;
CREATE PROCEDURE spFixedIncomeTransactionsCountGet (prmInveID LONG) AS
	SELECT Count(*) FROM UWFIScheTranDeta WHERE InveID = prmInveID;
CREATE PROCEDURE spLifePremiumScheduleGet (prmPoliKey LONG) AS
	SELECT PremScheID, PoliKey, DueDate, Amount FROM UWLIPremSche WHERE PoliKey = prmPoliKey ORDER BY DueDate;

-- Alerts
CREATE PROCEDURE spAlertSettingsValueGet (prmAlerTypeID BYTE) AS
	SELECT SettValue FROM UWAlerSett WHERE AlerTypeID = prmAlerTypeID;
CREATE PROCEDURE spAlertsDelete (prmAlerTypeID BYTE, prmAlertTypeMasterID LONG) AS
	DELETE FROM UWAlerts WHERE AlerTypeID = prmAlerTypeID AND AlertTypeMasterID = prmAlertTypeMasterID;
CREATE PROCEDURE spAlertUpdateStatus (prmStatusID BYTE, prmAlerTypeID BYTE, prmAlertTypeMasterID LONG, prmDueDate DATETIME) AS
	UPDATE UWAlerts SET StatusID = prmStatusID
	WHERE AlerTypeID = prmAlerTypeID AND AlertTypeMasterID = prmAlertTypeMasterID AND DueDate = prmDueDate;
CREATE PROCEDURE spAlertsGet (prmFromDate DATETIME, prmToDate DATETIME) AS
	SELECT AlerID, AlerTypeID, AlertTypeMasterID, DueDate, StatusID FROM UWAlerts
	WHERE DueDate >= prmFromDate AND DueDate <= prmToDate ORDER BY DueDate, AlerID;
-- Whether alerts of the type are due to be shown: one not yet acted on (no status) falls due
-- within the type's previous days from today.
CREATE PROCEDURE spAlertGenerate (prmAlerTypeID BYTE) AS
	SELECT IIf(Count(*) > 0, True, False) FROM UWAlerts AS A INNER JOIN UWAlerSett AS S ON A.AlerTypeID = S.AlerTypeID
	WHERE A.AlerTypeID = prmAlerTypeID AND A.StatusID IS NULL AND A.DueDate <= DateAdd('d', Nz(S.PrevDays, 0), Date());
CREATE PROCEDURE spAlertsUpdateToNull AS
	UPDATE UWAlerts SET StatusID = NULL WHERE StatusID IS NOT NULL;

-- Groups, brokers, agent
CREATE PROCEDURE spGroupOneGet AS
	SELECT TOP 1 GrouID, GrouName, HeadMembID FROM UWGrouMast ORDER BY GrouID;
CREATE PROCEDURE spGroupAccountsGet (prmGrouID LONG) AS
	SELECT AccoID, AccoName, CustIdenNumb, GrouID FROM UWAccoMast WHERE GrouID = prmGrouID ORDER BY AccoName;
CREATE PROCEDURE spAccountsHavingCustIdenNumbOfGroupGet (prmGrouID LONG) AS
	SELECT AccoID, AccoName, CustIdenNumb, GrouID FROM UWAccoMast
	WHERE GrouID = prmGrouID AND Nz(CustIdenNumb, '') <> '' ORDER BY AccoName;
CREATE PROCEDURE spBrokersAllGet AS
	SELECT BrokID, BrokName FROM UWBrokMast ORDER BY BrokName;
CREATE PROCEDURE spAgentInfoGet AS
	SELECT TOP 1 AgenID, AgenLiceKey, RepoHead FROM UWAgenInfo ORDER BY AgenID;

-- Deletion log
CREATE PROCEDURE spTableIDGet (prmTablName TEXT(64)) AS
	SELECT TablID FROM SWTablMast WHERE TablName = prmTablName;
CREATE PROCEDURE spTableDataDeleteLogSave (prmTablID LONG, prmPrimKeyValue LONG, prmDeleBy LONG) AS
	INSERT INTO UWTablDataDeleLog (TablID, PrimKeyValue, DeleBy) VALUES (prmTablID, prmPrimKeyValue, prmDeleBy);

-- The saved queries of the mutual fund area (MFCommonLibDataAccessDAL),
-- in Jet DDL, one statement each. Parameters are declared in the order the callers send them.

-- SIP plans and their instalments
-- The SIP instalments that are due: pending ECS debits of SIP plans up to today.
CREATE PROCEDURE spSIPDueGet AS
	SELECT S.SIPID, S.FoliID, F.FoliNumb, F.AccoID, A.AccoName, F.FundID, M.FundShorName, S.Amount,
		D.ECSID, D.ECSDetaID, D.DueDate, D.PropDate
	FROM ((((UWECSDeta AS D INNER JOIN UWECSMast AS E ON D.ECSID = E.ECSID)
		INNER JOIN UWMFSIP AS S ON E.SIPID = S.SIPID)
		INNER JOIN UWMFFolio AS F ON S.FoliID = F.FoliID)
		LEFT JOIN UWAccoMast AS A ON F.AccoID = A.AccoID)
		LEFT JOIN SWMFFundMast AS M ON F.FundID = M.FundID
	WHERE E.ECSCate = 2 AND D.ECSStat = 'P' AND D.DueDate <= Date()
	ORDER BY D.DueDate, S.SIPID;
-- The SIP plans of an account, with the columns the SIP posting and its grid read.
CREATE PROCEDURE spAccountSIPsGet (prmAccoID LONG) AS
	SELECT S.SIPID, S.FoliID, S.StarDate, S.EndDate, S.CeasDate, S.Frequency, S.SIPDay, S.Amount,
		S.EntrLoad, S.DiviOpti, S.BankAccoID, S.PaymMode, S.BrokID, S.ECSID, S.ModiBy,
		F.FundID, F.FoliNumb, A.AccoName, M.FundShorName, C.AMCShorName
	FROM (((UWMFSIP AS S INNER JOIN UWMFFolio AS F ON S.FoliID = F.FoliID)
		INNER JOIN UWAccoMast AS A ON F.AccoID = A.AccoID)
		LEFT JOIN SWMFFundMast AS M ON F.FundID = M.FundID)
		LEFT JOIN SWMFAMCMast AS C ON M.AMCID = C.AMCID
	WHERE F.AccoID = prmAccoID
	ORDER BY S.SIPID;
CREATE PROCEDURE spMFSIPGet (prmSIPID LONG) AS
	SELECT S.SIPID, S.FoliID, S.StarDate, S.EndDate, S.CeasDate, S.Frequency, S.SIPDay, S.Amount,
		S.EntrLoad, S.DiviOpti, S.BankAccoID, S.PaymMode, S.BrokID, S.ECSID, S.ModiBy,
		F.FundID, F.FoliNumb, A.AccoName, M.FundShorName, C.AMCShorName
	FROM (((UWMFSIP AS S INNER JOIN UWMFFolio AS F ON S.FoliID = F.FoliID)
		LEFT JOIN UWAccoMast AS A ON F.AccoID = A.AccoID)
		LEFT JOIN SWMFFundMast AS M ON F.FundID = M.FundID)
		LEFT JOIN SWMFAMCMast AS C ON M.AMCID = C.AMCID
	WHERE S.SIPID = prmSIPID;
CREATE PROCEDURE spMFSIPBankAccountUpdate (prmBankAccoID LONG, prmSIPID LONG) AS
	UPDATE UWMFSIP SET BankAccoID = prmBankAccoID WHERE SIPID = prmSIPID;
CREATE PROCEDURE spMFSystematicIDNULLUpdate (prmSIPID LONG) AS
	UPDATE UWMFTransaction SET SystematicID = NULL WHERE SystematicID = prmSIPID;
CREATE PROCEDURE spMFSIPDelete (prmSIPID LONG) AS
	DELETE FROM UWMFSIP WHERE SIPID = prmSIPID;

-- Transactions
CREATE PROCEDURE spMFTransactionGet (prmTranID LONG) AS
	SELECT T.TranID, T.FoliID, T.TranDate, T.TranTypeID, T.Amount, T.Units, T.CBUnits, T.NettNAV, T.STT,
		T.DiviOpti, T.ApplNumb, T.LockInPeri, T.LockInUnit, T.WithAvaiDate, T.TranMode, T.TranRefeNumb,
		T.EntrMode, T.SystematicID, T.BankAccoID, T.BrokID, T.PropDate, T.ShorRema, T.ModiBy,
		T.FMTranID, T.AgentFMTranID, T.AgentId, Y.IsInward
	FROM UWMFTransaction AS T LEFT JOIN SWMFTranType AS Y ON T.TranTypeID = Y.TranTypeID
	WHERE T.TranID = prmTranID;
CREATE PROCEDURE spMFTransactionSave (prmFoliID LONG, prmTranDate DATETIME, prmTranTypeID BYTE, prmAmount DOUBLE,
	prmUnits DOUBLE, prmCBUnits DOUBLE, prmNettNAV DOUBLE, prmSTT DOUBLE, prmDiviOpti BYTE, prmApplNumb TEXT(50),
	prmLockInPeri INTEGER, prmLockInUnit TEXT(1), prmWithAvaiDate DATETIME, prmTranMode BYTE,
	prmTranRefeNumb TEXT(50), prmEntrMode BYTE, prmSystematicID LONG, prmBankAccoID LONG, prmBrokID LONG,
	prmPropDate DATETIME, prmShorRema TEXT(255), prmModiBy LONG, prmFMTranID LONG, prmAgentFMTranID LONG,
	prmAgentId LONG) AS
	INSERT INTO UWMFTransaction (FoliID, TranDate, TranTypeID, Amount, Units, CBUnits, NettNAV, STT, DiviOpti,
		ApplNumb, LockInPeri, LockInUnit, WithAvaiDate, TranMode, TranRefeNumb, EntrMode, SystematicID,
		BankAccoID, BrokID, PropDate, ShorRema, ModiBy, FMTranID, AgentFMTranID, AgentId)
	VALUES (prmFoliID, prmTranDate, prmTranTypeID, prmAmount, prmUnits, prmCBUnits, prmNettNAV, prmSTT,
		prmDiviOpti, prmApplNumb, prmLockInPeri, prmLockInUnit, prmWithAvaiDate, prmTranMode, prmTranRefeNumb,
		prmEntrMode, prmSystematicID, prmBankAccoID, prmBrokID, prmPropDate, prmShorRema, prmModiBy,
		prmFMTranID, prmAgentFMTranID, prmAgentId);
CREATE PROCEDURE spMFTransactionUpdate (prmFoliID LONG, prmTranDate DATETIME, prmTranTypeID BYTE, prmAmount DOUBLE,
	prmUnits DOUBLE, prmCBUnits DOUBLE, prmNettNAV DOUBLE, prmSTT DOUBLE, prmDiviOpti BYTE, prmApplNumb TEXT(50),
	prmLockInPeri INTEGER, prmLockInUnit TEXT(1), prmWithAvaiDate DATETIME, prmTranMode BYTE,
	prmTranRefeNumb TEXT(50), prmEntrMode BYTE, prmSystematicID LONG, prmBankAccoID LONG, prmBrokID LONG,
	prmPropDate DATETIME, prmShorRema TEXT(255), prmModiBy LONG, prmFMTranID LONG, prmAgentFMTranID LONG,
	prmAgentId LONG, prmTranID LONG) AS
	UPDATE UWMFTransaction SET FoliID = prmFoliID, TranDate = prmTranDate, TranTypeID = prmTranTypeID,
		Amount = prmAmount, Units = prmUnits, CBUnits = prmCBUnits, NettNAV = prmNettNAV, STT = prmSTT,
		DiviOpti = prmDiviOpti, ApplNumb = prmApplNumb, LockInPeri = prmLockInPeri, LockInUnit = prmLockInUnit,
		WithAvaiDate = prmWithAvaiDate, TranMode = prmTranMode, TranRefeNumb = prmTranRefeNumb,
		EntrMode = prmEntrMode, SystematicID = prmSystematicID, BankAccoID = prmBankAccoID, BrokID = prmBrokID,
		PropDate = prmPropDate, ShorRema = prmShorRema, ModiBy = prmModiBy, FMTranID = prmFMTranID,
		AgentFMTranID = prmAgentFMTranID, AgentId = prmAgentId
	WHERE TranID = prmTranID;
-- A count of the folio's transactions of that type on the date; 0 means unique.
CREATE PROCEDURE spMFTransactionUniqueCheck (prmFoliID LONG, prmTranTypeID BYTE, prmTranDate DATETIME) AS
	SELECT Count(TranID) FROM UWMFTransaction
	WHERE FoliID = prmFoliID AND TranTypeID = prmTranTypeID AND TranDate = prmTranDate;
-- The closing units of the folio's last transaction on or before the date (the balance a new
-- transaction on that date follows).
CREATE PROCEDURE spMFPreviousCBUnitsGet (prmFoliID LONG, prmTranDate DATETIME) AS
	SELECT TOP 1 CBUnits FROM UWMFTransaction
	WHERE FoliID = prmFoliID AND TranDate <= prmTranDate
	ORDER BY TranDate DESC, TranID DESC;
-- The folio's transactions after the date, whose closing units a saved row shifts.
CREATE PROCEDURE spMFProceedingTranCBUnitsGet (prmFoliID LONG, prmTranDate DATETIME) AS
	SELECT TranID, CBUnits FROM UWMFTransaction
	WHERE FoliID = prmFoliID AND TranDate > prmTranDate
	ORDER BY TranDate, TranID;
CREATE PROCEDURE spMFCBUnitsUpdate (prmCBUnits DOUBLE, prmTranID LONG) AS
	UPDATE UWMFTransaction SET CBUnits = prmCBUnits WHERE TranID = prmTranID;
CREATE PROCEDURE spMFTransactionsUptoGet (prmFoliID LONG, prmTranDate DATETIME) AS
	SELECT T.TranID, T.FoliID, T.TranDate, T.TranTypeID, T.Amount, T.Units, T.CBUnits, T.NettNAV, T.STT,
		T.DiviOpti, T.TranMode, T.EntrMode, T.SystematicID, T.BankAccoID, T.BrokID, T.PropDate, T.ShorRema, Y.IsInward
	FROM UWMFTransaction AS T LEFT JOIN SWMFTranType AS Y ON T.TranTypeID = Y.TranTypeID
	WHERE T.FoliID = prmFoliID AND T.TranDate <= prmTranDate
	ORDER BY T.TranDate, T.TranID;
CREATE PROCEDURE spAllTransactionsOfFolioGet (prmFoliID LONG) AS
	SELECT T.TranID, T.FoliID, T.TranDate, T.TranTypeID, T.Amount, T.Units, T.CBUnits, T.NettNAV, T.STT,
		T.DiviOpti, T.TranMode, T.EntrMode, T.SystematicID, T.BankAccoID, T.BrokID, T.PropDate, T.ShorRema, Y.IsInward
	FROM UWMFTransaction AS T LEFT JOIN SWMFTranType AS Y ON T.TranTypeID = Y.TranTypeID
	WHERE T.FoliID = prmFoliID
	ORDER BY T.TranDate, T.TranID;

-- Funds and NAVs
CREATE PROCEDURE spConsiderNAVOfGet (prmFundID LONG) AS
	SELECT ConsNAVOf FROM SWMFFundMast WHERE FundID = prmFundID;
CREATE PROCEDURE spMFDateConsiderationGet (prmFundID LONG) AS
	SELECT DateCons FROM SWMFFundMast WHERE FundID = prmFundID;
CREATE PROCEDURE spNAVGet (prmFundID LONG, prmNAVDate DATETIME) AS
	SELECT NAV FROM SWMFNAV WHERE FundID = prmFundID AND NAVDate = prmNAVDate;
CREATE PROCEDURE spNAVEqualToOrGreaterThanDateGet (prmFundID LONG, prmNAVDate DATETIME) AS
	SELECT TOP 1 FundID, NAVDate, NAV, SaleNAV, RepuNAV FROM SWMFNAV
	WHERE FundID = prmFundID AND NAVDate >= prmNAVDate
	ORDER BY NAVDate;
CREATE PROCEDURE spMFNAVsOfFundGet (prmFundID LONG, prmFromDate DATETIME, prmToDate DATETIME) AS
	SELECT FundID, NAVDate, NAV, SaleNAV, RepuNAV FROM SWMFNAV
	WHERE FundID = prmFundID AND NAVDate >= prmFromDate AND NAVDate <= prmToDate
	ORDER BY NAVDate;

-- Folios
-- The folios of the fund that hold a transaction up to the date.
CREATE PROCEDURE spMFDistinctFoliosGet (prmFundID LONG, prmTillDate DATETIME) AS
	SELECT DISTINCT F.FoliID, F.FoliNumb, F.AccoID FROM UWMFFolio AS F INNER JOIN UWMFTransaction AS T ON F.FoliID = T.FoliID
	WHERE F.FundID = prmFundID AND T.TranDate <= prmTillDate;
CREATE PROCEDURE spMFAccountFoliosGet (prmAccoID LONG) AS
	SELECT F.FoliID, F.FoliNumb, F.FundID, M.FundShorName, F.BankAccoID
	FROM UWMFFolio AS F LEFT JOIN SWMFFundMast AS M ON F.FundID = M.FundID
	WHERE F.AccoID = prmAccoID
	ORDER BY F.FoliNumb;
CREATE PROCEDURE spMFAccountFundFoliosGet (prmAccoID LONG, prmFundID LONG) AS
	SELECT FoliID FROM UWMFFolio WHERE AccoID = prmAccoID AND FundID = prmFundID;
CREATE PROCEDURE spMFFolioBankAccountGet (prmFoliID LONG) AS
	SELECT BankAccoID FROM UWMFFolio WHERE FoliID = prmFoliID;
-- The ECS plans of the folio's SIPs.
CREATE PROCEDURE spMFFolioECSGet (prmFoliID LONG) AS
	SELECT E.ECSID FROM UWECSMast AS E INNER JOIN UWMFSIP AS S ON E.SIPID = S.SIPID
	WHERE E.ECSCate = 2 AND S.FoliID = prmFoliID;
CREATE PROCEDURE spMFFolioDelete (prmFoliID LONG) AS
	DELETE FROM UWMFFolio WHERE FoliID = prmFoliID;

-- The saved queries of the fixed income, delete, stocks and policy jobs.

-- Fixed income: the scheme's rate row in force on the investment date (the latest one that took effect by then).
CREATE PROCEDURE spFixedIncomeScheRateGet (prmInveDate DATETIME, prmScheCode LONG) AS
	SELECT TOP 1 ScheCode, EffeDate, InteRate FROM SWFIScheRate WHERE ScheCode = prmScheCode AND EffeDate <= prmInveDate ORDER BY EffeDate DESC;
-- Fixed income: the premature-withdrawal row for a gap of that many months, from the rows in force on the investment date.
CREATE PROCEDURE spFixedIncomeSchePreMatuAmtGet (prmInveDate DATETIME, prmMont LONG, prmScheCode LONG) AS
	SELECT TOP 1 ScheCode, EffeDate, Mont, WithAmou FROM SWFISchePreMatuAmt WHERE ScheCode = prmScheCode AND Mont <= prmMont AND EffeDate <= prmInveDate ORDER BY EffeDate DESC, Mont DESC;
-- Fixed income: one deposit transaction, with the RowStatus that SaveFixedIncomeTransaction reads (0: kept).
CREATE PROCEDURE spFixedIncomeDepositsGet (prmInveTranID LONG) AS
	SELECT InveTranID, InveID, TranType, TranDate, Amount, TranModeID, TranRefeNumb, BankAccoID, ReceTypeID, ShorRema, ModiBy, SSInveTranID, 0 AS RowStatus FROM UWFIScheTranDeta WHERE InveTranID = prmInveTranID;
CREATE PROCEDURE spFixedIncomeScheTranSave (prmTranType BYTE, prmTranDate DATETIME, prmAmount DOUBLE, prmTranModeID BYTE, prmTranRefeNumb TEXT(50), prmBankAccoID LONG, prmReceTypeID BYTE, prmShorRema TEXT(255), prmInveID LONG, prmModiBy LONG, prmSSInveTranID LONG) AS
	INSERT INTO UWFIScheTranDeta (TranType, TranDate, Amount, TranModeID, TranRefeNumb, BankAccoID, ReceTypeID, ShorRema, InveID, ModiBy, SSInveTranID) VALUES (prmTranType, prmTranDate, prmAmount, prmTranModeID, prmTranRefeNumb, prmBankAccoID, prmReceTypeID, prmShorRema, prmInveID, prmModiBy, prmSSInveTranID);
CREATE PROCEDURE spFixedIncomeScheTranUpdate (prmTranType BYTE, prmTranDate DATETIME, prmAmount DOUBLE, prmTranModeID BYTE, prmTranRefeNumb TEXT(50), prmBankAccoID LONG, prmReceTypeID BYTE, prmShorRema TEXT(255), prmModiBy LONG, prmSSInveTranID LONG, prmInveTranID LONG) AS
	UPDATE UWFIScheTranDeta SET TranType = prmTranType, TranDate = prmTranDate, Amount = prmAmount, TranModeID = prmTranModeID, TranRefeNumb = prmTranRefeNumb, BankAccoID = prmBankAccoID, ReceTypeID = prmReceTypeID, ShorRema = prmShorRema, ModiBy = prmModiBy, SSInveTranID = prmSSInveTranID WHERE InveTranID = prmInveTranID;
CREATE PROCEDURE spFixedIncomeScheTranDelete (prmInveTranID LONG) AS
	DELETE FROM UWFIScheTranDeta WHERE InveTranID = prmInveTranID;

-- Deletes of an account and its dependants.
CREATE PROCEDURE spCustomerAccountsDelete (prmAccoID LONG) AS
	DELETE FROM UWAccoMast WHERE AccoID = prmAccoID;
-- The account's ECS plans: those debited from one of its bank accounts.
CREATE PROCEDURE spECSPlanDeleteByAccount (prmAccoID LONG) AS
	DELETE FROM UWECSMast WHERE BankAccoID IN (SELECT BankAccoID FROM UWBankAccoMast WHERE AccoID = prmAccoID);
CREATE PROCEDURE spNotesDeleteByAccount (prmAccoID LONG) AS
	DELETE FROM UWNotes WHERE AccoID = prmAccoID;
CREATE PROCEDURE spAssetTranDeleteByAccount (prmAccoID LONG) AS
	DELETE FROM UWAssetTransaction WHERE AccoID = prmAccoID;
-- The account's stock transactions: those held in one of its demat accounts.
CREATE PROCEDURE spSTTransactionDeleteByAccount (prmAccoID LONG) AS
	DELETE FROM UWSTTransaction WHERE DemaAccoID IN (SELECT DemaAccoID FROM UWDemaAccoMast WHERE AccoID = prmAccoID);
CREATE PROCEDURE spDocumentsDelete (prmRecoID LONG, prmDocuType BYTE) AS
	DELETE FROM UWDocuments WHERE RecoID = prmRecoID AND DocuType = prmDocuType;
-- The ECS plans of one investment in one ECS category.
CREATE PROCEDURE spECSDelete (prmInveID LONG, prmECSCate BYTE) AS
	DELETE FROM UWECSMast WHERE InveID = prmInveID AND ECSCate = prmECSCate;
CREATE PROCEDURE spNotesDelete (prmNoteID LONG) AS
	DELETE FROM UWNotes WHERE NoteID = prmNoteID;
-- The import mapping of one record of one kind (ImportTablesRef or ImportType).
CREATE PROCEDURE spMFImpoDataMappDelete (prmWMDataID LONG, prmImpoType BYTE) AS
	DELETE FROM UWMFImpoDataMapp WHERE WMDataID = prmWMDataID AND ImpoType = prmImpoType;

-- Stocks
-- How many prices are held for a scrip on an exchange.
CREATE PROCEDURE spSTCheckPriceExists (prmScriID LONG, prmExchType BYTE) AS
	SELECT Count(*) FROM SWSTBhav WHERE ScriID = prmScriID AND ExchType = prmExchType;
CREATE PROCEDURE spSTBhavOfScripGet (prmScriID LONG, prmFromDate DATETIME, prmToDate DATETIME) AS
	SELECT ScriID, ExchType, BhavDate, Bhav FROM SWSTBhav WHERE ScriID = prmScriID AND BhavDate >= prmFromDate AND BhavDate <= prmToDate ORDER BY BhavDate, ExchType;
CREATE PROCEDURE spSTAccountScripTransactionsDelete (prmAccoID LONG, prmScriID LONG) AS
	DELETE FROM UWSTTransaction WHERE ScriID = prmScriID AND DemaAccoID IN (SELECT DemaAccoID FROM UWDemaAccoMast WHERE AccoID = prmAccoID);

-- Policies
CREATE PROCEDURE spProductCashFlowRulesGet (prmProdID LONG, prmTerm INTEGER) AS
	SELECT ProdID, Term, PoliYear, SumAssuPerc FROM SWLIProdCashFlowRule WHERE ProdID = prmProdID AND Term = prmTerm ORDER BY PoliYear;
CREATE PROCEDURE spPremiumDepositsPolicyUpdate (prmFUPDate DATETIME, prmDueDate DATETIME, prmPoliKey LONG) AS
	UPDATE UWLIPolicy SET FUPDate = prmFUPDate, DueDate = prmDueDate WHERE PoliKey = prmPoliKey;
CREATE PROCEDURE spAllPoliciesGet AS
	SELECT P.PoliKey, P.PoliNumb, P.AccoID, A.AccoName, P.PoliStatCode, S.PoliStatName, P.FUPDate, P.DueDate, P.ECSID FROM (UWLIPolicy AS P LEFT JOIN UWAccoMast AS A ON P.AccoID = A.AccoID) LEFT JOIN vwPolicyStatus AS S ON P.PoliStatCode = S.PoliStatID ORDER BY P.PoliNumb;
