-- Sales orders (SalesOrder): the extension rows of sales orders and the user-defined archive that
-- an extension value is looked up in. SO_SOMain, SO_SODetails, DispatchList(s) and Customer are in
-- 060_salesshipment.sql, the purchase orders a sales order is copied from in 108_purchasing.sql.

CREATE TABLE SO_SOMain_extradefine (
    ID int NOT NULL PRIMARY KEY,
    chdefine2 nvarchar(120) NULL
)
GO

CREATE TABLE SO_SODetails_extradefine (
    iSOsID int NOT NULL PRIMARY KEY,
    cbdefine9 nvarchar(120) NULL,
    cbdefine1 nvarchar(120) NULL,
    cbdefine2 nvarchar(120) NULL,
    cbdefine13 nvarchar(120) NULL,
    cbdefine12 nvarchar(120) NULL,
    cbdefine10 nvarchar(120) NULL,
    cbdefine11 nvarchar(120) NULL,
    cbdefine16 nvarchar(120) NULL,
    cbdefine14 nvarchar(120) NULL,
    cbdefine15 nvarchar(120) NULL,
    cbdefine17 nvarchar(120) NULL,
    cbdefine18 nvarchar(120) NULL,
    cbdefine19 nvarchar(120) NULL,
    cbdefine20 nvarchar(120) NULL,
    cbdefine21 nvarchar(120) NULL,
    cbdefine22 nvarchar(120) NULL,
    cbdefine23 nvarchar(120) NULL,
    cbdefine24 nvarchar(120) NULL,
    cbdefine25 nvarchar(120) NULL
)
GO

-- User-defined items (class and item) and their archive entries (value and alias).
CREATE TABLE UserDef (
    cID nvarchar(20) NOT NULL,
    cClass nvarchar(20) NULL,
    cItem nvarchar(60) NULL
)
GO

CREATE TABLE Userdefine (
    cID nvarchar(20) NOT NULL,
    cValue nvarchar(120) NULL,
    cAlias nvarchar(120) NULL
)
GO
