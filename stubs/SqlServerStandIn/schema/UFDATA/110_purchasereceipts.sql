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
    cAuditTime datetime NULL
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
    cFree10 nvarchar(120) NULL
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
