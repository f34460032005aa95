-- Arrivals and delivery notices (CreatePOArrive, CreatePuArrivalVouch, DeliveryNotice): arrival
-- vouchers (also their red rejection slips), the purchase orders they come from, and the vendor
-- lookup. Only the columns their SQL uses. Department, OM_MOMain/OM_MODetails/OM_MOMaterials (in
-- 050_missing_classes.sql), AccInformation (060_salesshipment.sql) and Inventory (010_common.sql)
-- are created elsewhere.

-- Arrival voucher (到货单): iBillType 0 arrival, 2 rejection slip
CREATE TABLE PU_ArrivalVouch (
    ID int NOT NULL PRIMARY KEY,
    iVTid int NULL,
    cCode nvarchar(30) NOT NULL,
    cPTCode nvarchar(2) NULL,
    dDate datetime NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPayCode nvarchar(3) NULL,
    cexch_name nvarchar(8) NULL,
    iExchRate float NULL,
    iTaxRate float NULL,
    cMemo nvarchar(255) NULL,
    cBusType nvarchar(8) NULL,
    cMaker nvarchar(20) NULL,
    bNegative tinyint NULL,
    iDiscountTaxType tinyint NULL,
    iBillType tinyint NULL,
    cMakeTime datetime NULL,
    cModifyTime datetime NULL,
    cAuditDate datetime NULL,
    caudittime datetime NULL,
    cverifier nvarchar(20) NULL,
    iverifystateex int NULL,
    IsWfControlled int NULL,
    iflowid int NULL,
    iPrintCount int NULL,
    cpocode nvarchar(30) NULL,
    dclosedate datetime NULL,
    cDefine11 nvarchar(120) NULL
)
GO

CREATE TABLE PU_ArrivalVouchs (
    Autoid int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    irowno int NULL,
    ivouchrowno int NULL,
    cWhCode nvarchar(10) NULL,
    cInvCode nvarchar(60) NOT NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iOriCost decimal(28,6) NULL,
    iOriTaxCost decimal(28,6) NULL,
    iOriMoney money NULL,
    iOriTaxPrice money NULL,
    iOriSum money NULL,
    iCost decimal(28,6) NULL,
    iMoney money NULL,
    iTaxPrice money NULL,
    iSum money NULL,
    iTaxRate decimal(28,6) NULL,
    cbMemo nvarchar(255) NULL,
    cDefine32 nvarchar(120) NULL,
    cDefine33 nvarchar(120) NULL,
    cDefine37 datetime NULL,
    iPOsID int NULL,
    fValidInQuan decimal(28,6) NULL,
    fRealQuantity decimal(28,6) NULL,
    fValidQuantity decimal(28,6) NULL,
    fRetQuantity decimal(28,6) NULL,
    fInValidInQuan decimal(28,6) NULL,
    bGsp tinyint NULL,
    fValidNum decimal(28,6) NULL,
    fValidInNum decimal(28,6) NULL,
    fRealNum decimal(28,6) NULL,
    bTaxCost bit NULL,
    SoType int NULL,
    fInvalidInNum decimal(28,6) NULL,
    iinvexchrate decimal(28,6) NULL,
    cordercode nvarchar(30) NULL,
    RejectSource tinyint NULL,
    iExpiratDateCalcu smallint NULL,
    iordertype tinyint NULL,
    bgift bit NULL,
    dPDate datetime NULL,
    dVDate datetime NULL,
    imassdate int NULL,
    cmassunit smallint NULL,
    cExpirationdate nvarchar(10) NULL,
    cFree1 nvarchar(20) NULL,
    cFree2 nvarchar(20) NULL,
    cFree3 nvarchar(20) NULL,
    cFree4 nvarchar(20) NULL,
    cFree5 nvarchar(20) NULL,
    cFree6 nvarchar(20) NULL,
    cFree7 nvarchar(20) NULL,
    cFree8 nvarchar(20) NULL,
    cFree9 nvarchar(20) NULL,
    cFree10 nvarchar(20) NULL,
    cItemCode nvarchar(60) NULL,
    cBatch nvarchar(60) NULL,
    fKPQuantity decimal(28,6) NULL,
    finValidQuantity decimal(28,6) NULL,
    fRefuseQuantity decimal(28,6) NULL,
    iProductType tinyint NULL,
    bexigency bit NULL,
    iCorId int NULL,
    irejectautoid int NULL,
    carrivalcode nvarchar(30) NULL
)
GO

-- Purchase order (采购订单): header, lines
CREATE TABLE PO_Pomain (
    POID int NOT NULL PRIMARY KEY,
    cPOID nvarchar(30) NOT NULL,
    cPTCode nvarchar(2) NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPayCode nvarchar(3) NULL,
    cexch_name nvarchar(8) NULL,
    nflat float NULL,
    iTaxRate float NULL,
    cMemo nvarchar(255) NULL,
    iDiscountTaxType tinyint NULL,
    iPrintCount int NULL,
    cDefine11 nvarchar(120) NULL
)
GO

CREATE TABLE PO_Podetails (
    ID int NOT NULL PRIMARY KEY,
    POID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iUnitPrice decimal(28,6) NULL,
    iTaxPrice decimal(28,6) NULL,
    iPerTaxRate decimal(28,6) NULL,
    cbMemo nvarchar(255) NULL,
    iArrQTY decimal(28,6) NULL,
    iArrMoney money NULL,
    iNatArrMoney money NULL,
    fPoRefuseQuantity decimal(28,6) NULL
)
GO

CREATE TABLE Vendor (
    cVenCode nvarchar(20) NOT NULL PRIMARY KEY,
    cVenName nvarchar(98) NULL
)
GO

-- Key-part flags of items (DeliveryNotice's issued-material check)
CREATE TABLE Inventory_Sub (
    cInvSubCode nvarchar(60) NOT NULL PRIMARY KEY,
    bInvKeyPart bit NULL
)
GO
