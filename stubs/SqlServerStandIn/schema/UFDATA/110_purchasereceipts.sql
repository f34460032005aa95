-- Purchase receipts (PurchaseReceiveDoc) and their red notes (PurchaseReceiveDoctNegative), the
-- purchase returns they list (PurchaseReturnBack): the receipts, the purchase orders and arrival
-- vouchers they are made from, and the lookups their queries join. Warehouse is in
-- 060_salesshipment.sql, Department and ComputationUnit in 050_missing_classes.sql, Inventory
-- and CurrentStock in 010_common.sql.

-- Purchase receipt (采购入库单), also the red one (bredvouch = 1)
-- Purchase order (采购订单): header, lines
-- Arrival voucher (到货单), also the return (退货单, negative quantities): header, lines
CREATE TABLE PU_ArrivalVouch (
    ID int NOT NULL PRIMARY KEY,
    cCode nvarchar(30) NULL,
    iBillType smallint NULL,
    cBusType nvarchar(8) NULL,
    dDate datetime NULL,
    cpocode nvarchar(30) NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPTCode nvarchar(2) NULL,
    cexch_name nvarchar(8) NULL,
    iTaxRate float NULL,
    cVenPUOMProtocol nvarchar(30) NULL,
    cMemo nvarchar(255) NULL,
    cMaker nvarchar(20) NULL,
    cMakeTime datetime NULL,
    cModifyTime datetime NULL,
    cVerifier nvarchar(20) NULL,
    cAuditTime datetime NULL,
    iExchRate float NULL,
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
    irowno int NULL,
    cInvCode nvarchar(60) NULL,
    cWhCode nvarchar(10) NULL,
    cBatch nvarchar(60) NULL,
    iQuantity decimal(28, 6) NULL,
    iNum decimal(28, 6) NULL,
    fValidInQuan decimal(28, 6) NULL,
    fValidInNum decimal(28, 6) NULL,
    iPOsID int NULL,
    cbMemo nvarchar(255) NULL,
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
    ivouchrowno int NULL,
    iCost money NULL,
    iTaxRate decimal(8,2) NULL,
    iMainMoDetailsID int NULL,
    cMainInvCode nvarchar(60) NULL,
    iProductType tinyint NULL,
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

-- Payment terms agreements (账期协议) the receipts' credit dates come from
CREATE TABLE AA_Agreement (
    cCode nvarchar(30) NOT NULL PRIMARY KEY,
    iLZYJ int NULL,
    iLZFS int NULL,
    iPLNum int NULL,
    dblZQNum float NULL
)
GO
