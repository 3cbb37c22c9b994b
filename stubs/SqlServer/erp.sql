-- Stand-in for SQL Server: the ERP database that the app reads and writes (tables, views, types, functions, procedures), plain.
--
-- Made from the app's own SQL in src/ (shared/SQLSERVER.md). Run once, as the owner, when the database is made; one
-- batch per part between "go" lines. Tables start empty: seed.sql (or a test) puts the rows in.
--
-- Forms used: create type ... from, create table, create view, inline functions (one return), procedures.
-- Ids are int; tables whose rows the app or a procedure inserts without an Id have identity(1,1).
-- Dates (dtDate) are date: the time is cut off; every other date and time is datetime. Discount, VatTariff and Margin are fractions 0..1 with 4 decimals (the app shows
-- them as percentages with FractionDigits - 2 decimals). XFields are xml holding a plain list of <Name>value</Name>
-- elements (see dbo.ModifyXFields).
-- Two views stand over a table because the app writes base columns and reads a derived one: CntPersons (FllName from
-- FrsName and LstName) over CntPersonData, and Attachments (SizeKb from Size) over AttachmentData. The app inserts,
-- updates and deletes through these views as one can through a one-table view in SQL Server.

-- Alias types: every dt* name the app declares, uses in temp tables or looks up in sys.types.

-- ids
create type dtAccountId from int
create type dtArtGroupId from int
create type dtArticleId from int
create type dtBankId from int
create type dtCntPersonId from int
create type dtCompanyId from int
create type dtCountryId from int
create type dtCstTrfTypeId from int
create type dtDepartmentId from int
create type dtDlvConditionId from int
create type dtDocumentId from int
create type dtEmployeeId from int
create type dtId from int
create type dtInpItemId from int
create type dtMeasureId from int
create type dtPckTypeId from int
create type dtPrcTaskId from int
create type dtProcedureId from int
create type dtProcessId from int
create type dtProjectId from int
create type dtStcExpTypeId from int
create type dtStcRcpTypeId from int
create type dtStoreId from int
create type dtTaskId from int
create type dtTrpTypeId from int
create type dtWrkOprClockingId from int

-- enumerations and counts (the app's enums are sent as ints)
create type dtClcStatus from int
create type dtCount from int
create type dtDays from int
create type dtDlvMethod from int
create type dtPmnMethod from int
create type dtInpItmRating from int
create type dtSrvArtStatus from int
create type dtTskNtType from int
create type dtCarRun from int

-- flags, dates
create type dtBoolean from bit
create type dtDate from date
create type dtDtTime from datetime

-- numbers
create type dtAmount from decimal(18, 2)
create type dtQuantity from decimal(18, 4)
create type dtFlQuantity from decimal(18, 2)
create type dtHours from decimal(18, 2)
create type dtSlsUntPrice from decimal(18, 4)
create type dtPrcUntPrice from decimal(18, 4)
create type dtUntCost from decimal(18, 4)
create type dtDiscount from decimal(5, 4)
create type dtVatTariff from decimal(5, 4)
create type dtMargin from decimal(5, 4)
create type dtDimension from decimal(18, 3)
create type dtVolume from decimal(18, 4)
create type dtWeight from decimal(18, 3)
create type dtSequenceNo from decimal(9, 2)

-- codes, names, texts (bounded: the app gives its text boxes max_length as their length)
create type dtCurrencyId from nvarchar(3)
create type dtDocumentNo from nvarchar(20)
create type dtCarRegistrationNo from nvarchar(20)
create type dtCmpCode from nvarchar(20)
create type dtPstCode from nvarchar(20)
create type dtArtBarCode from nvarchar(50)
create type dtArtCode from nvarchar(50)
create type dtBnkAccountNo from nvarchar(50)
create type dtCarMark from nvarchar(50)
create type dtCntPrsGrpFllCode from nvarchar(50)
create type dtDprFllCode from nvarchar(50)
create type dtEmpCode from nvarchar(50)
create type dtLotNo from nvarchar(50)
create type dtPacking from nvarchar(50)
create type dtPhone from nvarchar(50)
create type dtPrjFllCode from nvarchar(50)
create type dtPrtCode from nvarchar(50)
create type dtStcExpTpFllCode from nvarchar(50)
create type dtStcRcpTpFllCode from nvarchar(50)
create type dtStrFllCode from nvarchar(50)
create type dtStrLocation from nvarchar(50)
create type dtTrackingNo from nvarchar(50)
create type dtAtcName from nvarchar(100)
create type dtCntPrsFncName from nvarchar(100)
create type dtCntPrsGrpName from nvarchar(100)
create type dtCtName from nvarchar(100)
create type dtDprName from nvarchar(100)
create type dtEMail from nvarchar(100)
create type dtFlCnsTpName from nvarchar(100)
create type dtFlTpName from nvarchar(100)
create type dtFrsName from nvarchar(100)
create type dtJobTpName from nvarchar(100)
create type dtLstName from nvarchar(100)
create type dtPrjName from nvarchar(100)
create type dtStcExpTpName from nvarchar(100)
create type dtStcRcpTpName from nvarchar(100)
create type dtStrName from nvarchar(100)
create type dtAddress from nvarchar(200)
create type dtAddressee from nvarchar(200)
create type dtArtName from nvarchar(200)
create type dtArtType from nvarchar(200)
create type dtCmpName from nvarchar(200)
create type dtFllName from nvarchar(200)
create type dtPrtName from nvarchar(200)
create type dtSmlNotes from nvarchar(255)
create type dtWsAddress from nvarchar(255)
create type dtWwwAddress from nvarchar(255)
create type dtNotes from nvarchar(4000)
go

-- The stand-in's own logins (not an ERP table): LOGIN7 is checked against these rows.
create table Logins
(
	Name nvarchar(128) not null primary key,
	Password nvarchar(128) not null
)
go

-- ===== Settings and security =====

create table ScrSettings
(
	ModuleId nvarchar(20) not null,
	IntCntCode nvarchar(10) null,
	IntAcsCode nvarchar(10) null,
	NtnAcsCode nvarchar(10) null,
	SmsSender nvarchar(50) null,
	SmtpHost nvarchar(255) null,
	SmtpPort int null,
	SmtpSslEnabled bit null,
	SmtpUsername nvarchar(128) null,
	SmtpPassword nvarchar(128) null
)
go

create table OrgSettings
(
	CmpName dtCmpName null,
	CmpCode dtCmpCode null,
	CmpEMail dtEMail null,
	CmpAddress dtAddress null,
	CmpCityId int null
)
go

-- The nine TrnTypeId columns are the document-number prefixes that the app's bar codes carry ("ORD-15").
create table TrdSettings
(
	DflStoreId dtStoreId null,
	OrdTrnTypeId nvarchar(10) null,
	InvTrnTypeId nvarchar(10) null,
	RtrTrnTypeId nvarchar(10) null,
	PrcOrdTrnTypeId nvarchar(10) null,
	PrcInvTrnTypeId nvarchar(10) null,
	PrcRtrTrnTypeId nvarchar(10) null,
	StcRcpVchTrnTypeId nvarchar(10) null,
	StcExpVchTrnTypeId nvarchar(10) null,
	StcTrnVchTrnTypeId nvarchar(10) null,
	InvStcExpTypeId dtStcExpTypeId null,
	PrcRtrStcExpTypeId dtStcExpTypeId null,
	RtrStcRcpTypeId dtStcRcpTypeId null,
	PrcInvStcRcpTypeId dtStcRcpTypeId null,
	PrdStcRcpTypeId dtStcRcpTypeId null,
	LogEMail dtEMail null,
	WrtOffCompanyId dtCompanyId null,
	SlsCompanyId dtCompanyId null
)
go

create table GrgSettings
(
	WrkTrnTypeId nvarchar(10) null,
	WrkStoreId dtStoreId null,
	ClnProcedureId dtProcedureId null
)
go

create table LdgSettings
(
	NtnCurrencyId dtCurrencyId null
)
go

create table DbaSettings
(
	CustomContentKey nvarchar(255) null,
	WebUsername nvarchar(128) null,
	WebPassword nvarchar(128) null,
	FilesUrl nvarchar(255) null
)
go

create table Modules
(
	Id nvarchar(20) not null primary key,
	Name nvarchar(100) null
)
go

-- Modules forbidden to a user.
create table UsrFrbModules
(
	UserId nvarchar(128) not null,
	ModuleId nvarchar(20) not null,
	constraint PK_UsrFrbModules primary key (UserId, ModuleId)
)
go

create table UsrObjects
(
	UserId nvarchar(128) not null,
	ObjectId nvarchar(128) not null,
	VwData bit not null default 0,
	InsData bit not null default 0,
	UpdData bit not null default 0,
	DltData bit not null default 0,
	VwAttachments bit not null default 0,
	InsAttachments bit not null default 0,
	DltAttachments bit not null default 0,
	constraint PK_UsrObjects primary key (UserId, ObjectId)
)
go

-- OptionIds the app asks for: DefaultStore (a store FllCode), AllowExceedingExpenditureArticleLimit, DflWrkStrTime
-- (a time of day), ViewableAttachmentProcedureIds (a comma list of ids), FilterStore (a store-code prefix, see
-- spGetUserFilterStore).
create table UsrOptions
(
	UserId nvarchar(128) not null,
	OptionId nvarchar(128) not null,
	Value nvarchar(4000) null,
	constraint PK_UsrOptions primary key (UserId, OptionId)
)
go

-- Objects whose records may carry attachments; Id is the object segment of the app's type names (Companies, Tasks...).
create table Objects
(
	Id nvarchar(128) not null primary key,
	Name nvarchar(100) null,
	HasAttachments bit not null default 0,
	MaxAtcSize int null,
	MaxAtcDimension int null
)
go

-- Action: 0 insert, 1 update, 2 delete. RecordId is text: a record id ('15') or, for ObjectId 'Attachments',
-- 'Module/Object/Record/Name'.
create table ActLog
(
	Id int identity(1, 1) not null primary key,
	DtTime datetime not null,
	ObjectId nvarchar(128) not null,
	RecordId nvarchar(400) not null,
	Action int not null,
	UserId nvarchar(128) null
)
go

-- Written by spLogSession.
create table SessionLog
(
	Id int identity(1, 1) not null primary key,
	DtTime datetime not null,
	UserId nvarchar(128) null,
	Info nvarchar(4000) null
)
go

-- Attachment files: the file itself lives in the file store (DbaSettings.FilesUrl); a row says it is there.
create table AttachmentData
(
	ModuleId nvarchar(20) not null,
	ObjectId nvarchar(128) not null,
	RecordId nvarchar(128) not null,
	Name dtAtcName not null,
	Size int null,
	constraint PK_AttachmentData primary key (ModuleId, ObjectId, RecordId, Name)
)
go

create view Attachments as
select ModuleId, ObjectId, RecordId, Name, Size, convert(decimal(18, 1), round(Size / 1024.0, 1)) SizeKb
from AttachmentData
go

-- ===== Organisation =====

create table Countries
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

create table Cities
(
	Id int not null primary key,
	Name dtCtName not null,
	CountryId dtCountryId null
)
go

create table Functions
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

create table Departments
(
	Id int not null primary key,
	FllCode dtDprFllCode not null,
	Name dtDprName not null,
	Active bit not null default 1,
	Address dtAddress null,
	PstCode dtPstCode null,
	CityId int null
)
go

create table Projects
(
	Id int not null primary key,
	FllCode dtPrjFllCode not null,
	Name dtPrjName not null,
	Active bit not null default 1,
	Address dtAddress null,
	PstCode dtPstCode null,
	CityId int null
)
go

-- Code is the employee's login name (compared with suser_sname()).
create table Employees
(
	Id int not null primary key,
	Code dtEmpCode not null,
	FllName dtFllName not null,
	FunctionId int not null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	Active bit not null default 1,
	IntPhone dtPhone null,
	Phone dtPhone null,
	Fax dtPhone null,
	Mobile dtPhone null,
	EMail dtEMail null,
	unique (Code)
)
go

-- ===== Customers and contacts =====

create table IndBranches
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

create table CstGroups
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

create table SplGroups
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

create table Banks
(
	Id int not null primary key,
	Name nvarchar(100) not null
)
go

-- Color: signed ARGB. CurrencyId: a currency code, shown as the unit of amounts.
create table Companies
(
	Id int not null primary key,
	Code dtCmpCode null,
	VatCode dtCmpCode null,
	Name dtCmpName not null,
	Color int null,
	IndBranchId int null,
	CstGroupId int null,
	SplGroupId int null,
	Notes dtNotes null,
	Active bit not null default 1,
	Address dtAddress null,
	PstCode dtPstCode null,
	CityId int null,
	DlvAddress dtAddress null,
	DlvPstCode dtPstCode null,
	DlvCityId int null,
	Phone dtPhone null,
	Fax dtPhone null,
	Mobile dtPhone null,
	EMail dtEMail null,
	WwwAddress dtWwwAddress null,
	CurrencyId dtCurrencyId null,
	DbtLimit dtAmount null,
	CrdLimit dtAmount null,
	BnkCorrespondentId dtBankId null,
	BnkCrsAccountNo dtBnkAccountNo null,
	BankId dtBankId null,
	BnkAccountNo dtBnkAccountNo null,
	CrrStoreId dtStoreId null,
	PrcTrackingUrl dtWsAddress null,
	NxtInvDate dtDate null,
	NxtDlvDate dtDate null
)
go

create table CmpCntEmployees
(
	CompanyId dtCompanyId not null,
	EmployeeId dtEmployeeId not null,
	constraint PK_CmpCntEmployees primary key (CompanyId, EmployeeId)
)
go

create table CmpSlsArticles
(
	CompanyId dtCompanyId not null,
	ArticleId dtArticleId not null,
	UntPrice dtSlsUntPrice null,
	Discount dtDiscount null,
	Margin dtMargin null,
	constraint PK_CmpSlsArticles primary key (CompanyId, ArticleId)
)
go

create table CmpSlsArtGroups
(
	CompanyId dtCompanyId not null,
	ArtGroupId dtArtGroupId not null,
	Discount dtDiscount null,
	Margin dtMargin null,
	constraint PK_CmpSlsArtGroups primary key (CompanyId, ArtGroupId)
)
go

create table CntPrsFunctions
(
	Id int not null primary key,
	Name dtCntPrsFncName not null,
	Active bit not null default 1
)
go

create table CntPrsGroups
(
	Id int not null primary key,
	FllCode dtCntPrsGrpFllCode not null,
	Name dtCntPrsGrpName not null,
	Active bit not null default 1
)
go

-- Contact persons; the app reads and writes them through the view CntPersons.
create table CntPersonData
(
	Id int identity(1, 1) not null primary key,
	FrsName dtFrsName null,
	LstName dtLstName null,
	Addressee dtAddressee null,
	CompanyId dtCompanyId null,
	CntPrsFunctionId int null,
	CntPrsGroupId int null,
	Color int null,
	Notes dtNotes null,
	Active bit not null default 1,
	Phone dtPhone null,
	Fax dtPhone null,
	Mobile dtPhone null,
	EMail dtEMail null
)
go

create view CntPersons as
select Id, FrsName, LstName,
	case
		when FrsName is null then LstName
		when LstName is null then FrsName
		else FrsName + ' ' + LstName
	end FllName,
	Addressee, CompanyId, CntPrsFunctionId, CntPrsGroupId, Color, Notes, Active, Phone, Fax, Mobile, EMail
from CntPersonData
go

-- CntTypeId 1: a visit (Trips.Detail lists the driver's visits during the trip).
create table Contacts
(
	Id int identity(1, 1) not null primary key,
	DtTime datetime not null,
	CompanyId dtCompanyId null,
	CntPersonId dtCntPersonId null,
	RspEmployeeId dtEmployeeId null,
	CntTypeId int not null default 1,
	Notes dtNotes null
)
go

-- ===== Articles and stock =====

create table Measures
(
	Id int not null primary key,
	Name nvarchar(50) not null
)
go

create table ArtGroups
(
	Id int not null primary key,
	FllCode nvarchar(50) not null,
	Name nvarchar(100) not null
)
go

create table Articles
(
	Id int not null primary key,
	Code dtArtCode null,
	Name dtArtName not null,
	FllName dtArtName not null,
	Type dtArtType null,
	MeasureId dtMeasureId not null,
	ArtGroupId dtArtGroupId not null,
	Product bit not null default 1,
	Active bit not null default 1,
	Notes dtNotes null,
	PckQuantity dtQuantity null,
	SlsPrcCurrencyId dtCurrencyId null,
	SlsUntPrice dtSlsUntPrice null,
	VatTariff dtVatTariff null,
	SplCompanyId dtCompanyId null,
	PrdRcpStoreId dtStoreId null,
	PrcUntPrice dtPrcUntPrice null,
	PrcDiscount dtDiscount null,
	DlvTime dtDays null,
	UseLots bit not null default 0,
	CstTrfTypeId dtCstTrfTypeId null,
	OrgCountryId dtCountryId null,
	AdtMsrQuantity dtQuantity null,
	IntName dtArtName null,
	IntType dtArtType null,
	Length dtDimension null,
	Width dtDimension null,
	Height dtDimension null,
	Volume dtVolume null,
	NetWeight dtWeight null,
	StcRcnAccountId dtAccountId null,
	SlsIncAccountId dtAccountId null,
	SlsRtrAccountId dtAccountId null,
	SlsExpAccountId dtAccountId null,
	XFields xml null
)
go

-- One bar code belongs to one article; Quantity is how many of the article one scan counts; one Main per article.
create table ArtBarCodes
(
	BarCode dtArtBarCode not null primary key,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 1,
	Main bit not null default 0
)
go

create table ArtOrgCodes
(
	ArticleId dtArticleId not null,
	OrgCode dtArtCode not null,
	constraint PK_ArtOrgCodes primary key (ArticleId, OrgCode)
)
go

-- A store's sub-stores are the stores whose FllCode starts with its FllCode and a dot (see dbo.SubStores).
create table Stores
(
	Id int not null primary key,
	FllCode dtStrFllCode not null,
	Name dtStrName not null,
	Active bit not null default 1,
	Consignment bit not null default 0,
	Address dtAddress null,
	PstCode dtPstCode null,
	CityId int null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	unique (FllCode)
)
go

create table StcLevels
(
	ArticleId dtArticleId not null,
	StoreId dtStoreId not null,
	Location dtStrLocation null,
	RdrLevel dtQuantity not null default 0,
	MaxLevel dtQuantity not null default 0,
	constraint PK_StcLevels primary key (ArticleId, StoreId)
)
go

-- Quantity on hand per article and store.
create table Stock
(
	ArticleId dtArticleId not null,
	StoreId dtStoreId not null,
	Quantity dtQuantity not null default 0,
	constraint PK_Stock primary key (ArticleId, StoreId)
)
go

-- Articles a store may write off (Quantity per Expires months) or sell.
create table StrExpArticles
(
	StoreId dtStoreId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	Expires int null,
	constraint PK_StrExpArticles primary key (StoreId, ArticleId)
)
go

create table StrSlsArticles
(
	StoreId dtStoreId not null,
	ArticleId dtArticleId not null,
	constraint PK_StrSlsArticles primary key (StoreId, ArticleId)
)
go

-- Bar codes a user has collected with the scanner.
create table BarCodes
(
	UserId nvarchar(128) not null,
	BarCode dtArtBarCode not null,
	Quantity dtQuantity not null default 0,
	constraint PK_BarCodes primary key (UserId, BarCode)
)
go

create table StcRcpTypes
(
	Id int not null primary key,
	FllCode dtStcRcpTpFllCode not null,
	Name dtStcRcpTpName not null,
	Active bit not null default 1,
	unique (FllCode)
)
go

create table StcExpTypes
(
	Id int not null primary key,
	FllCode dtStcExpTpFllCode not null,
	Name dtStcExpTpName not null,
	Active bit not null default 1,
	unique (FllCode)
)
go

-- ===== Documents (found by No; ClcStatus 0 not collected, 1 collecting, 2 missed, 3 collected) =====

create table Orders
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	CstCompanyId dtCompanyId not null,
	CntPersonId dtCntPersonId null,
	Reference dtSmlNotes null,
	Notes dtNotes null,
	RspEmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	StoreId dtStoreId null,
	Active bit not null default 1,
	ClcStatus dtClcStatus not null default 0,
	DlvAddress dtAddress null,
	DlvCityId int null,
	XFields xml null,
	unique (No)
)
go

create table OrdArticles
(
	OrderId dtDocumentId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	UntPrice dtSlsUntPrice null,
	Discount dtDiscount null,
	VatTariff dtVatTariff null,
	ExtPrice dtAmount null,
	DlvDate dtDate null,
	Notes dtNotes null,
	constraint PK_OrdArticles primary key (OrderId, ArticleId)
)
go

-- The cost split of an order (spOrdersIns reads #OrdInterests).
create table OrdInterests
(
	OrderId dtDocumentId not null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	Amount dtAmount not null default 0,
	ExpDate dtDate null
)
go

create table Invoices
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	CstCompanyId dtCompanyId not null,
	CntPersonId dtCntPersonId null,
	ClcStatus dtClcStatus not null default 0,
	DlvConditionId dtDlvConditionId null,
	TrpTypeId dtTrpTypeId null,
	Reference dtSmlNotes null,
	Notes dtNotes null,
	RspEmployeeId dtEmployeeId null,
	XFields xml null,
	unique (No)
)
go

create table InvArticles
(
	InvoiceId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId null,
	OrderId dtDocumentId null,
	Quantity dtQuantity not null default 0,
	UntPrice dtSlsUntPrice null,
	Discount dtDiscount null,
	VatTariff dtVatTariff null,
	ExtPrice dtAmount null,
	Notes dtNotes null
)
go

create table InvPayments
(
	InvoiceId dtDocumentId not null,
	Date dtDate not null,
	Amount dtAmount not null default 0,
	constraint PK_InvPayments primary key (InvoiceId, Date)
)
go

create table InvInterests
(
	InvoiceId dtDocumentId not null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	Amount dtAmount not null default 0
)
go

create table Returnings
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	CstCompanyId dtCompanyId not null,
	ClcStatus dtClcStatus not null default 0,
	Notes dtNotes null,
	RspEmployeeId dtEmployeeId null,
	unique (No)
)
go

create table RtrArticles
(
	ReturningId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId null,
	Quantity dtQuantity not null default 0
)
go

create table PrcOrders
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	SplCompanyId dtCompanyId not null,
	StoreId dtStoreId null,
	Active bit not null default 1,
	ClcStatus dtClcStatus not null default 0,
	Notes dtNotes null,
	unique (No)
)
go

create table PrcOrdArticles
(
	PrcOrderId dtDocumentId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0
)
go

create table PrcInvoices
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	SplCompanyId dtCompanyId not null,
	ClcStatus dtClcStatus not null default 0,
	Notes dtNotes null,
	unique (No)
)
go

create table PrcInvArticles
(
	PrcInvoiceId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId null,
	Quantity dtQuantity not null default 0
)
go

create table PrcReturnings
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	SplCompanyId dtCompanyId not null,
	ClcStatus dtClcStatus not null default 0,
	Notes dtNotes null,
	unique (No)
)
go

create table PrcRtrArticles
(
	PrcReturningId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId null,
	Quantity dtQuantity not null default 0
)
go

create table StcRcpVouchers
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	CompanyId dtCompanyId null,
	StcRcpTypeId dtStcRcpTypeId null,
	Notes dtNotes null,
	ClcStatus dtClcStatus not null default 0,
	RspEmployeeId dtEmployeeId null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	XFields xml null,
	unique (No)
)
go

create table StcRcpVchArticles
(
	StcRcpVoucherId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId not null,
	Quantity dtQuantity not null default 0,
	UntCost dtUntCost null,
	UntPrice dtSlsUntPrice null,
	Discount dtDiscount null,
	VatTariff dtVatTariff null,
	ExtPrice dtAmount null
)
go

create table StcExpVouchers
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	CompanyId dtCompanyId null,
	StcExpTypeId dtStcExpTypeId null,
	Notes dtNotes null,
	ClcStatus dtClcStatus not null default 0,
	RspEmployeeId dtEmployeeId null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null,
	XFields xml null,
	unique (No)
)
go

create table StcExpVchArticles
(
	StcExpVoucherId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId not null,
	Quantity dtQuantity not null default 0,
	UntPrice dtSlsUntPrice null,
	Discount dtDiscount null,
	VatTariff dtVatTariff null,
	ExtPrice dtAmount null
)
go

create table StcTrnVouchers
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	Date dtDate not null,
	Notes dtNotes null,
	ClcStatus dtClcStatus not null default 0,
	CompanyId dtCompanyId null,
	ProjectId dtProjectId null,
	InvoiceId dtDocumentId null,
	RspEmployeeId dtEmployeeId null,
	XFields xml null,
	unique (No)
)
go

create table StcTrnVchArticles
(
	StcTrnVoucherId dtDocumentId not null,
	ArticleId dtArticleId not null,
	SrcStoreId dtStoreId not null,
	DstStoreId dtStoreId not null,
	Quantity dtQuantity not null default 0,
	SrcUntPrice dtSlsUntPrice null,
	SrcDiscount dtDiscount null,
	SrcVatTariff dtVatTariff null,
	SrcExtPrice dtAmount null,
	DstUntPrice dtSlsUntPrice null,
	DstDiscount dtDiscount null,
	DstVatTariff dtVatTariff null,
	DstExtPrice dtAmount null
)
go

-- ===== Workflow =====
-- Processes.Status: 0 in progress, 1 suspended, 2 cancelled, 3 finished. Priority: 0 low, 1 normal, 2 high.
-- PrcTasks.Routing: 0 one task, 1 few tasks, 2 all tasks. EmpAsgMethod: 0 auto, 1 manual, 2 self-assignment.

create table Procedures
(
	Id int not null primary key,
	Code nvarchar(50) not null,
	Name nvarchar(200) not null,
	Active bit not null default 1,
	CstNamespace nvarchar(255) null,
	MnlPrcStart bit not null default 0,
	MnlSbpStart bit not null default 0,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null
)
go

create table Processes
(
	Id int identity(1, 1) not null primary key,
	SourceId dtProcessId null,
	ProcedureId dtProcedureId not null,
	Description dtSmlNotes null,
	Status int not null default 0,
	Priority int not null default 1,
	DlnDtTime dtDtTime null,
	EmployeeId dtEmployeeId null,
	DepartmentId dtDepartmentId null,
	ProjectId dtProjectId null
)
go

-- DflExcDuration: hours.
create table PrcTasks
(
	Id int not null primary key,
	Code nvarchar(50) not null,
	Name nvarchar(200) not null,
	ProcedureId dtProcedureId not null,
	CstNamespace nvarchar(255) null,
	Priority int not null default 1,
	Color int null,
	Routing int not null default 0,
	PrlPrcJoin bit not null default 0,
	GnrPurpose bit not null default 0,
	DflExcDuration dtHours null,
	EmpAsgMethod int not null default 1
)
go

create table PrcTskRoutes
(
	SrcPrcTaskId dtPrcTaskId not null,
	DstPrcTaskId dtPrcTaskId not null,
	Name nvarchar(100) null,
	[Group] nvarchar(50) null,
	NtsRequired bit not null default 0,
	constraint PK_PrcTskRoutes primary key (SrcPrcTaskId, DstPrcTaskId)
)
go

-- Value is text: bool True/False, numbers and dates in the invariant culture.
create table PrcTskParameters
(
	PrcTaskId dtPrcTaskId not null,
	Name nvarchar(128) not null,
	Value nvarchar(4000) null,
	constraint PK_PrcTskParameters primary key (PrcTaskId, Name)
)
go

-- Attachment slots of a task; Extension with its dot ('.jpg').
create table PrcTskAttachments
(
	PrcTaskId dtPrcTaskId not null,
	Name dtAtcName not null,
	Extension nvarchar(10) not null,
	Single bit not null default 1,
	Required bit not null default 0,
	MaxDimension int null,
	constraint PK_PrcTskAttachments primary key (PrcTaskId, Name)
)
go

-- The employees who may do a process task (dbo.fPrcTskEmployees).
create table PrcTskEmployees
(
	PrcTaskId dtPrcTaskId not null,
	EmployeeId dtEmployeeId not null,
	constraint PK_PrcTskEmployees primary key (PrcTaskId, EmployeeId)
)
go

-- SourceId: the task whose execution made this one. SchDuration: hours.
create table Tasks
(
	Id int identity(1, 1) not null primary key,
	ProcessId dtProcessId not null,
	PrcTaskId dtPrcTaskId not null,
	SourceId dtTaskId null,
	EmployeeId dtEmployeeId null,
	Executed bit not null default 0,
	Scheduled bit not null default 0,
	Assigned bit not null default 0,
	InsDtTime dtDtTime not null,
	AsgDtTime dtDtTime null,
	DlnDtTime dtDtTime null,
	SchDtTime dtDtTime null,
	SchDuration dtHours null,
	ExcDtTime dtDtTime null
)
go

-- Type (dtTskNtType): 5 is the note written when the task is executed.
create table TskNotes
(
	Id int identity(1, 1) not null primary key,
	TaskId dtTaskId not null,
	EmployeeId dtEmployeeId not null,
	Notes dtNotes null,
	DtTime dtDtTime not null,
	Type dtTskNtType not null default 0
)
go

-- Tasks that are new to their assignee.
create table TskNotifications
(
	TaskId dtTaskId not null primary key
)
go

-- Employees suggested for an unassigned task.
create table TskSgsEmployees
(
	TaskId dtTaskId not null,
	EmployeeId dtEmployeeId not null,
	constraint PK_TskSgsEmployees primary key (TaskId, EmployeeId)
)
go

-- ===== Garage and cars =====

create table Works
(
	Id int identity(1, 1) not null primary key,
	No dtDocumentNo not null,
	ProcessId dtProcessId not null,
	CstCompanyId dtCompanyId not null,
	RegistrationNo dtCarRegistrationNo null,
	CntPhone dtPhone null,
	unique (No)
)
go

create table Operations
(
	Id int not null primary key,
	Name nvarchar(100) not null,
	ColorId int null
)
go

-- Duration: minutes.
create table WrkOperations
(
	WorkId dtDocumentId not null,
	SequenceNo dtSequenceNo not null,
	OperationId int not null,
	Done bit not null default 0,
	Duration decimal(18, 2) null,
	Notes dtNotes null,
	constraint PK_WrkOperations primary key (WorkId, SequenceNo)
)
go

create table WrkOprSchedules
(
	Id int identity(1, 1) not null primary key,
	WorkId dtDocumentId not null,
	SequenceNo dtSequenceNo not null,
	EmployeeId dtEmployeeId not null,
	StrDtTime dtDtTime not null,
	Done bit not null default 0
)
go

create table WrkOprClockings
(
	Id int identity(1, 1) not null primary key,
	WorkId dtDocumentId not null,
	SequenceNo dtSequenceNo not null,
	EmployeeId dtEmployeeId not null,
	StrDtTime dtDtTime not null,
	EndDtTime dtDtTime null,
	Done bit not null default 0
)
go

create table WrkArticles
(
	WorkId dtDocumentId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	constraint PK_WrkArticles primary key (WorkId, ArticleId)
)
go

create table WrkArtProcesses
(
	WorkId dtDocumentId not null,
	ArticleId dtArticleId not null,
	StoreId dtStoreId not null,
	RsrQuantity dtQuantity not null default 0
)
go

-- Rating and CstDecision: 0..2, 3 = not rated.
create table WrkInpItems
(
	WorkId dtDocumentId not null,
	InpItemId dtInpItemId not null,
	Rating dtInpItmRating not null default 3,
	CstDecision int null,
	Notes dtNotes null,
	constraint PK_WrkInpItems primary key (WorkId, InpItemId)
)
go

create table InpItems
(
	Id int not null primary key,
	Code nvarchar(50) not null,
	Name nvarchar(200) not null,
	Notes dtNotes null,
	Active bit not null default 1
)
go

create table Parts
(
	Id int not null primary key,
	Code dtPrtCode not null,
	Name dtPrtName not null,
	ArticleId dtArticleId not null,
	Active bit not null default 1
)
go

create table FlCnsTypes
(
	Id int not null primary key,
	Name dtFlCnsTpName not null,
	Active bit not null default 1
)
go

create table FlTypes
(
	Id int not null primary key,
	Name dtFlTpName not null,
	Active bit not null default 1
)
go

create table Cars
(
	Id int not null primary key,
	RegistrationNo dtCarRegistrationNo not null,
	Mark dtCarMark null,
	DflFlCnsTypeId int not null,
	DflFlTypeId int not null,
	Active bit not null default 1
)
go

create table CarFlCnsNorms
(
	CarId int not null,
	FlCnsTypeId int not null,
	FlTypeId int not null,
	Norm dtFlQuantity not null default 0,
	constraint PK_CarFlCnsNorms primary key (CarId, FlCnsTypeId, FlTypeId)
)
go

-- StrRun, EndRun: odometer readings.
create table Trips
(
	Id int identity(1, 1) not null primary key,
	StrDtTime dtDtTime not null,
	EndDtTime dtDtTime null,
	Done bit not null default 0,
	Purpose dtSmlNotes null,
	CarId int null,
	StrRun dtCarRun null,
	EndRun dtCarRun null,
	FlCnsTypeId int null,
	FlTypeId int null,
	RflFlTypeId int null,
	RflQuantity dtFlQuantity null,
	DrvEmployeeId dtEmployeeId not null,
	XFields xml null
)
go

-- ===== Customer processes (one row per process) =====

create table TrdContacts
(
	ProcessId dtProcessId not null primary key,
	CompanyId dtCompanyId null,
	CntPersonId dtCntPersonId null
)
go

create table ArtTransfers
(
	ProcessId dtProcessId not null primary key,
	SrcStoreId dtStoreId not null,
	DstStoreId dtStoreId not null,
	OrdStcTrnVoucherId dtDocumentId not null,
	ClcStcTrnVoucherId dtDocumentId null,
	RcvStcTrnVoucherId dtDocumentId null,
	StcRcpVoucherId dtDocumentId null,
	OrderId dtDocumentId null,
	CstFllName dtFllName null,
	CstMobile dtPhone null,
	AdvAmount dtAmount null,
	SmsSent bit not null default 0
)
go

create table OrdManagements
(
	ProcessId dtProcessId not null primary key,
	PmnMethod dtPmnMethod null,
	DlvMethod dtDlvMethod null,
	CstPhone dtPhone null,
	CstFrsName dtFrsName null,
	CstLstName dtLstName null,
	CstEMail dtEMail null,
	CrrCompanyId dtCompanyId null,
	CrrCode nvarchar(50) null,
	OrderNo dtDocumentNo null,
	InvoiceId dtDocumentId null,
	PckUpStoreId dtStoreId null,
	RsrStcTrnVoucherId dtDocumentId null
)
go

create table OrdMngArticles
(
	ProcessId dtProcessId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	constraint PK_OrdMngArticles primary key (ProcessId, ArticleId)
)
go

create table OrdMngParcels
(
	ProcessId dtProcessId not null,
	TrackingNo dtTrackingNo not null,
	constraint PK_OrdMngParcels primary key (ProcessId, TrackingNo)
)
go

create table RtrManagements
(
	ProcessId dtProcessId not null primary key,
	OrdMngProcessId dtProcessId null,
	ReturningId dtDocumentId null
)
go

create table JobTypes
(
	Id int not null primary key,
	Name dtJobTpName not null,
	Active bit not null default 1
)
go

create table Services
(
	ProcessId dtProcessId not null primary key,
	CompanyId dtCompanyId not null,
	JobTypeId int null,
	InvoiceId dtDocumentId null,
	RcvPrsFllName dtFllName null,
	RcvPrsPhone dtPhone null,
	ClnPrsFllName dtFllName null,
	ClnPrsPhone dtPhone null,
	RprCntPrsFllName dtFllName null,
	RprCntPrsEMails nvarchar(1000) null,
	InvCntPrsFllName dtFllName null,
	InvCntPrsEMails nvarchar(1000) null,
	PrbDescription dtNotes null,
	IntNotes dtNotes null,
	VstDtTime dtDtTime null,
	CarRun dtCarRun null,
	JobDescription dtNotes null
)
go

create table SrvArticles
(
	ProcessId dtProcessId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	Status dtSrvArtStatus not null default 0,
	constraint PK_SrvArticles primary key (ProcessId, ArticleId)
)
go

create table Sales
(
	ProcessId dtProcessId not null primary key,
	CstCompanyId dtCompanyId null,
	CstCntPersonId dtCntPersonId null
)
go

create table PntProduction
(
	ProcessId dtProcessId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	OrderId dtDocumentId null,
	StcRcpVoucherId dtDocumentId null,
	StcExpVoucherId dtDocumentId null
)
go

-- ===== Functions =====

-- The last moment of the day: 23:59:59 (the app sends times to the second).
create function dbo.EndOfDay(@DtTime datetime) returns datetime as
begin
	return dateadd(second, -1, dateadd(day, 1, convert(datetime, convert(date, @DtTime))))
end
go

-- The date part, at midnight.
create function dbo.DtTime2Date(@DtTime datetime) returns datetime as
begin
	return convert(datetime, convert(date, @DtTime))
end
go

-- A message with {0} replaced by the value.
create function dbo.ErrFormat1(@Format nvarchar(4000), @Arg0 nvarchar(4000)) returns nvarchar(4000) as
begin
	return replace(@Format, '{0}', isnull(@Arg0, ''))
end
go

-- XFields with the field @Name set to @Value: the XFields text is a list of <Name>value</Name> elements; the field's
-- element (if there) is replaced, otherwise appended; a null value takes the element out. The value is XML-escaped.
create function dbo.ModifyXFields(@XFields xml, @Name nvarchar(128), @Value nvarchar(4000)) returns xml as
begin
	return
		case
			when charindex('<' + @Name + '>', isnull(convert(nvarchar(max), @XFields), '')) = 0 then
				isnull(convert(nvarchar(max), @XFields), '')
				+ isnull('<' + @Name + '>' + replace(replace(replace(@Value, '&', '&amp;'), '<', '&lt;'), '>', '&gt;') + '</' + @Name + '>', '')
			else
				replace
				(
					convert(nvarchar(max), @XFields),
					replace
					(
						left(convert(nvarchar(max), @XFields), charindex('</' + @Name + '>', convert(nvarchar(max), @XFields)) - 1) + '</' + @Name + '>',
						left(convert(nvarchar(max), @XFields), charindex('<' + @Name + '>', convert(nvarchar(max), @XFields)) - 1),
						''
					),
					isnull('<' + @Name + '>' + replace(replace(replace(@Value, '&', '&amp;'), '<', '&lt;'), '>', '&gt;') + '</' + @Name + '>', '')
				)
		end
end
go

-- The store and its sub-stores: the stores whose FllCode starts with the store's FllCode and a dot ('MAIN', 'MAIN.VAN').
create function dbo.SubStores(@StoreId int) returns table as
return
(
	select T2.Id
	from Stores T1
		join Stores T2 on T2.Id = T1.Id or T2.FllCode like T1.FllCode + '.%'
	where T1.Id = @StoreId
)
go

-- The active employees listed in PrcTskEmployees for the process task (the process does not narrow it here).
create function dbo.fPrcTskEmployees(@PrcTaskId int, @ProcessId int) returns table as
return
(
	select T1.EmployeeId
	from PrcTskEmployees T1
		join Employees T2 on T2.Id = T1.EmployeeId
	where T1.PrcTaskId = @PrcTaskId
		and T2.Active = 1
)
go

-- The process and its sub-processes, down the Processes.SourceId chain.
create function dbo.AllProcesses(@ProcessId int) returns table as
return
(
	with Q (Id) as
	(
		select Id
		from Processes
		where Id = @ProcessId

		union all

		select T1.Id
		from Processes T1
			join Q on Q.Id = T1.SourceId
	)
	select Id
	from Q
)
go

-- ===== Procedures: first connection and sync =====

-- The catch body of the app's batches: re-raises the caught error.
create procedure spErrHandler as
begin
	declare @ErrMessage nvarchar(4000) = error_message(), @ErrSeverity int = error_severity()

	if @@trancount > 0
		rollback transaction

	raiserror (@ErrMessage, @ErrSeverity, 1)
end
go

-- The current user's employee (Employees.Code = login name); null when there is none. No result set.
create procedure spGetDflEmployee @EmployeeId dtEmployeeId output as
begin
	select @EmployeeId = null

	select @EmployeeId = Id
	from Employees
	where Code = suser_sname()
end
go

-- Logs a session of the app ('Android n, API n, APK n, Brand Model').
create procedure spLogSession @Info nvarchar(4000) as
begin
	insert into SessionLog (DtTime, UserId, Info)
	values (getdate(), suser_sname(), @Info)
end
go

-- The store-code prefix of the current user (UsrOptions FilterStore), '' when the user has none: the callers put it
-- before a store code (@Prefix + 'STORE') and look the store up by FllCode.
create procedure spGetUserFilterStore @StrFllCode dtStrFllCode output as
begin
	select @StrFllCode = ''

	select @StrFllCode = isnull(Value, '')
	from UsrOptions
	where UserId = suser_sname()
		and OptionId = 'FilterStore'
end
go

-- ===== Procedures of the start, settings, sync and phone jobs =====

-- ===== Procedures of the task, clocking, trip and people jobs =====

-- ===== Procedures of the article, document and voucher jobs =====

-- ===== Procedures of the workflow steps and customer jobs =====
