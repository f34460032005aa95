-- Production orders and material issues (ManufactureOrder, MOIssueApplyDoc, MOIssueDoc): the
-- tables their SQL reads that no other file creates, only the columns it uses. The production
-- order tables (mom_order, mom_orderdetail, mom_morder, mom_moallocate, bas_part) and the issue
-- itself (rdrecord11, rdrecords11) are in 050_missing_classes.sql.

-- Bills of material: header, parent, component lines, component options
CREATE TABLE bom_bom (
    BomId int NOT NULL PRIMARY KEY,
    BomType tinyint NULL,
    VersionEndDate datetime NULL
)
GO

CREATE TABLE bom_parent (
    BomId int NOT NULL,
    ParentId int NOT NULL
)
GO

CREATE TABLE bom_opcomponent (
    OpComponentId int NOT NULL PRIMARY KEY,
    BomId int NOT NULL,
    SortSeq int NULL,
    OpSeq nvarchar(4) NULL,
    ComponentId int NULL,
    FVFlag tinyint NULL,
    BaseQtyN decimal(20, 6) NULL,
    BaseQtyD decimal(20, 6) NULL,
    CompScrap decimal(20, 6) NULL,
    ByproductFlag bit NULL,
    OptionsId int NULL,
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
    Define33 nvarchar(120) NULL,
    Define34 int NULL,
    Define35 int NULL,
    Define36 datetime NULL,
    Define37 datetime NULL,
    Remark nvarchar(255) NULL,
    ProductType tinyint NULL
)
GO

CREATE TABLE bom_opcomponentopt (
    OptionsId int NOT NULL PRIMARY KEY,
    WIPType tinyint NULL
)
GO

-- Production order line extra fields (joined by the order query)
CREATE TABLE mom_orderdetail_extradefine (
    MoDId int NOT NULL PRIMARY KEY
)
GO

-- Component replenishment applications (子件补料申请单): header and lines
CREATE TABLE mom_replenishapply (
    ApplyId int NOT NULL PRIMARY KEY,
    DocCode nvarchar(30) NULL,
    Define1 nvarchar(20) NULL,
    Define2 nvarchar(20) NULL,
    Define3 nvarchar(20) NULL,
    Define4 datetime NULL,
    Define5 int NULL,
    Define6 datetime NULL,
    Define7 float NULL,
    Define8 nvarchar(4) NULL,
    Define9 nvarchar(8) NULL,
    Define10 nvarchar(60) NULL,
    Define11 nvarchar(120) NULL,
    Define12 nvarchar(120) NULL,
    Define13 nvarchar(120) NULL,
    Define14 nvarchar(120) NULL,
    Define15 int NULL,
    Define16 float NULL
)
GO

CREATE TABLE mom_replenishapplydtl (
    ApplyDId int NOT NULL PRIMARY KEY,
    ApplyId int NOT NULL,
    MoAllocateId int NULL,
    ApplyQty decimal(20, 6) NULL,
    AuxApplyQty decimal(20, 6) NULL,
    CmplQty decimal(20, 6) NULL,
    Remark nvarchar(255) NULL,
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
    Define33 nvarchar(120) NULL,
    Define34 int NULL,
    Define35 int NULL,
    Define36 datetime NULL,
    Define37 datetime NULL
)
GO
