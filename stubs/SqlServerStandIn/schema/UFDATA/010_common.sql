-- ERP tables that BrilaTro.Common.DBHelper reads and writes (only the columns it uses).

CREATE TABLE CurrentStock (
    AutoID int IDENTITY(1,1) NOT NULL,
    cWhCode nvarchar(10) NOT NULL,
    cInvCode nvarchar(60) NOT NULL,
    ItemId int NOT NULL,
    cBatch nvarchar(60) NULL,
    cVMIVenCode nvarchar(20) NULL,
    cFree1 nvarchar(120) NULL,
    cFree2 nvarchar(120) NULL,
    cFree3 nvarchar(120) NULL,
    cFree4 nvarchar(120) NULL,
    cFree5 nvarchar(120) NULL,
    cFree6 nvarchar(120) NULL,
    cFree7 nvarchar(120) NULL,
    cFree8 nvarchar(120) NULL,
    cFree9 nvarchar(120) NULL,
    cFree10 nvarchar(120) NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    fOutQuantity decimal(28,6) NULL,
    fOutNum decimal(28,6) NULL,
    fInQuantity decimal(28,6) NULL,
    fInNum decimal(28,6) NULL,
    fTransInQuantity decimal(28,6) NULL,
    fTransInNum decimal(28,6) NULL,
    fTransOutQuantity decimal(28,6) NULL,
    fTransOutNum decimal(28,6) NULL
)
GO

CREATE TABLE SCM_Item (
    Id int IDENTITY(1,1) NOT NULL,
    cInvCode nvarchar(60) NOT NULL,
    cFree1 nvarchar(120) NULL,
    cFree2 nvarchar(120) NULL,
    cFree3 nvarchar(120) NULL,
    cFree4 nvarchar(120) NULL,
    cFree5 nvarchar(120) NULL,
    cFree6 nvarchar(120) NULL,
    cFree7 nvarchar(120) NULL,
    cFree8 nvarchar(120) NULL,
    cFree9 nvarchar(120) NULL,
    cFree10 nvarchar(120) NULL
)
GO

CREATE TABLE IA_ST_UnAccountVouch01 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO
CREATE TABLE IA_ST_UnAccountVouch08 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO
CREATE TABLE IA_ST_UnAccountVouch09 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO
CREATE TABLE IA_ST_UnAccountVouch10 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO
CREATE TABLE IA_ST_UnAccountVouch11 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO
CREATE TABLE IA_ST_UnAccountVouch32 (IDUN int NOT NULL, IDSUN int NOT NULL, cVouTypeUN nvarchar(2) NULL, cBustypeUN nvarchar(20) NULL)
GO

-- Document numbers: the last number given (cNumber) per card number and month (cSeed).
CREATE TABLE VoucherHistory (
    CardNumber nvarchar(30) NOT NULL,
    cSeed nvarchar(30) NOT NULL,
    cNumber nvarchar(30) NULL
)
GO

-- Cards: the card number of each voucher name and its default template (a VT_ID).
CREATE TABLE Vouchers (
    CardNumber nvarchar(30) NOT NULL,
    CardName nvarchar(60) NULL,
    DEF_ID int NULL
)
GO

-- Rd_Style (cRdCode, cRdName), which GetRDCode reads, is created in 060_salesshipment.sql.

CREATE TABLE MaterialAppVouch (
    cCode nvarchar(30) NOT NULL,
    cRdCode nvarchar(5) NULL,
    ID int NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cMemo nvarchar(255) NULL,
    cDefine1 nvarchar(20) NULL,
    cDefine2 nvarchar(20) NULL,
    cDefine3 nvarchar(20) NULL,
    cDefine4 datetime NULL,
    cDefine5 int NULL,
    cDefine6 datetime NULL,
    cDefine7 float NULL,
    cDefine8 nvarchar(4) NULL,
    cDefine9 nvarchar(8) NULL,
    cDefine10 nvarchar(60) NULL,
    cDefine11 nvarchar(120) NULL,
    cDefine12 nvarchar(120) NULL,
    cDefine13 nvarchar(120) NULL,
    cDefine14 nvarchar(120) NULL,
    cDefine15 int NULL,
    cDefine16 float NULL,
    iMQuantity decimal(20, 6) NULL,
    cHandler nvarchar(20) NULL,
    cvencode nvarchar(20) NULL,
    cSource nvarchar(50) NULL,
    cMaker nvarchar(20) NULL,
    dnmaketime datetime NULL,
    dnmodifytime datetime NULL,
    dnverifytime datetime NULL
)
GO

CREATE TABLE Person (
    cPersonCode nvarchar(20) NOT NULL,
    cPersonName nvarchar(40) NULL,
    cDepCode nvarchar(12) NULL
)
GO

CREATE TABLE Inventory (
    cInvCode nvarchar(60) NOT NULL,
    bInvBatch bit NULL,
    bFree1 bit NULL,
    bFree2 bit NULL,
    bFree3 bit NULL,
    bFree4 bit NULL,
    bFree5 bit NULL,
    bFree6 bit NULL,
    bFree7 bit NULL,
    bFree8 bit NULL,
    bFree9 bit NULL,
    bFree10 bit NULL,
    fOutExcess float NULL,
    fInExcess float NULL,
    cCAComUnitCode nvarchar(35) NULL,
    cInvAddCode nvarchar(255) NULL,
    cInvName nvarchar(255) NULL,
    cInvStd nvarchar(255) NULL,
    cInvCCode nvarchar(12) NULL,
    cDefWareHouse nvarchar(10) NULL,
    cInvDepCode nvarchar(12) NULL,
    iGroupType tinyint NULL,
    cGroupCode nvarchar(35) NULL,
    cComUnitCode nvarchar(35) NULL,
    cAssComUnitCode nvarchar(35) NULL,
    cPUComUnitCode nvarchar(35) NULL,
    cSAComUnitCode nvarchar(35) NULL,
    cSTComUnitCode nvarchar(35) NULL,
    cShopUnit nvarchar(30) NULL,
    bPurchase bit NULL,
    bSale bit NULL,
    bSelf bit NULL,
    bComsume bit NULL,
    bProxyForeign bit NULL,
    iSupplyType smallint NULL,
    iSafeNum float NULL,
    iTopSum float NULL,
    iLowSum float NULL,
    iTaxRate float NULL,
    iImpTaxRate float NULL,
    bInvType bit NULL,
    bTrackSaleBill bit NULL,
    cValueType nvarchar(20) NULL,
    fSupplyMulti float NULL,
    fMaxSupply float NULL,
    fMinSupply float NULL,
    fOrderUpLimit float NULL,
    cPlanMethod nvarchar(1) NULL,
    cSRPolicy nvarchar(2) NULL,
    bInTotalCost bit NULL,
    fConvertRate float NULL,
    bBomMain bit NULL,
    bBomSub bit NULL,
    bService bit NULL,
    bProductBill bit NULL,
    iPlanDefault smallint NULL,
    iAllocatePrintDgt tinyint NULL,
    dSDate datetime NULL,
    dEDate datetime NULL,
    iInvAdvance float NULL,
    fGrossW float NULL,
    cInvDefine1 nvarchar(20) NULL,
    cInvDefine2 nvarchar(20) NULL,
    cInvDefine3 nvarchar(20) NULL,
    cInvDefine4 nvarchar(60) NULL,
    cInvDefine5 nvarchar(60) NULL,
    cInvDefine6 nvarchar(60) NULL,
    cCreatePerson nvarchar(20) NULL,
    cModifyPerson nvarchar(20) NULL,
    dModifyDate datetime NULL,
    iMassDate int NULL,
    cMassUnit smallint NULL
)
GO
