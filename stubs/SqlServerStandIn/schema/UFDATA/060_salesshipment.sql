-- Sales issue (SalesShipmentDoc): sales-out documents made from delivery notes, the sales
-- orders behind them, and the lookups their queries join.

CREATE TABLE rdrecord32 (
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
    cSTCode nvarchar(2) NULL,
    cCusCode nvarchar(20) NULL,
    cDLCode int NULL,
    cHandler nvarchar(20) NULL,
    cMemo nvarchar(255) NULL,
    bTransFlag bit NULL,
    cMaker nvarchar(20) NULL,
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
    cShipAddress nvarchar(200) NULL,
    caddcode nvarchar(30) NULL,
    bOMFirst bit NULL,
    bFromPreYear bit NULL,
    bIsComplement smallint NULL,
    iDiscountTaxType tinyint NULL,
    ireturncount int NULL,
    iverifystate int NULL,
    iswfcontrolled int NULL,
    dnmaketime datetime NULL,
    dnmodifytime datetime NULL,
    dnverifytime datetime NULL,
    iPrintCount int NULL,
    cinvoicecompany nvarchar(20) NULL
)
GO

CREATE TABLE rdrecords32 (
    AutoID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    cBatch nvarchar(60) NULL,
    iFlag tinyint NULL,
    iNum decimal(20, 6) NULL,
    cbMemo nvarchar(255) NULL,
    iinvexchrate decimal(20, 6) NULL,
    cDefine22 nvarchar(60) NULL,
    cDefine23 nvarchar(60) NULL,
    cDefine24 nvarchar(60) NULL,
    cDefine25 nvarchar(60) NULL,
    cDefine26 float NULL,
    cDefine27 float NULL,
    cItem_class nvarchar(10) NULL,
    cItemCode nvarchar(60) NULL,
    iDLsID int NULL,
    iNQuantity decimal(20, 6) NULL,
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
    bLPUseFree bit NULL,
    iRSRowNO int NULL,
    iOriTrackID int NULL,
    ccusinvcode nvarchar(60) NULL,
    ccusinvname nvarchar(255) NULL,
    bCosting bit NULL,
    bVMIUsed bit NULL,
    cbdlcode nvarchar(30) NULL,
    iExpiratDateCalcu smallint NULL,
    iorderdid int NULL,
    iordertype tinyint NULL,
    iordercode nvarchar(30) NULL,
    iorderseq int NULL,
    ipesodid int NULL,
    ipesotype int NULL,
    cpesocode nvarchar(30) NULL,
    ipesoseq int NULL,
    isodid int NULL,
    isotype int NULL,
    csocode nvarchar(30) NULL,
    isoseq int NULL,
    irowno int NULL,
    bIAcreatebill bit NULL,
    bsaleoutcreatebill bit NULL,
    isaleoutid int NULL,
    bneedbill bit NULL,
    iposflag tinyint NULL,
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

CREATE TABLE DispatchList (
    DLID int NOT NULL PRIMARY KEY,
    cDLCode nvarchar(30) NULL,
    cBusType nvarchar(12) NULL,
    cSTCode nvarchar(2) NULL,
    cDepCode nvarchar(12) NULL,
    cPersonCode nvarchar(20) NULL,
    cCusCode nvarchar(20) NULL,
    cMemo nvarchar(255) NULL,
    cShipAddress nvarchar(200) NULL,
    caddcode nvarchar(30) NULL,
    cinvoicecompany nvarchar(20) NULL,
    cVerifier nvarchar(20) NULL,
    cCloser nvarchar(20) NULL,
    cSaleOut nvarchar(50) NULL,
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
    cDefine16 float NULL
)
GO

CREATE TABLE DispatchLists (
    AutoID int NOT NULL PRIMARY KEY,
    DLID int NOT NULL,
    iDLsID int NULL,
    iSOsID int NULL,
    cInvCode nvarchar(60) NULL,
    iQuantity decimal(20, 6) NULL,
    iNum decimal(20, 6) NULL,
    fOutQuantity decimal(20, 6) NULL,
    cBatch nvarchar(60) NULL,
    cMemo nvarchar(255) NULL,
    iInvExchRate decimal(20, 6) NULL,
    cItem_class nvarchar(10) NULL,
    cCusInvCode nvarchar(60) NULL,
    cCusInvName nvarchar(255) NULL,
    cordercode nvarchar(30) NULL,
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

CREATE TABLE SO_SOMain (
    ID int NOT NULL PRIMARY KEY,
    cSOCode nvarchar(30) NULL
)
GO

CREATE TABLE SO_SODetails (
    iSOsID int NOT NULL PRIMARY KEY,
    ID int NOT NULL,
    iRowNo int NULL,
    foutquantity decimal(20, 6) NULL
)
GO

CREATE TABLE Customer (
    cCusCode nvarchar(20) NOT NULL PRIMARY KEY,
    cCusName nvarchar(98) NULL
)
GO

CREATE TABLE Warehouse (
    cWhCode nvarchar(10) NOT NULL PRIMARY KEY,
    cWhName nvarchar(20) NULL,
    bProxyWh bit NULL,
    bWhAsset bit NULL,
    bInCost bit NULL
)
GO

CREATE TABLE AccInformation (
    cSysID nvarchar(2) NOT NULL,
    cName nvarchar(50) NOT NULL,
    cValue nvarchar(120) NULL
)
GO

CREATE TABLE SaleType (
    cSTCode nvarchar(2) NOT NULL PRIMARY KEY,
    cSTName nvarchar(20) NULL,
    cRdCode nvarchar(5) NULL
)
GO

CREATE TABLE Rd_Style (
    cRdCode nvarchar(5) NOT NULL PRIMARY KEY,
    cRdName nvarchar(12) NULL,
    bRdFlag tinyint NULL
)
GO
