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
