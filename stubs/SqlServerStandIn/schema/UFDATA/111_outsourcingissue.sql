-- Outsourcing orders and material issues (OutsourcingOrderPick, OutsourcingReturnBack,
-- OutsourcingIssueDoNegative): the tables their SQL reads that no other file creates, only the
-- columns it uses. The outsourcing order, material issue and requisition tables are in
-- 050_missing_classes.sql.

-- Purchase requisitions (请购单), the source of an outsourcing order (OM_MOMain.csrccode)
-- Arrivals and returns (到货单/退货单); outsourcing returns have cBusType 委外加工
-- Substitute items, joined by the kit check of an outsourcing return (CompleteVerification)
CREATE TABLE Inventory_Sub (
    cInvSubCode nvarchar(60) NOT NULL,
    bInvKeyPart bit NULL,
    iSurenessType smallint NULL,
    bInByProCheck bit NULL,
    iRequireTrackStyle smallint NULL,
    iBOMExpandUnitType smallint NULL,
    iAcceptDelayDays int NULL,
    iAcceptEarlyDays int NULL,
    iDrawType smallint NULL,
    bSCkeyProjections bit NULL,
    iSupplyPeriodType smallint NULL,
    iAvailabilityDate smallint NULL,
    bImport bit NULL,
    bCheckSubitemCost bit NULL,
    fRoundFactor float NULL,
    bConsiderFreeStock bit NULL,
    bSuitRetail bit NULL,
    dInvCreateDatetime datetime NULL,
    fInvCIQExch float NULL,
    iMaterialsCycle int NULL,
    fBuyExcess float NULL,
    fInvOutUpLimit float NULL
)
GO
