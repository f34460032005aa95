-- Sales orders and delivery notices (SalesOrder, SalesDeliveryNotice): the purchase orders a
-- sales order is copied from, the extension rows of sales orders and the user-defined archive
-- that an extension value is looked up in. SO_SOMain, SO_SODetails, DispatchList(s) and Customer
-- are in 060_salesshipment.sql.

CREATE TABLE PO_Pomain (
    POID int NOT NULL PRIMARY KEY,
    cPOID nvarchar(30) NULL,
    cexch_name nvarchar(8) NULL,
    nflat float NULL,
    iTaxRate float NULL,
    cMemo nvarchar(255) NULL,
    cVerifier nvarchar(20) NULL,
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
    cDefine13 nvarchar(120) NULL,
    cDefine14 nvarchar(120) NULL,
    cDefine15 int NULL,
    cDefine16 float NULL,
    cAuditDate datetime NULL,
    cAuditTime datetime NULL
)
GO

CREATE TABLE PO_Podetails (
    ID int NOT NULL,
    POID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(28,6) NULL,
    iNum decimal(28,6) NULL,
    iTaxPrice money NULL,
    iUnitPrice money NULL,
    iMoney money NULL,
    iTax money NULL,
    iSum money NULL,
    iNatUnitPrice money NULL,
    iNatMoney money NULL,
    iNatTax money NULL,
    iNatSum money NULL,
    iPerTaxRate decimal(8,2) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL,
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
