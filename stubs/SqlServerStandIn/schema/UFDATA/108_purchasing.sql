-- Purchase requisitions, purchase orders and purchase invoices (PurchaseRequisition,
-- PurchaseOrder, ISComplete.PurBillVouchCEREA): only the columns these jobs use.

-- Purchase requisitions (请购单): header, lines
CREATE TABLE PU_AppVouch (
    ID int NOT NULL PRIMARY KEY,
    ivtid int NULL,
    cCode nvarchar(30) NULL,
    dDate datetime NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cBusType nvarchar(8) NULL,
    cMemo nvarchar(255) NULL,
    cMaker nvarchar(20) NULL,
    cVerifier nvarchar(20) NULL,
    iverifystateex int NULL,
    ireturncount int NULL,
    IsWfControlled int NULL,
    cAuditDate datetime NULL,
    iPrintCount int NULL,
    cMakeTime datetime NULL,
    cModifyTime datetime NULL,
    cAuditTime datetime NULL,
    cChangAuditTime datetime NULL,
    dCloseTime datetime NULL
)
GO

CREATE TABLE PU_AppVouchs (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    irowno int NULL,
    ivouchrowno int NULL,
    cVenCode nvarchar(20) NULL,
    cInvCode nvarchar(60) NULL,
    fQuantity decimal(28,6) NULL,
    fUnitPrice money NULL,
    iPerTaxRate decimal(8,2) NULL,
    fTaxPrice money NULL,
    fMoney money NULL,
    dRequirDate datetime NULL,
    dArriveDate datetime NULL,
    iReceivedQTY decimal(28,6) NULL,
    iReceivedNum decimal(28,6) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    bTaxCost bit NULL,
    cPersonCodeExec nvarchar(20) NULL,
    cDepCodeExec nvarchar(12) NULL,
    cExch_Name nvarchar(8) NULL,
    iExchRate float NULL,
    iOriCost money NULL,
    iOriTaxCost money NULL,
    iOriMoney money NULL,
    iOriTaxPrice money NULL,
    iOriSum money NULL,
    iMoney money NULL,
    iTaxPrice money NULL,
    cSource nvarchar(30) NULL,
    SoType int NULL,
    iordertype int NULL
)
GO

-- Vendors and their contacts
CREATE TABLE Vendor (
    cVenCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVenName nvarchar(98) NULL,
    cVenPerson nvarchar(50) NULL
)
GO

CREATE TABLE Ven_Contact (
    cContactCode nvarchar(50) NOT NULL PRIMARY KEY,
    cContactName nvarchar(50) NULL
)
GO

-- Purchase orders (采购订单): header, lines
CREATE TABLE PO_Pomain (
    POID int NOT NULL PRIMARY KEY,
    cPOID nvarchar(30) NULL,
    dPODate datetime NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cAppCode nvarchar(30) NULL,
    cexch_name nvarchar(8) NULL,
    nflat float NULL,
    iTaxRate float NULL,
    iCost money NULL,
    iBargain money NULL,
    cMemo nvarchar(255) NULL,
    cState int NULL,
    cMaker nvarchar(20) NULL,
    cVerifier nvarchar(20) NULL,
    iVTid int NULL,
    cBusType nvarchar(8) NULL,
    iDiscountTaxType int NULL,
    iverifystateex int NULL,
    ireturncount int NULL,
    IsWfControlled int NULL,
    cmaketime datetime NULL,
    cModifyTime datetime NULL,
    cAuditTime datetime NULL,
    cAuditDate datetime NULL,
    cChangAuditTime datetime NULL,
    iPrintCount int NULL,
    cDefine14 nvarchar(120) NULL
)
GO

CREATE TABLE PO_Podetails (
    ID int NOT NULL,
    POID int NOT NULL,
    irowno int NULL,
    ivouchrowno int NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iUnitPrice money NULL,
    iMoney money NULL,
    iTax money NULL,
    iSum money NULL,
    iNatUnitPrice money NULL,
    iNatMoney money NULL,
    iNatTax money NULL,
    iNatSum money NULL,
    dArriveDate datetime NULL,
    iReceivedQTY decimal(28,6) NULL,
    iReceivedNum decimal(28,6) NULL,
    iReceivedMoney money NULL,
    iPerTaxRate decimal(8,2) NULL,
    bGsp bit NULL,
    iTaxPrice money NULL,
    bTaxCost bit NULL,
    cSource nvarchar(30) NULL,
    SoType int NULL,
    cupsocode nvarchar(30) NULL,
    iordertype int NULL,
    bgift bit NULL,
    fPoArrQuantity decimal(28,6) NULL,
    iAppIds int NULL,
    cbCloseTime datetime NULL,
    iInvQTY decimal(28,6) NULL,
    iInvMoney money NULL,
    iNatInvMoney money NULL
)
GO

-- Purchase receipts (采购入库单), the source of an invoice line: header, lines
CREATE TABLE RdRecord01 (
    ID int NOT NULL PRIMARY KEY,
    cCode nvarchar(30) NULL,
    cPTCode nvarchar(2) NULL,
    cExch_Name nvarchar(8) NULL
)
GO

CREATE TABLE RdRecords01 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    iOriCost money NULL,
    iOriTaxCost money NULL,
    iOriTaxPrice money NULL,
    iOriMoney money NULL,
    iOriSum money NULL,
    iUnitCost money NULL,
    iPrice money NULL,
    iTaxPrice money NULL,
    iSum money NULL,
    iTaxRate decimal(8,2) NULL,
    iPOsID int NULL,
    iSumBillQuantity decimal(28,6) NULL
)
GO

-- Exchange rates by currency, type, year and period
CREATE TABLE exch (
    cexch_name nvarchar(8) NOT NULL,
    itype int NOT NULL,
    iYear int NOT NULL,
    iperiod int NOT NULL,
    nflat float NULL
)
GO

-- Persons of the HR module (an invoice takes its department from its maker's)
CREATE TABLE hr_hi_person (
    cPsn_Num nvarchar(20) NOT NULL PRIMARY KEY,
    cDept_num nvarchar(12) NULL
)
GO

-- Purchase invoices (采购发票): header, lines
CREATE TABLE PurBillVouch (
    PBVID int NOT NULL PRIMARY KEY,
    cPBVBillType nvarchar(2) NULL,
    cPBVCode nvarchar(30) NULL,
    cPTCode nvarchar(2) NULL,
    dPBVDate datetime NULL,
    cVenCode nvarchar(20) NULL,
    cUnitCode nvarchar(20) NULL,
    cexch_name nvarchar(8) NULL,
    cExchRate float NULL,
    iPBVTaxRate decimal(8,2) NULL,
    cPBVMemo nvarchar(255) NULL,
    cInCode nvarchar(30) NULL,
    cBusType nvarchar(8) NULL,
    cPBVMaker nvarchar(20) NULL,
    bNegative bit NULL,
    bOriginal bit NULL,
    bFirst bit NULL,
    iVTid int NULL,
    cSource nvarchar(10) NULL,
    iDiscountTaxType int NULL,
    cContactCode nvarchar(50) NULL,
    cVenPerson nvarchar(50) NULL,
    IsWfControlled int NULL,
    cDepCode nvarchar(12) NULL,
    cPayCode nvarchar(3) NULL,
    cVenAccount nvarchar(50) NULL,
    cVenBank nvarchar(100) NULL,
    dVouDate datetime NULL,
    cPersonCode nvarchar(20) NULL
)
GO

CREATE TABLE PurBillVouchs (
    ID int NOT NULL PRIMARY KEY,
    PBVID int NOT NULL,
    ivouchrowno int NULL,
    cInvCode nvarchar(60) NULL,
    bExBill bit NULL,
    iPBVQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iOriCost money NULL,
    iOriTaxCost money NULL,
    iOriTaxPrice money NULL,
    iOriMoney money NULL,
    iOriSum money NULL,
    iCost money NULL,
    iMoney money NULL,
    iTaxPrice money NULL,
    iSum money NULL,
    iTaxRate decimal(8,2) NULL,
    RdsId int NULL,
    UpSoType nvarchar(2) NULL,
    bCosting bit NULL,
    bTaxCost bit NULL,
    iinvexchrate decimal(28,6) NULL,
    brettax bit NULL,
    iPOsID int NULL
)
GO
