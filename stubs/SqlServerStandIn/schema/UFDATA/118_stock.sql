-- Stock documents (other receipts and issues, borrowing and returning, transfers, form
-- conversion, disassembly, items): the source documents they are made from and the tables they
-- write that no other file creates. RdRecord08/09, their lines, TransVouch and AssemVouch/s are
-- in 050_missing_classes.sql, Warehouse and Rd_Style in 060_salesshipment.sql, Inventory and
-- CurrentStock in 010_common.sql.

-- Loan-out document (借出借用单): header, lines, return lines
CREATE TABLE HY_DZ_BorrowOut (
    ID int NOT NULL PRIMARY KEY,
    ccode nvarchar(30) NULL,
    cHandler nvarchar(20) NULL
)
GO

CREATE TABLE HY_DZ_BorrowOuts (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    iQtyOut decimal(20, 6) NULL
)
GO

CREATE TABLE HY_DZ_BorrowOutBacks (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    iQtyRK decimal(20, 6) NULL
)
GO

-- Transfer order lines (调拨单)
CREATE TABLE TransVouchs (
    autoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cTVCode nvarchar(30) NULL,
    irowno int NULL,
    cInvCode nvarchar(60) NULL,
    iTVQuantity decimal(20, 6) NULL,
    iTVNum decimal(20, 6) NULL,
    cTVBatch nvarchar(60) NULL,
    iTVPCost decimal(20, 6) NULL,
    iTVPPrice decimal(20, 6) NULL,
    bCosting bit NULL,
    cItemCode nvarchar(60) NULL,
    cAssUnit nvarchar(35) NULL,
    iinvexchrate decimal(20, 6) NULL,
    iExpiratDateCalcu smallint NULL,
    iTRIds int NULL,
    iMPoIds int NULL,
    cmocode nvarchar(30) NULL,
    imoseq int NULL,
    cbMemo nvarchar(255) NULL,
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

-- Transfer request (调拨申请单): header, lines with the quantity transferred so far
CREATE TABLE ST_AppTransVouch (
    ID int NOT NULL PRIMARY KEY,
    cTVCode nvarchar(30) NULL,
    cODepCode nvarchar(12) NULL,
    cIDepCode nvarchar(12) NULL,
    cORdCode nvarchar(5) NULL,
    cIRdCode nvarchar(5) NULL
)
GO

CREATE TABLE ST_AppTransVouchs (
    autoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    irowno int NULL,
    cInvCode nvarchar(60) NULL,
    iTVQuantity decimal(20, 6) NULL,
    iTvSumQuantity decimal(20, 6) NULL,
    iTVSumNum decimal(20, 6) NULL,
    iMPoIds int NULL,
    cmocode nvarchar(30) NULL,
    imoseq int NULL,
    cbMemo nvarchar(255) NULL
)
GO

-- Budget lines of other issues
CREATE TABLE rdrecords09sub (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    iBG_Ctrl smallint NULL,
    iBGSTSum decimal(20, 6) NULL
)
GO

-- Unit groups (计量单位组) of the items; their units are in ComputationUnit
CREATE TABLE ComputationGroup (
    cGroupCode nvarchar(35) NOT NULL PRIMARY KEY,
    iGroupType tinyint NULL
)
GO
