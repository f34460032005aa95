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
    cFree10 nvarchar(20) NULL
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
    cVenCode nvarchar(20) NULL,
    cPTCode nvarchar(2) NULL,
    cPayCode nvarchar(3) NULL,
    cexch_name nvarchar(8) NULL,
    nflat float NULL,
    iTaxRate float NULL,
    cMemo nvarchar(255) NULL,
    iPrintCount int NULL
)
GO

CREATE TABLE OM_MODetails (
    MODetailsID int NOT NULL PRIMARY KEY,
    MOID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    csocode nvarchar(30) NULL,
    cbCloser nvarchar(20) NULL,
    iVouchRowNo int NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iUnitPrice decimal(28,6) NULL,
    iTaxPrice decimal(28,6) NULL,
    iPerTaxRate decimal(28,6) NULL,
    iArrQTY decimal(28,6) NULL,
    iArrMoney money NULL,
    iNatArrMoney money NULL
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
    fsendapplyqty decimal(20, 6) NULL,
    iWIPtype int NULL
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
    cDefine37 datetime NULL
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
    MoCode nvarchar(30) NULL
)
GO

CREATE TABLE mom_orderdetail (
    MoDId int NOT NULL PRIMARY KEY,
    MoId int NOT NULL,
    SortSeq int NULL,
    InvCode nvarchar(60) NULL,
    Qty decimal(20, 6) NULL,
    CloseUser nvarchar(20) NULL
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
    InvAlloeFlag bit NULL
)
GO
