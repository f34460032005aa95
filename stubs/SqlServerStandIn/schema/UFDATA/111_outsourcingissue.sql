-- Outsourcing orders and material issues (OutsourcingOrderPick, OutsourcingReturnBack,
-- OutsourcingIssueDoNegative): the tables their SQL reads that no other file creates, only the
-- columns it uses. The outsourcing order, material issue and requisition tables are in
-- 050_missing_classes.sql.

-- Purchase requisitions (请购单), the source of an outsourcing order (OM_MOMain.csrccode)
-- Arrivals and returns (到货单/退货单); outsourcing returns have cBusType 委外加工
CREATE TABLE PU_ArrivalVouch (
    ID int NOT NULL PRIMARY KEY,
    iBillType smallint NULL,
    cCode nvarchar(30) NULL,
    cBusType nvarchar(8) NULL,
    cVenCode nvarchar(20) NULL,
    cDepCode nvarchar(12) NULL,
    cpocode nvarchar(30) NULL,
    cMaker nvarchar(20) NULL,
    cMakeTime datetime NULL,
    cverifier nvarchar(20) NULL,
    caudittime datetime NULL,
    cModifyTime datetime NULL
)
GO

CREATE TABLE PU_ArrivalVouchs (
    Autoid int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    irowno int NULL,
    cInvCode nvarchar(60) NULL,
    iNum decimal(20, 6) NULL,
    iQuantity decimal(20, 6) NULL,
    fValidInQuan decimal(20, 6) NULL,
    iPOsID int NULL
)
GO

-- Substitute items, joined by the kit check of an outsourcing return (CompleteVerification)
CREATE TABLE Inventory_Sub (
    cInvSubCode nvarchar(60) NOT NULL,
    bInvKeyPart bit NULL
)
GO
