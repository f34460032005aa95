-- Outsourcing receipts (OutsourcingReceiveDoc) and their red notes (OutsourcingReceiveDocNegative):
-- receipts (采购入库单) made from outsourcing orders or outsourcing arrivals, the arrivals, and the
-- lookups their queries join. Only the columns the SQL uses. The outsourcing orders (OM_*), the
-- material issues they back-flush (rdrecord11) and the other lookups are in 050 and 060.

-- Receipt (采购入库单)
CREATE TABLE RdRecord01 (
    ID int NOT NULL PRIMARY KEY,
    bRdFlag tinyint NULL,
    cVouchType nvarchar(2) NULL,
    cBusType nvarchar(12) NULL,
    cSource nvarchar(50) NULL,
    cWhCode nvarchar(10) NULL,
    dDate datetime NULL,
    cCode nvarchar(30) NULL,
    cRdCode nvarchar(5) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPTCode nvarchar(2) NULL,
    cVenCode nvarchar(20) NULL,
    cOrderCode nvarchar(30) NULL,
    cARVCode nvarchar(30) NULL,
    cHandler nvarchar(20) NULL,
    cMemo nvarchar(255) NULL,
    bTransFlag bit NULL,
    cMaker nvarchar(20) NULL,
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
    dVeriDate datetime NULL,
    bpufirst bit NULL,
    biafirst bit NULL,
    dARVDate datetime NULL,
    VT_ID int NULL,
    bIsSTQc bit NULL,
    ipurarriveid int NULL,
    iTaxRate decimal(20, 6) NULL,
    iExchRate decimal(20, 6) NULL,
    cExch_Name nvarchar(8) NULL,
    bOMFirst bit NULL,
    bFromPreYear bit NULL,
    bIsComplement smallint NULL,
    iDiscountTaxType tinyint NULL,
    ireturncount int NULL,
    iverifystate int NULL,
    iswfcontrolled int NULL,
    cModifyPerson nvarchar(20) NULL,
    dnmaketime datetime NULL,
    dnmodifytime datetime NULL,
    dnverifytime datetime NULL,
    bredvouch int NULL,
    bCredit bit NULL,
    iPrintCount int NULL,
    cVenPUOMProtocol nvarchar(30) NULL,
    iCreditPeriod int NULL,
    dCreditStart datetime NULL,
    dGatheringDate datetime NULL,
    cSourceCodeLs nvarchar(30) NULL
)
GO

CREATE TABLE rdrecords01 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    iUnitCost decimal(20, 6) NULL,
    iPrice decimal(20, 2) NULL,
    iAPrice decimal(20, 2) NULL,
    cbMemo nvarchar(255) NULL,
    iFlag tinyint NULL,
    iSQuantity decimal(20, 6) NULL,
    iSNum decimal(20, 6) NULL,
    iMoney decimal(20, 2) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL,
    cDefine33 nvarchar(120) NULL,
    cItem_class nvarchar(10) NULL,
    cItemCode nvarchar(60) NULL,
    iOMoDID int NULL,
    fACost decimal(20, 6) NULL,
    cName nvarchar(255) NULL,
    iNQuantity decimal(20, 6) NULL,
    chVencode nvarchar(20) NULL,
    iArrsId int NULL,
    iOriTaxCost decimal(20, 6) NULL,
    iOriCost decimal(20, 6) NULL,
    iOriMoney decimal(20, 2) NULL,
    iOriTaxPrice decimal(20, 2) NULL,
    ioriSum decimal(20, 2) NULL,
    iTaxRate decimal(20, 6) NULL,
    iTaxPrice decimal(20, 2) NULL,
    iSum decimal(20, 2) NULL,
    bTaxCost bit NULL,
    cPOID nvarchar(30) NULL,
    iMatSettleState int NULL,
    iBillSettleCount int NULL,
    bLPUseFree bit NULL,
    iOriTrackID int NULL,
    bCosting bit NULL,
    cbarvcode nvarchar(30) NULL,
    dbarvdate datetime NULL,
    iExpiratDateCalcu smallint NULL,
    iordertype tinyint NULL,
    iordercode nvarchar(30) NULL,
    isotype int NULL,
    irowno int NULL,
    bgift bit NULL,
    cBatch nvarchar(60) NULL,
    iProcessFee decimal(20, 2) NULL,
    iProcessCost decimal(20, 6) NULL,
    iMainMoDetailsID int NULL,
    cMainInvCode nvarchar(60) NULL,
    iProductType tinyint NULL,
    iMPoIds int NULL,
    cFree1 nvarchar(20) NULL,
    cFree2 nvarchar(20) NULL,
    cFree3 nvarchar(20) NULL,
    cFree4 nvarchar(20) NULL,
    cFree5 nvarchar(20) NULL,
    cFree6 nvarchar(20) NULL,
    cFree7 nvarchar(20) NULL,
    cFree8 nvarchar(20) NULL,
    cFree9 nvarchar(20) NULL,
    cFree10 nvarchar(20) NULL
)
GO

-- Arrivals (到货单), outsourcing arrivals among them; a return arrival has negative quantities
CREATE TABLE PU_ArrivalVouch (
    ID int NOT NULL PRIMARY KEY,
    cCode nvarchar(30) NULL,
    dDate datetime NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPTCode nvarchar(2) NULL,
    cpocode nvarchar(30) NULL,
    cMemo nvarchar(255) NULL,
    iTaxRate decimal(20, 6) NULL,
    iExchRate decimal(20, 6) NULL,
    cexch_name nvarchar(8) NULL,
    cVenPUOMProtocol nvarchar(30) NULL,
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
    cDefine16 float NULL
)
GO

CREATE TABLE PU_ArrivalVouchs (
    Autoid int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    ivouchrowno int NULL,
    cWhCode nvarchar(10) NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    iCost decimal(20, 6) NULL,
    iTaxRate decimal(20, 6) NULL,
    iPOsID int NULL,
    iMainMoDetailsID int NULL,
    cMainInvCode nvarchar(60) NULL,
    iProductType tinyint NULL,
    fValidInQuan decimal(20, 6) NULL,
    fValidInNum decimal(20, 6) NULL,
    cbMemo nvarchar(255) NULL,
    cItem_class nvarchar(10) NULL,
    cItemName nvarchar(255) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL
)
GO

-- Purchase orders: only their business type, read to tell proxy and asset purchases
CREATE TABLE PO_Pomain (
    POID int NOT NULL PRIMARY KEY,
    cPOID nvarchar(30) NULL,
    cBusType nvarchar(8) NULL,
    cVenCode nvarchar(20) NULL
)
GO

CREATE TABLE Vendor (
    cVenCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVenName nvarchar(98) NULL,
    cVenPUOMProtocol nvarchar(30) NULL
)
GO

-- Payment agreements (收付款协议): the credit terms of a vendor
CREATE TABLE AA_Agreement (
    cCode nvarchar(30) NOT NULL PRIMARY KEY,
    iLZYJ int NULL,
    iLZFS int NULL,
    iPLNum int NULL,
    dblZQNum int NULL
)
GO

-- Substitute items, joined by the set check (齐套) of a receipt (CompleteVerification)
CREATE TABLE Inventory_Sub (
    cInvSubCode nvarchar(60) NOT NULL
)
GO
