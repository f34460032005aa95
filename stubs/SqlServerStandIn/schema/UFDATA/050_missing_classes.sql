-- Outsourcing issue (OutsourcingIssueDoc), other-out approval (OtherOutDoc), disassembly
-- approval (DisassemblyDoc) and production order allocation lines (ManufactureOrderPick): the
-- tables their SQL reads and writes, only the columns it uses. The lookups Warehouse (in
-- 060_salesshipment.sql), Inventory, MaterialAppVouch and CurrentStock (in 010_common.sql) are
-- created elsewhere.

-- Material issue (材料出库单)
CREATE TABLE rdrecord11 (
    ID int NOT NULL PRIMARY KEY,
    bRdFlag tinyint NULL,
    cVouchType nvarchar(2) NULL,
    cBusType nvarchar(12) NULL,
    cSource nvarchar(50) NULL,
    cBusCode nvarchar(30) NULL,
    cWhCode nvarchar(10) NULL,
    dDate datetime NULL,
    cCode nvarchar(30) NULL,
    cRdCode nvarchar(5) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cPsPcode nvarchar(60) NULL,
    cMPoCode nvarchar(30) NULL,
    cVenCode nvarchar(20) NULL,
    cHandler nvarchar(20) NULL,
    cMemo nvarchar(255) NULL,
    bTransFlag bit NULL,
    cMaker nvarchar(20) NULL,
    cModifyPerson nvarchar(20) NULL,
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
    VT_ID int NULL,
    bIsSTQc bit NULL,
    iproorderid int NULL,
    bOMFirst bit NULL,
    bFromPreYear bit NULL,
    bIsLsQuery bit NULL,
    bIsComplement smallint NULL,
    iDiscountTaxType tinyint NULL,
    ireturncount int NULL,
    iverifystate int NULL,
    iswfcontrolled int NULL,
    dnmaketime datetime NULL,
    dnmodifytime datetime NULL,
    dnverifytime datetime NULL,
    bredvouch int NULL,
    bmotran bit NULL,
    bHYVouch bit NULL,
    iPrintCount int NULL,
    iMQuantity decimal(20, 6) NULL,
    cSourceCodeLs nvarchar(30) NULL
)
GO

CREATE TABLE rdrecords11 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    cBatch nvarchar(60) NULL,
    iNum decimal(20, 6) NULL,
    cAssUnit nvarchar(35) NULL,
    iinvexchrate decimal(20, 6) NULL,
    iFlag tinyint NULL,
    cbMemo nvarchar(255) NULL,
    cItem_class nvarchar(10) NULL,
    cItemCode nvarchar(60) NULL,
    cName nvarchar(255) NULL,
    cItemCName nvarchar(20) NULL,
    iNQuantity decimal(20, 6) NULL,
    iMPoIds int NULL,
    bLPUseFree bit NULL,
    iOriTrackID int NULL,
    bCosting bit NULL,
    bVMIUsed bit NULL,
    cmocode nvarchar(30) NULL,
    invcode nvarchar(60) NULL,
    imoseq int NULL,
    iopseq nvarchar(4) NULL,
    iExpiratDateCalcu smallint NULL,
    iorderdid int NULL,
    iordertype tinyint NULL,
    iordercode nvarchar(30) NULL,
    isotype int NULL,
    ipesodid int NULL,
    ipesotype int NULL,
    cpesocode nvarchar(30) NULL,
    ipesoseq int NULL,
    irowno int NULL,
    bcanreplace bit NULL,
    iposflag tinyint NULL,
    iOMoDID int NULL,
    iOMoMID int NULL,
    comcode nvarchar(30) NULL,
    iMaIDs int NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL,
    cDefine28 nvarchar(120) NULL,
    cDefine29 nvarchar(120) NULL,
    cDefine30 nvarchar(120) NULL,
    cDefine31 nvarchar(120) NULL,
    cDefine32 nvarchar(120) NULL,
    cDefine33 nvarchar(120) NULL,
    cDefine34 int NULL,
    cDefine35 int NULL,
    cDefine36 datetime NULL,
    cDefine37 datetime NULL,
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
    applycode nvarchar(30) NULL,
    applydid int NULL
)
GO

CREATE TABLE Department (
    cDepCode nvarchar(12) NOT NULL PRIMARY KEY,
    cDepName nvarchar(255) NULL
)
GO

CREATE TABLE ComputationUnit (
    cComunitCode nvarchar(35) NOT NULL PRIMARY KEY,
    iChangRate decimal(20, 6) NULL
)
GO

-- Outsourcing orders (委外订单): header, lines, materials
CREATE TABLE OM_MOMain (
    MOID int NOT NULL PRIMARY KEY,
    cCode nvarchar(30) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cVenCode nvarchar(20) NULL
)
GO

CREATE TABLE OM_MODetails (
    MODetailsID int NOT NULL PRIMARY KEY,
    MOID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    csocode nvarchar(30) NULL,
    cbCloser nvarchar(20) NULL
)
GO

CREATE TABLE OM_MOMaterials (
    MOMaterialsID int NOT NULL PRIMARY KEY,
    MoDetailsID int NOT NULL,
    MoId int NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    iSendQTY decimal(20, 6) NULL,
    fsendapplyqty decimal(20, 6) NULL
)
GO

-- Material requisition lines (领料申请单表体); the header MaterialAppVouch is in 010_common.sql
CREATE TABLE MaterialAppVouchs (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    fOutQuantity decimal(20, 6) NULL,
    iOMoDID int NULL,
    iOMoMID int NULL,
    comcode nvarchar(30) NULL,
    cbMemo nvarchar(255) NULL,
    cItem_class nvarchar(10) NULL,
    cName nvarchar(255) NULL,
    cItemCName nvarchar(20) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL,
    cDefine28 nvarchar(120) NULL,
    cDefine29 nvarchar(120) NULL,
    cDefine30 nvarchar(120) NULL,
    cDefine31 nvarchar(120) NULL,
    cDefine32 nvarchar(120) NULL,
    cDefine33 nvarchar(120) NULL,
    cDefine34 int NULL,
    cDefine35 int NULL,
    cDefine36 datetime NULL,
    cDefine37 datetime NULL,
    cBCloser nvarchar(20) NULL,
    iMPoIds int NULL,
    cmocode nvarchar(30) NULL,
    imoseq int NULL,
    invcode nvarchar(60) NULL
)
GO

-- Other out (其他出库单) and other in (其他入库单)
CREATE TABLE RdRecord09 (
    ID int NOT NULL PRIMARY KEY,
    cBusType nvarchar(12) NULL,
    cBusCode nvarchar(30) NULL,
    cWhCode nvarchar(10) NULL,
    dDate datetime NULL,
    cCode nvarchar(30) NULL,
    cHandler nvarchar(20) NULL,
    cMaker nvarchar(20) NULL,
    dVeriDate datetime NULL,
    dnmaketime datetime NULL,
    dnverifytime datetime NULL
)
GO

CREATE TABLE rdrecords09 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    cBatch nvarchar(60) NULL,
    iTrIds int NULL,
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

CREATE TABLE RdRecord08 (
    ID int NOT NULL PRIMARY KEY,
    cBusType nvarchar(12) NULL,
    cBusCode nvarchar(30) NULL,
    cWhCode nvarchar(10) NULL,
    dDate datetime NULL,
    cCode nvarchar(30) NULL,
    cHandler nvarchar(20) NULL,
    cMaker nvarchar(20) NULL,
    dVeriDate datetime NULL,
    dnmaketime datetime NULL,
    dnverifytime datetime NULL
)
GO

CREATE TABLE rdrecords08 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    cBatch nvarchar(60) NULL,
    iTrIds int NULL,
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

-- Transfer orders (调拨单): only the approval date that bounds the month of approval
CREATE TABLE TransVouch (
    ID int NOT NULL PRIMARY KEY,
    cTVCode nvarchar(30) NULL,
    dVerifyDate datetime NULL
)
GO

-- Assembly / disassembly slips (组装拆卸单)
CREATE TABLE AssemVouch (
    ID int NOT NULL PRIMARY KEY,
    cAVCode nvarchar(30) NULL,
    cVouchType nvarchar(2) NULL,
    dAVDate datetime NULL,
    cMaker nvarchar(20) NULL,
    cVerifyPerson nvarchar(20) NULL,
    dVerifyDate datetime NULL,
    dnmaketime datetime NULL,
    dnverifytime datetime NULL
)
GO

CREATE TABLE AssemVouchs (
    autoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cAVCode nvarchar(30) NULL,
    cInvCode nvarchar(60) NULL,
    iAVQuantity decimal(20, 6) NULL
)
GO

-- Production orders (生产订单): header, lines, line dates, allocation lines; parts
CREATE TABLE mom_order (
    MoId int NOT NULL PRIMARY KEY,
    MoCode nvarchar(30) NULL,
    cSysBarCode nvarchar(80) NULL,
    CreateDate datetime NULL,
    CreateTime datetime NULL,
    CreateUser nvarchar(20) NULL,
    ModifyDate datetime NULL,
    ModifyTime datetime NULL,
    ModifyUser nvarchar(20) NULL,
    UpdCount int NULL,
    VTid int NULL,
    RelsVTid int NULL,
    cmaketime datetime NULL,
    cModifyTime datetime NULL,
    cAuditTime datetime NULL,
    cChangAuditTime datetime NULL
)
GO

CREATE TABLE mom_orderdetail (
    MoDId int NOT NULL PRIMARY KEY,
    MoId int NOT NULL,
    SortSeq int NULL,
    InvCode nvarchar(60) NULL,
    Qty decimal(20, 6) NULL,
    CloseUser nvarchar(20) NULL,
    MoClass tinyint NULL,
    MoTypeId int NULL,
    MrpQty decimal(20, 6) NULL,
    AuxUnitCode nvarchar(35) NULL,
    AuxQty decimal(20, 6) NULL,
    ChangeRate decimal(20, 6) NULL,
    MoLotCode nvarchar(60) NULL,
    WhCode nvarchar(10) NULL,
    MDeptCode nvarchar(12) NULL,
    OrderType tinyint NULL,
    OrderDId int NULL,
    OrderCode nvarchar(30) NULL,
    OrderSeq int NULL,
    CustCode nvarchar(20) NULL,
    DeclaredQty decimal(20, 6) NULL,
    QualifiedInQty decimal(20, 6) NULL,
    Status tinyint NULL,
    OrgStatus tinyint NULL,
    BomId int NULL,
    RoutingId int NULL,
    CustBomId int NULL,
    DemandId int NULL,
    PlanCode nvarchar(30) NULL,
    PartId int NULL,
    cbSysBarCode nvarchar(80) NULL,
    Free1 nvarchar(20) NULL,
    Free2 nvarchar(20) NULL,
    Free3 nvarchar(20) NULL,
    Free4 nvarchar(20) NULL,
    Free5 nvarchar(20) NULL,
    Free6 nvarchar(20) NULL,
    Free7 nvarchar(20) NULL,
    Free8 nvarchar(20) NULL,
    Free9 nvarchar(20) NULL,
    Free10 nvarchar(20) NULL,
    SfcFlag bit NULL,
    CrpFlag bit NULL,
    QcFlag bit NULL,
    LeadTime int NULL,
    WIPType tinyint NULL,
    SupplyWhCode nvarchar(10) NULL,
    OpScheduleType tinyint NULL,
    ReasonCode nvarchar(20) NULL,
    Remark nvarchar(255) NULL,
    SourceQCId int NULL,
    SourceQCDId int NULL,
    SourceMoId int NULL,
    SourceMoDId int NULL,
    SourceQCVouchType tinyint NULL,
    SourceSvcVouchType tinyint NULL,
    PAllocateId int NULL,
    RelsTime datetime NULL,
    AuditStatus tinyint NULL,
    Iswfcontrolled int NULL,
    iVerifyState int NULL,
    iReturnCount int NULL,
    CollectiveFlag tinyint NULL,
    SoType tinyint NULL,
    ReformFlag bit NULL,
    RelsUser nvarchar(20) NULL,
    RelsDate datetime NULL,
    FmFlag bit NULL,
    BomType tinyint NULL,
    RoutingType tinyint NULL,
    OrdFlag bit NULL,
    RunCardFlag bit NULL,
    RequisitionFlag bit NULL,
    AlloVTid int NULL,
    RelsAlloVTid int NULL,
    cbCloseTime datetime NULL,
    Define29 nvarchar(120) NULL
)
GO

CREATE TABLE mom_morder (
    MoDId int NOT NULL PRIMARY KEY,
    MoId int NOT NULL,
    StartDate datetime NULL,
    DueDate datetime NULL
)
GO

CREATE TABLE bas_part (
    PartId int NOT NULL PRIMARY KEY,
    InvCode nvarchar(60) NULL
)
GO

CREATE TABLE mom_moallocate (
    AllocateId int NOT NULL PRIMARY KEY,
    MoDId int NOT NULL,
    SortSeq int NULL,
    OpSeq nvarchar(4) NULL,
    ComponentId int NULL,
    FVFlag tinyint NULL,
    BaseQtyN decimal(20, 6) NULL,
    BaseQtyD decimal(20, 6) NULL,
    ParentScrap decimal(20, 6) NULL,
    CompScrap decimal(20, 6) NULL,
    Qty decimal(20, 6) NULL,
    IssQty decimal(20, 6) NULL,
    DeclaredQty decimal(20, 6) NULL,
    StartDemDate datetime NULL,
    EndDemDate datetime NULL,
    WhCode nvarchar(10) NULL,
    WIPType tinyint NULL,
    ByproductFlag bit NULL,
    QcFlag bit NULL,
    Offset smallint NULL,
    InvCode nvarchar(60) NULL,
    AuxQty decimal(20, 6) NULL,
    ChangeRate decimal(20, 6) NULL,
    Define33 nvarchar(120) NULL,
    ReplenishQty decimal(20, 6) NULL,
    TransQty decimal(20, 6) NULL,
    SoType tinyint NULL,
    QmFlag bit NULL,
    OrgQty decimal(20, 6) NULL,
    OrgAuxQty decimal(20, 6) NULL,
    RequisitionFlag bit NULL,
    RequisitionQty decimal(20, 6) NULL,
    RequisitionIssQty decimal(20, 6) NULL,
    CostWIPRel bit NULL,
    PickingQty decimal(20, 6) NULL,
    PickingAuxQty decimal(20, 6) NULL,
    UpperMoQty decimal(20, 6) NULL,
    InvAlloeFlag bit NULL,
    LotNo nvarchar(60) NULL,
    Free1 nvarchar(20) NULL,
    Free2 nvarchar(20) NULL,
    Free3 nvarchar(20) NULL,
    Free4 nvarchar(20) NULL,
    Free5 nvarchar(20) NULL,
    Free6 nvarchar(20) NULL,
    Free7 nvarchar(20) NULL,
    Free8 nvarchar(20) NULL,
    Free9 nvarchar(20) NULL,
    Free10 nvarchar(20) NULL,
    OpComponentId int NULL,
    Define22 nvarchar(60) NULL,
    Define23 nvarchar(60) NULL,
    Define24 nvarchar(60) NULL,
    Define25 nvarchar(60) NULL,
    Define26 float NULL,
    Define27 float NULL,
    Define28 nvarchar(120) NULL,
    Define29 nvarchar(120) NULL,
    Define30 nvarchar(120) NULL,
    Define31 nvarchar(120) NULL,
    Define32 nvarchar(120) NULL,
    Define34 int NULL,
    Define35 int NULL,
    Define36 datetime NULL,
    Define37 datetime NULL,
    Remark nvarchar(255) NULL,
    ProductType tinyint NULL,
    SoDId nvarchar(30) NULL,
    SoCode nvarchar(30) NULL,
    SoSeq int NULL,
    DemandCode nvarchar(30) NULL,
    CostItemCode nvarchar(60) NULL,
    CostItemName nvarchar(255) NULL,
    cSubSysBarCode nvarchar(80) NULL,
    FactoryCode nvarchar(50) NULL
)
GO
