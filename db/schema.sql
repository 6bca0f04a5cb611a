-- Database of the budget reports (T-SQL). Dates are 'yyyy/MM/dd' text; years are ROC years (Western - 1911).
CREATE TABLE codDepartName (dptCode varchar(10) NOT NULL PRIMARY KEY, dptName nvarchar(50), dptAliasNo varchar(10))
CREATE TABLE codTeam (teaCode varchar(10) NOT NULL PRIMARY KEY, teaName nvarchar(50))
CREATE TABLE codAccKind (accKindCode varchar(10) NOT NULL PRIMARY KEY, accKindName nvarchar(50))
CREATE TABLE codBgtSource (codCodeVer smallint NOT NULL, OrgCode varchar(10) NOT NULL, OrgName nvarchar(50), PRIMARY KEY (codCodeVer, OrgCode))
CREATE TABLE codBizName (codCodeVer smallint NOT NULL, bizCode varchar(10) NOT NULL, bizName nvarchar(50), PRIMARY KEY (codCodeVer, bizCode))
CREATE TABLE codCtrlDepBiz (codCodeVer smallint NOT NULL, dpzBizCode varchar(10) NOT NULL, dpzDepCode varchar(10) NOT NULL, PRIMARY KEY (codCodeVer, dpzBizCode, dpzDepCode))
CREATE TABLE codPlanCode (codCodeVer smallint NOT NULL, plnPlanCode varchar(20) NOT NULL, plnPlanName nvarchar(100), plnLevel smallint,
    plnCreateDate varchar(10), plnStopFlag char(1), plnStopDate varchar(10), PRIMARY KEY (codCodeVer, plnPlanCode))
CREATE TABLE codOutlayCode (codCodeVer smallint NOT NULL, oulOutlayCode varchar(20) NOT NULL, oulOutlayName nvarchar(100), oulLevel smallint,
    oulKind char(1), PRIMARY KEY (codCodeVer, oulOutlayCode))
CREATE TABLE actMain (acmYear smallint NOT NULL, acmNo varchar(20) NOT NULL, acmDate varchar(10), acmStatus varchar(2), acmBgtKind char(1),
    acmTeaCode varchar(10), acmBgtUnitNo varchar(10), acmWorkUnitNo varchar(10), acmWorkUserNo nvarchar(20), acmMemo nvarchar(200),
    acmPayName nvarchar(100), acmWordNum varchar(30), acmProdCaseNum varchar(30), PRIMARY KEY (acmYear, acmNo))
CREATE TABLE actVisa (acmYear smallint NOT NULL, acmNo varchar(20) NOT NULL, acvOutlayYear smallint, acvPlanCode varchar(20), acvOutlayCode varchar(20),
    acvBgtSourceCode varchar(10), acvAccKind varchar(10), acvBgtDepCode varchar(10), acvBizCode varchar(10), acvMoney decimal(18, 0),
    acvPayMoney decimal(18, 0), acvPrePayMoney decimal(18, 0), acvBidLeftMoney decimal(18, 0), acvBackMoney decimal(18, 0))
CREATE TABLE bgtBudget (bgtYear smallint NOT NULL, bgtOutlayYear smallint, bgtPlanCode varchar(20), bgtOutlayCode varchar(20), bgtDepCode varchar(10),
    bgtKind char(1), bgtMonth smallint, bgtMoney decimal(18, 0))
CREATE TABLE Y115_AccExch (F_VouKind int, F_ExchKind char(1), F_TopSubject varchar(30), F_DetailSubject varchar(100), F_OtherSubject varchar(30),
    F_Money decimal(18, 0), F_DC int, F_IsPass char(1), F_PassDate varchar(10))
