-- Stand-in for SQL Server: the ERP database that the app reads and writes (types, tables, triggers, functions, procedures), plain.
--
-- Made from the app's own SQL in src/ (what it queries, writes and calls). Run once, as the owner, when the database is made; one
-- batch per part between "go" lines. Tables start empty: seed.sql (or a test) puts the rows in.
--
-- Forms used: create type ... from, create table, create trigger, scalar and inline table functions (one return), procedures.
-- Ids are int; tables whose rows the app or a procedure inserts without an Id have identity(1,1).
-- Dates (dtDate) are date: the time is cut off; every other date and time is datetime. Discount, VatTariff and Margin are fractions 0..1 with 4 decimals (the app shows
-- them as percentages with FractionDigits - 2 decimals). XFields are xml holding a plain list of <Name>value</Name>
-- elements (see dbo.ModifyXFields).
-- Where the app writes base columns and reads a derived one, the derived one is a computed column: CntPersons.FllName
-- (from FrsName and LstName) and Attachments.SizeKb (from Size). Triggers on both write their changes into ActLog.

-- Alias types: every dt* name the app declares, uses in temp tables or looks up in sys.types.

-- ids
create type dtAccountId from int
create type dtArticleId from int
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
-- Measures, article groups and banks are keyed by text codes ('pcs'); the app shows a measure's name, a group's FllCode
-- and a bank's name in boxes of these types, so each is as long as what it shows (max_length = 2 x characters).
create type dtMeasureId from nvarchar(25)
create type dtArtGroupId from nvarchar(25)
create type dtBankId from nvarchar(50)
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

-- Written by spSetCallInfo: the call a user's phone is on, with the record the caller was found as (Phone null: no call
-- any more); spGetDetailCallInfo reads the user's last call.
create table CallInfo
(
	Id int identity(1, 1) not null primary key,
	DtTime datetime not null,
	UserId nvarchar(128) null,
	Phone dtPhone null,
	CompanyId dtCompanyId null,
	CntPersonId dtCntPersonId null,
	EmployeeId dtEmployeeId null
)
go

-- Attachment files: the file itself lives in the file store (DbaSettings.FilesUrl); a row says it is there.
create table Attachments
(
	ModuleId nvarchar(20) not null,
	ObjectId nvarchar(128) not null,
	RecordId nvarchar(128) not null,
	Name dtAtcName not null,
	Size int null,
	SizeKb as convert(decimal(18, 1), round(Size / 1024.0, 1)),
	constraint PK_Attachments primary key (ModuleId, ObjectId, RecordId, Name)
)
go

-- The attachments page reads when and by whom an attachment was stored from ActLog.
create trigger trAttachments on Attachments after insert, delete as
begin
	insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId)
	select getdate(), 'Attachments', ModuleId + '/' + ObjectId + '/' + RecordId + '/' + Name, 0, suser_sname()
	from inserted

	insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId)
	select getdate(), 'Attachments', ModuleId + '/' + ObjectId + '/' + RecordId + '/' + Name, 2, suser_sname()
	from deleted
end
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
	Id dtBankId not null primary key,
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

create table CntPersons
(
	Id int identity(1, 1) not null primary key,
	FrsName dtFrsName null,
	LstName dtLstName null,
	FllName as
		case
			when FrsName is null then LstName
			when LstName is null then FrsName
			else FrsName + ' ' + LstName
		end,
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

-- The incremental sync of contact persons reads the changed ones from ActLog.
create trigger trCntPersons on CntPersons after insert, update, delete as
begin
	insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId)
	select getdate(), 'CntPersons', convert(nvarchar(400), Id), iif(exists (select * from deleted), 1, 0), suser_sname()
	from inserted

	insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId)
	select getdate(), 'CntPersons', convert(nvarchar(400), Id), 2, suser_sname()
	from deleted
	where Id not in (select Id from inserted)
end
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
	Id dtMeasureId not null primary key,
	Name nvarchar(50) not null
)
go

create table ArtGroups
(
	Id dtArtGroupId not null primary key,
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

-- SourceId: the task whose execution made this one. SchDuration, ExcDuration (of the execution): hours.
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
	ExcDtTime dtDtTime null,
	ExcDuration dtHours null
)
go

-- Type (dtTskNtType): 0 a note, 1 self-assignment, 2 transfer, 3 schedule, 4 a route's note to the next task, 5 the note written
-- when the task is executed.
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
	JobDescription dtNotes null,
	-- The customer's opinion of the job: 0 bad, 1 normal, 2 good.
	Feedback int null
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

-- The articles counted for a full inventory process (spStart_FullInventory).
create table FllInvArticles
(
	ProcessId dtProcessId not null,
	ArticleId dtArticleId not null,
	Quantity dtQuantity not null default 0,
	constraint PK_FllInvArticles primary key (ProcessId, ArticleId)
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

-- The value of the field @Name in XFields (<Name>value</Name>), null when it isn't there.
create function dbo.XFieldValue(@XFields xml, @Name nvarchar(128)) returns nvarchar(4000) as
begin
	return
		case
			when charindex('<' + @Name + '>', isnull(convert(nvarchar(max), @XFields), '')) = 0 then null
			else
				replace(replace(replace(substring(convert(nvarchar(max), @XFields), charindex('<' + @Name + '>', convert(nvarchar(max), @XFields)) + len(@Name) + 2,
					charindex('</' + @Name + '>', convert(nvarchar(max), @XFields)) - charindex('<' + @Name + '>', convert(nvarchar(max), @XFields)) - len(@Name) - 2),
					'&lt;', '<'), '&gt;', '>'), '&amp;', '&')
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

-- Records the call the user's phone is on and the record its caller was found as; all null: the phone is free again.
create procedure spSetCallInfo @Phone dtPhone, @CompanyId dtCompanyId, @CntPersonId dtCntPersonId, @EmployeeId dtEmployeeId as
begin
	insert into CallInfo (DtTime, UserId, Phone, CompanyId, CntPersonId, EmployeeId)
	values (getdate(), suser_sname(), @Phone, @CompanyId, @CntPersonId, @EmployeeId)
end
go

-- The user's last call: its number, the record its caller was found as, and that record's texts as the phone shows them
-- (an employee: name and function; a contact person: name, company and function; a company: name and address). All
-- null when the user had no call. @Select 1 returns them as a result set.
create procedure spGetDetailCallInfo @Select bit, @Phone dtPhone output, @Text1 dtFllName output, @Text2 dtFllName output,
	@Text3 dtFllName output, @CompanyId dtCompanyId output, @CntPersonId dtCntPersonId output, @EmployeeId dtEmployeeId output as
begin
	select @Phone = null, @Text1 = null, @Text2 = null, @Text3 = null, @CompanyId = null, @CntPersonId = null, @EmployeeId = null

	select top 1 @Phone = Phone, @CompanyId = CompanyId, @CntPersonId = CntPersonId, @EmployeeId = EmployeeId
	from CallInfo
	where UserId = suser_sname()
		and Phone is not null
	order by Id desc

	if @EmployeeId is not null
		select @Text1 = T1.FllName, @Text2 = T2.Name
		from Employees T1
			left join Functions T2 on T2.Id = T1.FunctionId
		where T1.Id = @EmployeeId
	else if @CntPersonId is not null
		select @Text1 = T1.FllName, @Text2 = T2.Name, @Text3 = T3.Name
		from CntPersons T1
			left join Companies T2 on T2.Id = T1.CompanyId
			left join CntPrsFunctions T3 on T3.Id = T1.CntPrsFunctionId
		where T1.Id = @CntPersonId
	else if @CompanyId is not null
		select @Text1 = T1.Name,
			@Text2 =
				case
					when T1.Address is not null or T1.CityId is not null then
						isnull(T1.Address, '') + case when T1.Address is not null and T2.Name is not null then ', ' else '' end + isnull(T2.Name, '')
					else null
				end
		from Companies T1
			left join Cities T2 on T2.Id = T1.CityId
		where T1.Id = @CompanyId

	if @Select = 1
		select @Phone Phone, @Text1 Text1, @Text2 Text2, @Text3 Text3, @CompanyId CompanyId, @CntPersonId CntPersonId, @EmployeeId EmployeeId
end
go

-- ===== Procedures of the task, clocking, trip and people jobs =====

-- Workflow. The current employee is the login's (spGetDflEmployee). A flag argument @Select of 1 returns the value as a
-- result set, 0 only in the output parameter.

-- A process's default deadline: procedures keep no duration, so there is none.
create procedure spDflPrcDeadline @ProcedureId dtProcedureId, @Select bit, @DlnDtTime dtDtTime output as
begin
	select @DlnDtTime = null

	if @Select = 1
		select @DlnDtTime DlnDtTime
end
go

-- A task's default deadline: now plus the step's default duration (hours); none when the step has no duration.
create procedure spDflTskDeadline @PrcTaskId dtPrcTaskId, @Select bit, @DlnDtTime dtDtTime output as
begin
	select @DlnDtTime = null

	select @DlnDtTime = dateadd(minute, DflExcDuration * 60, getdate())
	from PrcTasks
	where Id = @PrcTaskId
		and DflExcDuration is not null

	if @Select = 1
		select @DlnDtTime DlnDtTime
end
go

-- A step's default employee in a process: the process's employee when the step allows them, else the step's only
-- employee; none otherwise.
create procedure spDflTskEmployee @PrcTaskId dtPrcTaskId, @ProcessId dtProcessId, @Select bit, @EmployeeId dtEmployeeId output as
begin
	select @EmployeeId = null

	select @EmployeeId = EmployeeId
	from Processes
	where Id = @ProcessId
		and EmployeeId in (select EmployeeId from dbo.fPrcTskEmployees(@PrcTaskId, @ProcessId))

	if @EmployeeId is null and (select count(*) from dbo.fPrcTskEmployees(@PrcTaskId, @ProcessId)) = 1
		select @EmployeeId = EmployeeId
		from dbo.fPrcTskEmployees(@PrcTaskId, @ProcessId)

	if @Select = 1
		select @EmployeeId EmployeeId
end
go

-- Starts a process (Status null: in progress) with its first task, assigned to @TskEmployeeId when given.
create procedure spStrProcess @SourceId dtProcessId, @ProcedureId dtProcedureId, @Description dtSmlNotes, @Status int, @Priority int,
	@PrcDlnDtTime dtDtTime, @EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @PrcTaskId dtPrcTaskId,
	@TskDlnDtTime dtDtTime, @TskEmployeeId dtEmployeeId, @ProcessId dtProcessId output as
begin
	insert into Processes (SourceId, ProcedureId, Description, Status, Priority, DlnDtTime, EmployeeId, DepartmentId, ProjectId)
	values (@SourceId, @ProcedureId, @Description, isnull(@Status, 0), isnull(@Priority, 1), @PrcDlnDtTime, @EmployeeId, @DepartmentId, @ProjectId)

	select @ProcessId = scope_identity()

	insert into Tasks (ProcessId, PrcTaskId, EmployeeId, Assigned, InsDtTime, AsgDtTime, DlnDtTime)
	values (@ProcessId, @PrcTaskId, @TskEmployeeId, iif(@TskEmployeeId is null, 0, 1), getdate(), iif(@TskEmployeeId is null, null, getdate()), @TskDlnDtTime)
end
go

-- Deletes a started process that is still empty: none of its tasks executed, noted or given attachments.
create procedure spDltEmpProcess @ProcessId dtProcessId as
begin
	if not exists
		(
			select *
			from Tasks T1
			where T1.ProcessId = @ProcessId
				and
					(
						T1.Executed = 1
						or exists (select * from TskNotes where TaskId = T1.Id)
						or exists (select * from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = convert(nvarchar(128), T1.Id))
					)
		)
	begin
		delete TskNotifications where TaskId in (select Id from Tasks where ProcessId = @ProcessId)
		delete TskSgsEmployees where TaskId in (select Id from Tasks where ProcessId = @ProcessId)
		delete Tasks where ProcessId = @ProcessId
		delete Processes where Id = @ProcessId
	end
end
go

-- Executes a task: marks it done with its duration (hours) and notes, then writes the next tasks from #ExcTask_Routes
-- (their notes, and their suggested employees from #ExcTask_SgsEmployees); a route to the terminator step writes no
-- task, nor does one to a joining step already open. A process with no open task left is finished.
create procedure spExcTask @TaskId dtTaskId, @Notes dtNotes, @ExcDuration dtHours as
begin
	declare @ProcessId dtProcessId, @EmployeeId dtEmployeeId

	execute spGetDflEmployee @EmployeeId output

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId
		and Executed = 0

	if @ProcessId is null
		raiserror ('Task is done.', 16, 1)

	update Tasks
	set Executed = 1, ExcDtTime = getdate(), ExcDuration = @ExcDuration, EmployeeId = isnull(EmployeeId, @EmployeeId)
	where Id = @TaskId

	if @Notes is not null
		insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
		values (@TaskId, @EmployeeId, @Notes, getdate(), 5)

	insert into Tasks (ProcessId, PrcTaskId, SourceId, EmployeeId, Assigned, Scheduled, InsDtTime, AsgDtTime, DlnDtTime, SchDtTime, SchDuration)
	select @ProcessId, T1.PrcTaskId, @TaskId, T1.EmployeeId, iif(T1.EmployeeId is null, 0, 1), iif(T1.SchDtTime is null, 0, 1), getdate(),
		iif(T1.EmployeeId is null, null, getdate()), T1.DlnDtTime, T1.SchDtTime, T1.SchDuration
	from #ExcTask_Routes T1
		join PrcTasks T2 on T2.Id = T1.PrcTaskId
	where isnull(T2.CstNamespace, '') <> 'Optimum.Wrk.Tasks.Terminator'
		and not (T2.PrlPrcJoin = 1 and exists (select * from Tasks where ProcessId = @ProcessId and PrcTaskId = T1.PrcTaskId and Executed = 0))

	insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
	select T2.Id, @EmployeeId, T1.Notes, getdate(), 4
	from #ExcTask_Routes T1
		join Tasks T2 on T2.SourceId = @TaskId and T2.PrcTaskId = T1.PrcTaskId
	where T1.Notes is not null

	insert into TskSgsEmployees (TaskId, EmployeeId)
	select distinct T2.Id, T1.EmployeeId
	from #ExcTask_SgsEmployees T1
		join Tasks T2 on T2.SourceId = @TaskId and T2.PrcTaskId = T1.PrcTaskId

	insert into TskNotifications (TaskId)
	select Id
	from Tasks
	where SourceId = @TaskId
		and EmployeeId is not null

	if not exists (select * from Tasks where ProcessId = @ProcessId and Executed = 0)
		update Processes
		set Status = 3
		where Id = @ProcessId
end
go

-- Self-assignment: the task goes to the current employee.
create procedure spAsgTask @TaskId dtTaskId, @Notes dtNotes as
begin
	declare @EmployeeId dtEmployeeId

	execute spGetDflEmployee @EmployeeId output

	update Tasks
	set EmployeeId = @EmployeeId, Assigned = 1, AsgDtTime = getdate()
	where Id = @TaskId

	if @Notes is not null
		insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
		values (@TaskId, @EmployeeId, @Notes, getdate(), 1)
end
go

-- Transfer: the task goes to @NewEmployeeId (new to them), or with none back to everyone who may do it.
create procedure spTrnTask @TaskId dtTaskId, @Notes dtNotes, @NewEmployeeId dtEmployeeId as
begin
	declare @EmployeeId dtEmployeeId

	execute spGetDflEmployee @EmployeeId output

	update Tasks
	set EmployeeId = @NewEmployeeId, Assigned = iif(@NewEmployeeId is null, 0, 1), AsgDtTime = iif(@NewEmployeeId is null, null, getdate())
	where Id = @TaskId

	if @Notes is not null
		insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
		values (@TaskId, @EmployeeId, @Notes, getdate(), 2)

	if @NewEmployeeId is not null and not exists (select * from TskNotifications where TaskId = @TaskId)
		insert into TskNotifications (TaskId)
		values (@TaskId)
end
go

-- Schedules a task at @SchDtTime for @SchDuration hours.
create procedure spSchTask @TaskId dtTaskId, @Notes dtNotes, @SchDtTime dtDtTime, @SchDuration dtHours as
begin
	declare @EmployeeId dtEmployeeId

	execute spGetDflEmployee @EmployeeId output

	update Tasks
	set Scheduled = 1, SchDtTime = @SchDtTime, SchDuration = @SchDuration
	where Id = @TaskId

	if @Notes is not null
		insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
		values (@TaskId, @EmployeeId, @Notes, getdate(), 3)
end
go

-- A note of the current employee on the task.
create procedure spNtTask @TaskId dtTaskId, @Notes dtNotes as
begin
	declare @EmployeeId dtEmployeeId

	execute spGetDflEmployee @EmployeeId output

	insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type)
	values (@TaskId, @EmployeeId, @Notes, getdate(), 0)
end
go

-- The task is no longer new to its assignee.
create procedure spTskNotificationsDlt @TaskId dtTaskId as
begin
	delete TskNotifications
	where TaskId = @TaskId
end
go

-- Garage clocking. A clocking is an employee's run of work on a job's operation; a schedule plans one.

-- Starts a clocking of the operation now.
create procedure spWrkOprSchClockingsIns @WorkId dtDocumentId, @SequenceNo dtSequenceNo, @EmployeeId dtEmployeeId as
begin
	insert into WrkOprClockings (WorkId, SequenceNo, EmployeeId, StrDtTime, Done)
	values (@WorkId, @SequenceNo, @EmployeeId, getdate(), 0)
end
go

-- Ends a clocking at @EndDtTime (null: now). @Finished is 1 on stop and 0 on pause; either way the schedules stay as
-- they are (the app closes them with spWrkOprSchDone).
create procedure spWrkOprClcDone @WrkOprClockingId dtWrkOprClockingId, @EndDtTime dtDtTime, @Finished bit as
begin
	update WrkOprClockings
	set EndDtTime = isnull(@EndDtTime, getdate()), Done = 1
	where Id = @WrkOprClockingId
end
go

-- The schedule is done.
create procedure spWrkOprSchDone @WrkOprScheduleId int as
begin
	update WrkOprSchedules
	set Done = 1
	where Id = @WrkOprScheduleId
end
go

-- A call of the service advisor from a job: a process of the call procedure under the job's process, for the
-- advisor chosen (@AdvEmployeeId) and about @Reason, whose first task is the calling employee's; @TaskId is that task.
create procedure spStartCallAdvisorProcess @WorkId dtDocumentId, @ProcedureId dtProcedureId, @EmployeeId dtEmployeeId, @AdvEmployeeId dtEmployeeId,
	@Reason dtSmlNotes, @TaskId dtTaskId output as
begin
	declare @SourceId dtProcessId, @PrcTaskId dtPrcTaskId, @DlnDtTime dtDtTime, @ProcessId dtProcessId

	select @SourceId = ProcessId
	from Works
	where Id = @WorkId

	select @PrcTaskId = Id
	from PrcTasks
	where ProcedureId = @ProcedureId
		and not exists (select * from PrcTskRoutes where DstPrcTaskId = PrcTasks.Id)

	execute spDflTskDeadline @PrcTaskId, 0, @DlnDtTime output

	execute spStrProcess @SourceId, @ProcedureId, @Reason, null, null, null, @AdvEmployeeId, null, null, @PrcTaskId, @DlnDtTime, @EmployeeId, @ProcessId output

	select @TaskId = Id
	from Tasks
	where ProcessId = @ProcessId
end
go

-- Companies. The documents keep no payments received and purchase documents no amounts: a customer's debt is what its
-- sales invoices come to (their lines' ExtPrice), with no prepayment, and a supplier's debt is none.
create procedure spTrdDebt @CompanyId dtCompanyId, @Select bit, @CstDebt dtAmount output, @CstPrepayment dtAmount output, @SplDebt dtAmount output,
	@SplPrepayment dtAmount output as
begin
	select @CstDebt = isnull(sum(T2.ExtPrice), 0)
	from Invoices T1
		join InvArticles T2 on T2.InvoiceId = T1.Id
	where T1.CstCompanyId = @CompanyId

	select @CstPrepayment = 0, @SplDebt = 0, @SplPrepayment = 0

	if @Select = 1
		select @CstDebt CstDebt, @CstPrepayment CstPrepayment, @SplDebt SplDebt, @SplPrepayment SplPrepayment
end
go

-- What of a company's debt is overdue: the payment terms of its sales invoices (InvPayments) due before today.
create procedure spTrdOverdue @CompanyId dtCompanyId, @Select bit, @CstOverdue dtAmount output, @SplOverdue dtAmount output as
begin
	select @CstOverdue = isnull(sum(T2.Amount), 0)
	from Invoices T1
		join InvPayments T2 on T2.InvoiceId = T1.Id
	where T1.CstCompanyId = @CompanyId
		and T2.Date < convert(date, getdate())

	select @SplOverdue = 0

	if @Select = 1
		select @CstOverdue CstOverdue, @SplOverdue SplOverdue
end
go

-- ===== Procedures of the article, document and voucher jobs =====

-- Documents. A flag argument @Select of 1 returns the value(s) as a result set, 0 only in the output parameter(s).
-- Document writers read their lines from the caller's # table: each row carries its new values, its old key in the
-- _ columns and one of the flags Inserted, Updated, Deleted (an Upd caller also lists unchanged rows, all flags 0).

-- The next document number: one more than the greatest numeric No of the table ('1' for the first).
create procedure spNewOrderNo @CstCompanyId dtCompanyId, @Select bit, @No dtDocumentNo output as
begin
	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from Orders
	where isnumeric(No) = 1

	if @Select = 1
		select @No No
end
go

create procedure spNewInvoiceNo @Select bit, @No dtDocumentNo output as
begin
	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from Invoices
	where isnumeric(No) = 1

	if @Select = 1
		select @No No
end
go

create procedure spNewStcRcpVoucherNo @Select bit, @No dtDocumentNo output as
begin
	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from StcRcpVouchers
	where isnumeric(No) = 1

	if @Select = 1
		select @No No
end
go

create procedure spNewStcExpVoucherNo @Select bit, @No dtDocumentNo output as
begin
	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from StcExpVouchers
	where isnumeric(No) = 1

	if @Select = 1
		select @No No
end
go

create procedure spNewStcTrnVoucherNo @Select bit, @No dtDocumentNo output as
begin
	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from StcTrnVouchers
	where isnumeric(No) = 1

	if @Select = 1
		select @No No
end
go

-- A sales order with its lines (#OrdArticles) and, when the caller made one, its cost split (#OrdInterests).
create procedure spOrdersIns @Date dtDate, @No dtDocumentNo, @CstCompanyId dtCompanyId, @CntPersonId dtCntPersonId, @Reference dtSmlNotes,
	@Notes dtNotes, @RspEmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @StoreId dtStoreId, @Active dtBoolean,
	@XFields xml as
begin
	declare @Id dtDocumentId

	insert into Orders (No, Date, CstCompanyId, CntPersonId, Reference, Notes, RspEmployeeId, DepartmentId, ProjectId, StoreId, Active, XFields)
	values (@No, @Date, @CstCompanyId, @CntPersonId, @Reference, @Notes, @RspEmployeeId, @DepartmentId, @ProjectId, @StoreId, isnull(@Active, 1), @XFields)

	select @Id = Id
	from Orders
	where No = @No

	insert into OrdArticles (OrderId, ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, DlvDate, Notes)
	select @Id, ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, DlvDate, Notes
	from #OrdArticles
	where Deleted = 0

	if object_id('tempdb..#OrdInterests') is not null
		insert into OrdInterests (OrderId, EmployeeId, DepartmentId, ProjectId, Amount, ExpDate)
		select @Id, EmployeeId, DepartmentId, ProjectId, Amount, ExpDate
		from #OrdInterests
		where Deleted = 0
end
go

-- A sales invoice with its lines (#InvArticles), payments (#InvPayments) and cost split (#InvInterests).
create procedure spInvoicesIns @Date dtDate, @No dtDocumentNo, @CstCompanyId dtCompanyId, @DlvConditionId dtDlvConditionId, @TrpTypeId dtTrpTypeId,
	@Reference dtSmlNotes, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @XFields xml as
begin
	declare @Id dtDocumentId

	insert into Invoices (No, Date, CstCompanyId, DlvConditionId, TrpTypeId, Reference, Notes, RspEmployeeId, XFields)
	values (@No, @Date, @CstCompanyId, @DlvConditionId, @TrpTypeId, @Reference, @Notes, @RspEmployeeId, @XFields)

	select @Id = Id
	from Invoices
	where No = @No

	insert into InvArticles (InvoiceId, ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes)
	select @Id, ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes
	from #InvArticles
	where Deleted = 0

	if object_id('tempdb..#InvPayments') is not null
		insert into InvPayments (InvoiceId, Date, Amount)
		select @Id, Date, Amount
		from #InvPayments
		where Deleted = 0

	if object_id('tempdb..#InvInterests') is not null
		insert into InvInterests (InvoiceId, EmployeeId, DepartmentId, ProjectId, Amount)
		select @Id, EmployeeId, DepartmentId, ProjectId, Amount
		from #InvInterests
		where Deleted = 0
end
go

create procedure spInvoicesUpd @Date dtDate, @Id dtDocumentId, @No dtDocumentNo, @CstCompanyId dtCompanyId, @DlvConditionId dtDlvConditionId,
	@TrpTypeId dtTrpTypeId, @Reference dtSmlNotes, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @XFields xml as
begin
	update Invoices
	set Date = @Date, No = @No, CstCompanyId = @CstCompanyId, DlvConditionId = @DlvConditionId, TrpTypeId = @TrpTypeId, Reference = @Reference,
		Notes = @Notes, RspEmployeeId = @RspEmployeeId, XFields = @XFields
	where Id = @Id

	delete InvArticles
	where InvoiceId = @Id
		and exists
			(
				select *
				from #InvArticles T
				where (T.Deleted = 1 or T.Updated = 1)
					and T._ArticleId = InvArticles.ArticleId
					and T._StoreId = isnull(InvArticles.StoreId, 0)
					and T._OrderId = isnull(InvArticles.OrderId, 0)
			)

	insert into InvArticles (InvoiceId, ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes)
	select @Id, ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes
	from #InvArticles
	where Inserted = 1
		or Updated = 1

	if object_id('tempdb..#InvPayments') is not null
	begin
		delete InvPayments
		where InvoiceId = @Id
			and exists (select * from #InvPayments T where (T.Deleted = 1 or T.Updated = 1) and T._Date = InvPayments.Date)

		insert into InvPayments (InvoiceId, Date, Amount)
		select @Id, Date, Amount
		from #InvPayments
		where Inserted = 1
			or Updated = 1
	end

	if object_id('tempdb..#InvInterests') is not null
	begin
		delete InvInterests
		where InvoiceId = @Id
			and exists
				(
					select *
					from #InvInterests T
					where (T.Deleted = 1 or T.Updated = 1)
						and T._EmployeeId = isnull(InvInterests.EmployeeId, 0)
						and T._DepartmentId = isnull(InvInterests.DepartmentId, 0)
						and T._ProjectId = isnull(InvInterests.ProjectId, 0)
				)

		insert into InvInterests (InvoiceId, EmployeeId, DepartmentId, ProjectId, Amount)
		select @Id, EmployeeId, DepartmentId, ProjectId, Amount
		from #InvInterests
		where Inserted = 1
			or Updated = 1
	end
end
go

-- A stock receipt voucher with its lines (#StcRcpVchArticles).
create procedure spStcRcpVouchersIns @Date dtDate, @No dtDocumentNo, @CompanyId dtCompanyId, @StcRcpTypeId dtStcRcpTypeId, @Notes dtNotes,
	@RspEmployeeId dtEmployeeId, @EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @XFields xml as
begin
	declare @Id dtDocumentId

	insert into StcRcpVouchers (No, Date, CompanyId, StcRcpTypeId, Notes, RspEmployeeId, EmployeeId, DepartmentId, ProjectId, XFields)
	values (@No, @Date, @CompanyId, @StcRcpTypeId, @Notes, @RspEmployeeId, @EmployeeId, @DepartmentId, @ProjectId, @XFields)

	select @Id = Id
	from StcRcpVouchers
	where No = @No

	insert into StcRcpVchArticles (StcRcpVoucherId, ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice)
	select @Id, ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice
	from #StcRcpVchArticles
	where Deleted = 0
end
go

create procedure spStcRcpVouchersUpd @Date dtDate, @Id dtDocumentId, @No dtDocumentNo, @StcRcpTypeId dtStcRcpTypeId, @Notes dtNotes,
	@RspEmployeeId dtEmployeeId, @EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @XFields xml as
begin
	update StcRcpVouchers
	set Date = @Date, No = @No, StcRcpTypeId = @StcRcpTypeId, Notes = @Notes, RspEmployeeId = @RspEmployeeId, EmployeeId = @EmployeeId,
		DepartmentId = @DepartmentId, ProjectId = @ProjectId, XFields = @XFields
	where Id = @Id

	delete StcRcpVchArticles
	where StcRcpVoucherId = @Id
		and exists
			(
				select *
				from #StcRcpVchArticles T
				where (T.Deleted = 1 or T.Updated = 1)
					and T._ArticleId = StcRcpVchArticles.ArticleId
					and T._StoreId = StcRcpVchArticles.StoreId
			)

	insert into StcRcpVchArticles (StcRcpVoucherId, ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice)
	select @Id, ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice
	from #StcRcpVchArticles
	where Inserted = 1
		or Updated = 1
end
go

-- A stock expenditure voucher with its lines (#StcExpVchArticles).
create procedure spStcExpVouchersIns @Date dtDate, @No dtDocumentNo, @CompanyId dtCompanyId, @StcExpTypeId dtStcExpTypeId, @Notes dtNotes,
	@RspEmployeeId dtEmployeeId, @EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @XFields xml as
begin
	declare @Id dtDocumentId

	insert into StcExpVouchers (No, Date, CompanyId, StcExpTypeId, Notes, RspEmployeeId, EmployeeId, DepartmentId, ProjectId, XFields)
	values (@No, @Date, @CompanyId, @StcExpTypeId, @Notes, @RspEmployeeId, @EmployeeId, @DepartmentId, @ProjectId, @XFields)

	select @Id = Id
	from StcExpVouchers
	where No = @No

	insert into StcExpVchArticles (StcExpVoucherId, ArticleId, StoreId, Quantity, UntPrice, Discount, VatTariff, ExtPrice)
	select @Id, ArticleId, StoreId, Quantity, UntPrice, Discount, VatTariff, ExtPrice
	from #StcExpVchArticles
	where Deleted = 0
end
go

-- A stock transfer voucher with its lines (#StcTrnVchArticles).
create procedure spStcTrnVouchersIns @Date dtDate, @No dtDocumentNo, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @XFields xml as
begin
	declare @Id dtDocumentId

	-- The customer and project of a voucher come as extra fields.
	insert into StcTrnVouchers (No, Date, Notes, RspEmployeeId, XFields, CompanyId, ProjectId)
	values (@No, @Date, @Notes, @RspEmployeeId, @XFields, dbo.XFieldValue(@XFields, 'CompanyId'), dbo.XFieldValue(@XFields, 'ProjectId'))

	select @Id = Id
	from StcTrnVouchers
	where No = @No

	insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice,
		DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice)
	select @Id, ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff,
		DstExtPrice
	from #StcTrnVchArticles
	where Deleted = 0
end
go

create procedure spStcTrnVouchersUpd @Date dtDate, @Id dtDocumentId, @No dtDocumentNo, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @XFields xml as
begin
	update StcTrnVouchers
	set Date = @Date, No = @No, Notes = @Notes, RspEmployeeId = @RspEmployeeId, XFields = @XFields, CompanyId = dbo.XFieldValue(@XFields, 'CompanyId'),
		ProjectId = dbo.XFieldValue(@XFields, 'ProjectId')
	where Id = @Id

	delete StcTrnVchArticles
	where StcTrnVoucherId = @Id
		and exists
			(
				select *
				from #StcTrnVchArticles T
				where (T.Deleted = 1 or T.Updated = 1)
					and T._ArticleId = StcTrnVchArticles.ArticleId
					and T._SrcStoreId = StcTrnVchArticles.SrcStoreId
					and T._DstStoreId = StcTrnVchArticles.DstStoreId
			)

	insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice,
		DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice)
	select @Id, ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff,
		DstExtPrice
	from #StcTrnVchArticles
	where Inserted = 1
		or Updated = 1
end
go

-- Collection status of a document (0 not collected, 1 collecting, 2 missed, 3 collected).
create procedure spUpdOrdClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update Orders set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdInvClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update Invoices set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdRtrClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update Returnings set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdPrcOrdClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update PrcOrders set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdPrcInvClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update PrcInvoices set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdPrcRtrClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update PrcReturnings set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdStcRcpVchClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update StcRcpVouchers set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdStcExpVchClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update StcExpVouchers set ClcStatus = @ClcStatus where Id = @Id
end
go

create procedure spUpdStcTrnVchClcStatus @Id dtDocumentId, @ClcStatus dtClcStatus as
begin
	update StcTrnVouchers set ClcStatus = @ClcStatus where Id = @Id
end
go

-- Trade defaults.

-- The customer of a new order: the company (or the contact person's company) and the contact person of the user's call
-- in progress (the user's last CallInfo row; none when the phone is free again).
create procedure spGetClnCompany @Select bit, @CompanyId dtCompanyId output as
begin
	select @CompanyId = null

	select top 1 @CompanyId = isnull(T1.CompanyId, T2.CompanyId)
	from CallInfo T1
		left join CntPersons T2 on T2.Id = T1.CntPersonId
	where T1.UserId = suser_sname()
	order by T1.Id desc

	if @Select = 1
		select @CompanyId CompanyId
end
go

create procedure spGetClnCntPerson @Select bit, @CntPersonId dtCntPersonId output as
begin
	select @CntPersonId = null

	select top 1 @CntPersonId = CntPersonId
	from CallInfo
	where UserId = suser_sname()
	order by Id desc

	if @Select = 1
		select @CntPersonId CntPersonId
end
go

-- The gross amount of a sales line: quantity x unit price less the discount, plus VAT, to the cent.
create procedure spTrdDflSlsExtPrice @Quantity dtQuantity, @UntPrice dtSlsUntPrice, @Discount dtDiscount, @VatTariff dtVatTariff, @Select bit,
	@ExtPrice dtAmount output as
begin
	select @ExtPrice = round(@Quantity * @UntPrice * (1 - isnull(@Discount, 0)) * (1 + isnull(@VatTariff, 0)), 2)

	if @Select = 1
		select @ExtPrice ExtPrice
end
go

-- A customer's sales price of an article: the article's sales price and VAT tariff, with the customer's discount for the
-- article's group; the customer's own price and discount for the article, where set, come first.
create procedure spTrdDflSlsPrice @Date dtDate, @CompanyId dtCompanyId, @ArticleId dtArticleId, @Quantity dtQuantity, @Select bit,
	@UntPrice dtSlsUntPrice output, @Discount dtDiscount output, @VatTariff dtVatTariff output, @ExtPrice dtAmount output as
begin
	select @UntPrice = null, @Discount = 0, @VatTariff = null, @ExtPrice = null

	select @UntPrice = SlsUntPrice, @VatTariff = isnull(VatTariff, 0)
	from Articles
	where Id = @ArticleId

	select @Discount = isnull(T1.Discount, 0)
	from CmpSlsArtGroups T1
		join Articles T2 on T2.ArtGroupId = T1.ArtGroupId
	where T1.CompanyId = @CompanyId
		and T2.Id = @ArticleId

	select @UntPrice = isnull(UntPrice, @UntPrice), @Discount = isnull(Discount, @Discount)
	from CmpSlsArticles
	where CompanyId = @CompanyId
		and ArticleId = @ArticleId

	if @UntPrice is not null
		execute spTrdDflSlsExtPrice @Quantity, @UntPrice, @Discount, @VatTariff, 0, @ExtPrice output

	if @Select = 1
		select @UntPrice UntPrice, @Discount Discount, @VatTariff VatTariff, @ExtPrice ExtPrice
end
go

-- The price of an article in a consignment store: its purchase price and discount, with its VAT tariff.
create procedure spTrdDflCnsPrice @ArticleId dtArticleId, @StoreId dtStoreId, @Select bit, @UntPrice dtSlsUntPrice output, @Discount dtDiscount output,
	@VatTariff dtVatTariff output as
begin
	select @UntPrice = null, @Discount = null, @VatTariff = null

	select @UntPrice = PrcUntPrice, @Discount = isnull(PrcDiscount, 0), @VatTariff = isnull(VatTariff, 0)
	from Articles
	where Id = @ArticleId

	if @Select = 1
		select @UntPrice UntPrice, @Discount Discount, @VatTariff VatTariff
end
go

-- A customer's sales conditions on a date (text in the phone's short date pattern): no default notes are kept; a warning
-- when the customer's unpaid invoices exceed its debt limit.
create procedure spTrdDflSlsConditions @Date nvarchar(20), @CompanyId dtCompanyId, @Select bit, @Notes dtNotes output, @Warning dtNotes output,
	@Debt dtAmount output, @DbtLimit dtAmount output as
begin
	select @Notes = null, @Warning = null

	select @Debt = isnull((select sum(T1.ExtPrice) from InvArticles T1 join Invoices T2 on T2.Id = T1.InvoiceId where T2.CstCompanyId = @CompanyId), 0)
		- isnull((select sum(T1.Amount) from InvPayments T1 join Invoices T2 on T2.Id = T1.InvoiceId where T2.CstCompanyId = @CompanyId), 0)

	select @DbtLimit = DbtLimit
	from Companies
	where Id = @CompanyId

	if @Debt > @DbtLimit
		select @Warning = 'The customer''s debt ' + convert(nvarchar(20), @Debt) + ' exceeds its debt limit ' + convert(nvarchar(20), @DbtLimit) + '.'

	if @Select = 1
		select @Notes Notes, @Warning Warning, @Debt Debt, @DbtLimit DbtLimit
end
go

-- The delivery date of a quantity of an article from a store: the date itself when the store (with its sub-stores when
-- @SubStores is 1) has it in stock, else the date plus the article's delivery time in days.
create procedure spTrdDflSlsDlvDate @Date dtDate, @ArticleId dtArticleId, @StoreId dtStoreId, @Quantity dtQuantity, @SubStores bit, @Select bit,
	@DlvDate dtDate output as
begin
	declare @InStock dtQuantity

	select @InStock = isnull(sum(Quantity), 0)
	from Stock
	where ArticleId = @ArticleId
		and (StoreId = @StoreId or @SubStores = 1 and StoreId in (select Id from dbo.SubStores(@StoreId)))

	select @DlvDate = @Date

	if @InStock < @Quantity
		select @DlvDate = dateadd(day, isnull(DlvTime, 0), @Date)
		from Articles
		where Id = @ArticleId

	if @Select = 1
		select @DlvDate DlvDate
end
go

-- Articles.

-- Updates an article and its codes and store levels from the caller's # tables (#ArtOrgCodes, #ArtBarCodes, #StcLevels;
-- the ERP keeps no components or packings here, so #PrdComponents and #ArtPackings are not read).
create procedure spArticlesUpd @Id dtArticleId, @Code dtArtCode, @Name dtArtName, @Type dtArtType, @MeasureId dtMeasureId, @ArtGroupId dtArtGroupId,
	@SlsPrcCurrencyId dtCurrencyId, @SlsUntPrice dtSlsUntPrice, @VatTariff dtVatTariff, @Notes dtNotes, @Active dtBoolean, @SplCompanyId dtCompanyId,
	@PrcUntPrice dtPrcUntPrice, @PrcDiscount dtDiscount, @DlvTime dtDays, @PckQuantity dtQuantity, @UseLots dtBoolean, @CstTrfTypeId dtCstTrfTypeId,
	@OrgCountryId dtCountryId, @AdtMsrQuantity dtQuantity, @IntName dtArtName, @IntType dtArtType, @Length dtDimension, @Width dtDimension,
	@Height dtDimension, @Volume dtVolume, @NetWeight dtWeight, @StcRcnAccountId dtAccountId, @SlsIncAccountId dtAccountId, @SlsRtrAccountId dtAccountId,
	@SlsExpAccountId dtAccountId, @XFields xml as
begin
	if not exists (select * from Articles where Id = @Id)
		raiserror ('The article does not exist.', 16, 1)

	update Articles
	set Code = @Code, Name = @Name, Type = @Type, MeasureId = @MeasureId, ArtGroupId = @ArtGroupId, SlsPrcCurrencyId = @SlsPrcCurrencyId,
		SlsUntPrice = @SlsUntPrice, VatTariff = @VatTariff, Notes = @Notes, Active = @Active, SplCompanyId = @SplCompanyId, PrcUntPrice = @PrcUntPrice,
		PrcDiscount = @PrcDiscount, DlvTime = @DlvTime, PckQuantity = @PckQuantity, UseLots = @UseLots, CstTrfTypeId = @CstTrfTypeId,
		OrgCountryId = @OrgCountryId, AdtMsrQuantity = @AdtMsrQuantity, IntName = @IntName, IntType = @IntType, Length = @Length, Width = @Width,
		Height = @Height, Volume = @Volume, NetWeight = @NetWeight, StcRcnAccountId = @StcRcnAccountId, SlsIncAccountId = @SlsIncAccountId,
		SlsRtrAccountId = @SlsRtrAccountId, SlsExpAccountId = @SlsExpAccountId, XFields = @XFields
	where Id = @Id

	delete ArtOrgCodes
	where ArticleId = @Id
		and OrgCode in (select _OrgCode from #ArtOrgCodes where Deleted = 1 or Updated = 1)

	insert into ArtOrgCodes (ArticleId, OrgCode)
	select @Id, OrgCode
	from #ArtOrgCodes
	where Inserted = 1
		or Updated = 1

	delete ArtBarCodes
	where ArticleId = @Id
		and BarCode in (select _BarCode from #ArtBarCodes where Deleted = 1 or Updated = 1)

	insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main)
	select BarCode, @Id, Quantity, Main
	from #ArtBarCodes
	where Inserted = 1
		or Updated = 1

	delete StcLevels
	where ArticleId = @Id
		and StoreId in (select _StoreId from #StcLevels where Deleted = 1 or Updated = 1)

	insert into StcLevels (ArticleId, StoreId, Location, RdrLevel, MaxLevel)
	select @Id, StoreId, Location, RdrLevel, MaxLevel
	from #StcLevels
	where Inserted = 1
		or Updated = 1
end
go

-- Garage jobs.

-- Transfers the articles of #TrnWrkArticles (ArticleId, Quantity) to a job: they are added to the job's articles;
-- reserved ones (@New 0, no store) use up the job's reservations of them. @StoreId names the store new ones (@New 1)
-- are taken from; stock on hand is not kept per movement here.
create procedure spTrnWrkArticles @WorkId dtDocumentId, @StoreId dtStoreId, @New bit as
begin
	if not exists (select * from Works where Id = @WorkId)
		raiserror ('The job does not exist.', 16, 1)

	update WrkArticles
	set Quantity = Quantity + (select Quantity from #TrnWrkArticles where ArticleId = WrkArticles.ArticleId)
	where WorkId = @WorkId
		and ArticleId in (select ArticleId from #TrnWrkArticles)

	insert into WrkArticles (WorkId, ArticleId, Quantity)
	select @WorkId, ArticleId, Quantity
	from #TrnWrkArticles T
	where not exists (select * from WrkArticles where WorkId = @WorkId and ArticleId = T.ArticleId)

	if @New = 0
		update WrkArtProcesses
		set RsrQuantity = iif(RsrQuantity > (select Quantity from #TrnWrkArticles where ArticleId = WrkArtProcesses.ArticleId),
			RsrQuantity - (select Quantity from #TrnWrkArticles where ArticleId = WrkArtProcesses.ArticleId), 0)
		where WorkId = @WorkId
			and ArticleId in (select ArticleId from #TrnWrkArticles)
end
go

-- ===== Procedures of the workflow steps and customer jobs =====

-- The car inspection of the task's work: its items' ratings and notes (#ExcInspectCar) replace the work's earlier ones.
create procedure spExcInspectCar @TaskId dtTaskId as
begin
	declare @WorkId dtDocumentId

	select @WorkId = T2.Id
	from Tasks T1
		join Works T2 on T2.ProcessId = T1.ProcessId
	where T1.Id = @TaskId

	if @WorkId is null
		raiserror ('The task has no work order.', 16, 1)

	delete WrkInpItems
	where WorkId = @WorkId

	insert into WrkInpItems (WorkId, InpItemId, Rating, Notes)
	select @WorkId, InpItemId, Rating, Notes
	from #ExcInspectCar
end
go

-- The planned contact of the task's process: its company and contact person (TrdContacts).
create procedure spTrdContacts_Plan_Execute @TaskId dtTaskId, @CompanyId dtCompanyId, @CntPersonId dtCntPersonId as
begin
	declare @ProcessId dtProcessId

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId

	if exists (select * from TrdContacts where ProcessId = @ProcessId)
		update TrdContacts
		set CompanyId = @CompanyId, CntPersonId = @CntPersonId
		where ProcessId = @ProcessId
	else
		insert into TrdContacts (ProcessId, CompanyId, CntPersonId)
		values (@ProcessId, @CompanyId, @CntPersonId)
end
go

-- The contact done: the process's company and contact person as the user left them, and the contact itself (Contacts)
-- with the current employee responsible.
create procedure spTrdContacts_Do_Execute @TaskId dtTaskId, @CompanyId dtCompanyId, @CntPersonId dtCntPersonId as
begin
	declare @EmployeeId dtEmployeeId

	execute spTrdContacts_Plan_Execute @TaskId, @CompanyId, @CntPersonId

	execute spGetDflEmployee @EmployeeId output

	insert into Contacts (DtTime, CompanyId, CntPersonId, RspEmployeeId)
	values (getdate(), @CompanyId, @CntPersonId, @EmployeeId)
end
go

-- E-shop orders (OrdManagements): the order's articles are reserved by a stock transfer voucher (RsrStcTrnVoucherId) from
-- the default store to the pick-up store (the default store when there is none); the voucher is collected (ClcStatus 3)
-- before the order is shipped or picked up.

-- Reserves the order's articles when the default store holds them all (@Complete 1); otherwise nothing is written
-- (@Complete 0).
create procedure spOrdManagement_ReserveArticles_Execute @TaskId dtTaskId, @Complete dtBoolean output as
begin
	declare @ProcessId dtProcessId, @StoreId dtStoreId, @DstStoreId dtStoreId, @No dtDocumentNo, @VoucherId dtDocumentId, @EmployeeId dtEmployeeId

	select @Complete = 0

	select @ProcessId = T1.ProcessId, @DstStoreId = T2.PckUpStoreId
	from Tasks T1
		join OrdManagements T2 on T2.ProcessId = T1.ProcessId
	where T1.Id = @TaskId

	select @StoreId = DflStoreId
	from TrdSettings

	if @ProcessId is null or @StoreId is null
		or exists
			(
				select *
				from OrdMngArticles T1
					left join Stock T2 on T2.ArticleId = T1.ArticleId and T2.StoreId = @StoreId
				where T1.ProcessId = @ProcessId
					and isnull(T2.Quantity, 0) < T1.Quantity
			)
		return

	execute spGetDflEmployee @EmployeeId output

	execute spNewStcTrnVoucherNo 0, @No output

	insert into StcTrnVouchers (No, Date, RspEmployeeId)
	values (@No, getdate(), @EmployeeId)

	select @VoucherId = Id
	from StcTrnVouchers
	where No = @No

	insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity)
	select @VoucherId, ArticleId, @StoreId, isnull(@DstStoreId, @StoreId), Quantity
	from OrdMngArticles
	where ProcessId = @ProcessId

	update OrdManagements
	set RsrStcTrnVoucherId = @VoucherId
	where ProcessId = @ProcessId

	select @Complete = 1
end
go

-- The reserved articles are collected.
create procedure spOrdManagement_CollectArticles_Execute @TaskId dtTaskId as
begin
	declare @VoucherId dtDocumentId

	select @VoucherId = T2.RsrStcTrnVoucherId
	from Tasks T1
		join OrdManagements T2 on T2.ProcessId = T1.ProcessId
	where T1.Id = @TaskId

	if @VoucherId is null
		raiserror ('The order''s articles are not reserved.', 16, 1)

	update StcTrnVouchers
	set ClcStatus = 3
	where Id = @VoucherId
end
go

-- The customer is called to pick up the order: its articles must be collected.
create procedure spOrdManagement_CallCustomer_Execute @TaskId dtTaskId as
begin
	if not exists
		(
			select *
			from Tasks T1
				join OrdManagements T2 on T2.ProcessId = T1.ProcessId
				join StcTrnVouchers T3 on T3.Id = T2.RsrStcTrnVoucherId
			where T1.Id = @TaskId
				and T3.ClcStatus = 3
		)
		raiserror ('The order''s articles are not collected.', 16, 1)
end
go

-- The order goes to the carrier: its articles must be collected and its parcels (OrdMngParcels) given.
create procedure spOrdManagement_ShipArticles_Execute @TaskId dtTaskId as
begin
	declare @ProcessId dtProcessId

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId

	execute spOrdManagement_CallCustomer_Execute @TaskId

	if not exists (select * from OrdMngParcels where ProcessId = @ProcessId)
		raiserror ('The order''s parcels are not given.', 16, 1)
end
go

-- The articles an e-shop customer returned are checked into @StoreId: the returning of the order's invoice articles
-- (RtrManagements.ReturningId, numbered one more than the greatest numeric No). @Pay names the step that pays the
-- customer back; the returning does not depend on it.
create procedure spRtrManagement_CheckArticles_Execute @TaskId dtTaskId, @StoreId dtStoreId, @Pay nvarchar(255) as
begin
	declare @ProcessId dtProcessId, @InvoiceId dtDocumentId, @No dtDocumentNo, @ReturningId dtDocumentId, @EmployeeId dtEmployeeId

	select @ProcessId = T1.ProcessId, @InvoiceId = T3.InvoiceId
	from Tasks T1
		join RtrManagements T2 on T2.ProcessId = T1.ProcessId
		left join OrdManagements T3 on T3.ProcessId = T2.OrdMngProcessId
	where T1.Id = @TaskId

	if @InvoiceId is null
		raiserror ('The returned order has no invoice.', 16, 1)

	if @StoreId is null
		raiserror ('The store is not specified.', 16, 1)

	execute spGetDflEmployee @EmployeeId output

	select @No = convert(nvarchar(20), isnull(max(convert(int, No)), 0) + 1)
	from Returnings
	where isnumeric(No) = 1

	insert into Returnings (No, Date, CstCompanyId, RspEmployeeId)
	select @No, getdate(), CstCompanyId, @EmployeeId
	from Invoices
	where Id = @InvoiceId

	select @ReturningId = Id
	from Returnings
	where No = @No

	insert into RtrArticles (ReturningId, ArticleId, StoreId, Quantity)
	select @ReturningId, ArticleId, @StoreId, sum(Quantity)
	from InvArticles
	where InvoiceId = @InvoiceId
	group by ArticleId

	update RtrManagements
	set ReturningId = @ReturningId
	where ProcessId = @ProcessId
end
go

-- Article transfers between stores (ArtTransfers): the ordered articles (OrdStcTrnVoucherId) are collected in the source
-- store (ClcStcTrnVoucherId) and received in the destination store (RcvStcTrnVoucherId); a surplus received beyond the
-- collected quantity is taken in by a stock receipt voucher (StcRcpVoucherId). The vouchers are numbered by
-- spNewStcTrnVoucherNo and spNewStcRcpVoucherNo.

-- A transfer voucher of the process's stores with the articles of #ArtTransferArticles; its id in @VoucherId.
create procedure spArtTransferVoucher @ProcessId dtProcessId, @RspEmployeeId dtEmployeeId, @VoucherId dtDocumentId output as
begin
	declare @No dtDocumentNo

	if not exists (select * from ArtTransfers where ProcessId = @ProcessId)
		raiserror ('The process has no article transfer.', 16, 1)

	execute spNewStcTrnVoucherNo 0, @No output

	insert into StcTrnVouchers (No, Date, RspEmployeeId, ClcStatus)
	values (@No, getdate(), @RspEmployeeId, 3)

	select @VoucherId = Id
	from StcTrnVouchers
	where No = @No

	insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity)
	select @VoucherId, T1.ArticleId, T2.SrcStoreId, T2.DstStoreId, T1.Quantity
	from #ArtTransferArticles T1
		cross join ArtTransfers T2
	where T2.ProcessId = @ProcessId
end
go

-- The collected articles (#ArtTransferCollectArticles) make the collection voucher.
create procedure spArtTransferCollectArticles @ProcessId dtProcessId, @RspEmployeeId dtEmployeeId as
begin
	declare @VoucherId dtDocumentId

	create table #ArtTransferArticles (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #ArtTransferArticles (ArticleId, Quantity)
	select ArticleId, Quantity
	from #ArtTransferCollectArticles

	execute spArtTransferVoucher @ProcessId, @RspEmployeeId, @VoucherId output

	update ArtTransfers
	set ClcStcTrnVoucherId = @VoucherId
	where ProcessId = @ProcessId
end
go

-- The received articles (#ArtTransferArticles) make the receiving voucher, and what exceeds the collected quantity a
-- stock receipt voucher of @StcRcpTypeId in the destination store.
create procedure spArtTransferReceive @ProcessId dtProcessId, @RspEmployeeId dtEmployeeId, @StcRcpTypeId dtStcRcpTypeId as
begin
	declare @VoucherId dtDocumentId, @No dtDocumentNo

	execute spArtTransferVoucher @ProcessId, @RspEmployeeId, @VoucherId output

	update ArtTransfers
	set RcvStcTrnVoucherId = @VoucherId
	where ProcessId = @ProcessId

	select T1.ArticleId, T1.Quantity - isnull(T3.Quantity, 0) Quantity, T2.DstStoreId
	into #Surplus
	from #ArtTransferArticles T1
		join ArtTransfers T2 on T2.ProcessId = @ProcessId
		left join StcTrnVchArticles T3 on T3.StcTrnVoucherId = T2.ClcStcTrnVoucherId and T3.ArticleId = T1.ArticleId
	where T1.Quantity > isnull(T3.Quantity, 0)

	if exists (select * from #Surplus)
	begin
		execute spNewStcRcpVoucherNo 0, @No output

		insert into StcRcpVouchers (No, Date, StcRcpTypeId, RspEmployeeId)
		values (@No, getdate(), @StcRcpTypeId, @RspEmployeeId)

		select @VoucherId = Id
		from StcRcpVouchers
		where No = @No

		insert into StcRcpVchArticles (StcRcpVoucherId, ArticleId, StoreId, Quantity)
		select @VoucherId, ArticleId, DstStoreId, Quantity
		from #Surplus

		update ArtTransfers
		set StcRcpVoucherId = @VoucherId
		where ProcessId = @ProcessId
	end
end
go

-- The received articles (#ArtTransferReceiveArticles) of a transfer (cylador).
create procedure spArtTransferReceiveArticles @ProcessId dtProcessId, @RspEmployeeId dtEmployeeId, @StcRcpTypeId dtStcRcpTypeId as
begin
	create table #ArtTransferArticles (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #ArtTransferArticles (ArticleId, Quantity)
	select ArticleId, Quantity
	from #ArtTransferReceiveArticles

	execute spArtTransferReceive @ProcessId, @RspEmployeeId, @StcRcpTypeId
end
go

-- The received articles (#ArtTransfer_ReceiveArticles_Execute) of a transfer (vallato).
create procedure spArtTransfer_ReceiveArticles_Execute @ProcessId dtProcessId, @RspEmployeeId dtEmployeeId, @StcRcpTypeId dtStcRcpTypeId as
begin
	create table #ArtTransferArticles (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #ArtTransferArticles (ArticleId, Quantity)
	select ArticleId, Quantity
	from #ArtTransfer_ReceiveArticles_Execute

	execute spArtTransferReceive @ProcessId, @RspEmployeeId, @StcRcpTypeId
end
go

-- The customer of the transfer has been texted.
create procedure spArtTransferSendSms @ProcessId dtProcessId as
begin
	update ArtTransfers
	set SmsSent = 1
	where ProcessId = @ProcessId
end
go

create procedure spArtTransfer_SendSms @ProcessId dtProcessId as
begin
	execute spArtTransferSendSms @ProcessId
end
go

-- Field service jobs (Services): each step writes what its screen took.

-- The technician's assignment: report recipient, internal notes, job type and visit time of the service, and the
-- process's priority.
create procedure spService_AssignTechnician_Execute @TaskId dtTaskId, @RprCntPrsFllName dtFllName, @RprCntPrsEMails nvarchar(1000),
	@IntNotes dtNotes, @JobTypeId int, @Priority int, @VstDtTime dtDtTime as
begin
	declare @ProcessId dtProcessId

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId

	update Services
	set RprCntPrsFllName = @RprCntPrsFllName, RprCntPrsEMails = @RprCntPrsEMails, IntNotes = @IntNotes, JobTypeId = @JobTypeId,
		VstDtTime = @VstDtTime
	where ProcessId = @ProcessId

	update Processes
	set Priority = isnull(@Priority, Priority)
	where Id = @ProcessId
end
go

-- The job is started: the distance driven to it.
create procedure spService_StartJob_Execute @TaskId dtTaskId, @CarRun dtCarRun as
begin
	update Services
	set CarRun = @CarRun
	where ProcessId = (select ProcessId from Tasks where Id = @TaskId)
end
go

-- The job is ended: who took it over, the job done, the customer's opinion, the internal notes, and the articles used
-- (#SrvEndJobArticles replaces SrvArticles).
create procedure spService_EndJob_Execute @TaskId dtTaskId, @RcvPrsFllName dtFllName, @RcvPrsPhone dtPhone, @JobDescription dtNotes,
	@Feedback int, @IntNotes dtNotes as
begin
	declare @ProcessId dtProcessId

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId

	update Services
	set RcvPrsFllName = @RcvPrsFllName, RcvPrsPhone = @RcvPrsPhone, JobDescription = @JobDescription, Feedback = @Feedback,
		IntNotes = @IntNotes
	where ProcessId = @ProcessId

	delete SrvArticles
	where ProcessId = @ProcessId

	insert into SrvArticles (ProcessId, ArticleId, Quantity, Status)
	select @ProcessId, ArticleId, sum(Quantity), max(Status)
	from #SrvEndJobArticles
	group by ArticleId
end
go

-- The paints of the process's order (PntProduction) are made: a stock receipt voucher takes them into @RcpStoreId as
-- production (@RcpTypeId) and a stock expense voucher issues them from @ExpStoreId to the order (@ExpTypeId).
create procedure spPntProduction_MakePaints_Execute @TaskId dtTaskId, @RcpStoreId dtStoreId, @RcpTypeId dtStcRcpTypeId, @ExpStoreId dtStoreId,
	@ExpTypeId dtStcExpTypeId as
begin
	declare @ProcessId dtProcessId, @EmployeeId dtEmployeeId, @No dtDocumentNo, @RcpVoucherId dtDocumentId, @ExpVoucherId dtDocumentId

	select @ProcessId = ProcessId
	from Tasks
	where Id = @TaskId

	if not exists (select * from PntProduction where ProcessId = @ProcessId)
		raiserror ('The process has no paints to make.', 16, 1)

	execute spGetDflEmployee @EmployeeId output

	execute spNewStcRcpVoucherNo 0, @No output

	insert into StcRcpVouchers (No, Date, StcRcpTypeId, RspEmployeeId)
	values (@No, getdate(), @RcpTypeId, @EmployeeId)

	select @RcpVoucherId = Id
	from StcRcpVouchers
	where No = @No

	insert into StcRcpVchArticles (StcRcpVoucherId, ArticleId, StoreId, Quantity)
	select @RcpVoucherId, ArticleId, @RcpStoreId, Quantity
	from PntProduction
	where ProcessId = @ProcessId

	execute spNewStcExpVoucherNo 0, @No output

	insert into StcExpVouchers (No, Date, StcExpTypeId, RspEmployeeId)
	values (@No, getdate(), @ExpTypeId, @EmployeeId)

	select @ExpVoucherId = Id
	from StcExpVouchers
	where No = @No

	insert into StcExpVchArticles (StcExpVoucherId, ArticleId, StoreId, Quantity)
	select @ExpVoucherId, ArticleId, @ExpStoreId, Quantity
	from PntProduction
	where ProcessId = @ProcessId

	update PntProduction
	set StcRcpVoucherId = @RcpVoucherId, StcExpVoucherId = @ExpVoucherId
	where ProcessId = @ProcessId
end
go

-- What the company (and project) has ordered and is to be invoiced next: the lines of its active orders dated up to its
-- next invoice date and due up to its next delivery date, less what was invoiced (#OrderedArticles); and of the products
-- among them, what is not yet collected on the company's transfer vouchers of the next invoice date
-- (#NotCollectedOrderedArticles).
create procedure spCalculateOrderedArticles @CompanyId dtCompanyId, @ProjectId dtProjectId as
begin
	declare @NxtInvDate dtDate, @NxtDlvDate dtDate

	select @NxtInvDate = NxtInvDate, @NxtDlvDate = NxtDlvDate
	from Companies
	where Id = @CompanyId

	insert into #OrderedArticles (ArticleId, OrderId, Quantity, Product)
	select T1.ArticleId, T1.OrderId, T1.Quantity - isnull((select sum(Quantity) from InvArticles where OrderId = T1.OrderId and ArticleId = T1.ArticleId), 0), T3.Product
	from OrdArticles T1
		join Orders T2 on T2.Id = T1.OrderId
		join Articles T3 on T3.Id = T1.ArticleId
	where T2.CstCompanyId = @CompanyId
		and isnull(T2.ProjectId, 0) = isnull(@ProjectId, 0)
		and T2.Active = 1
		and T2.Date <= @NxtInvDate
		and T1.DlvDate <= @NxtDlvDate
		and T1.Quantity > isnull((select sum(Quantity) from InvArticles where OrderId = T1.OrderId and ArticleId = T1.ArticleId), 0)

	insert into #NotCollectedOrderedArticles (ArticleId, Quantity)
	select T1.ArticleId, sum(T1.Quantity) - isnull
		(
			(
				select sum(T3.Quantity)
				from StcTrnVouchers T2
					join StcTrnVchArticles T3 on T3.StcTrnVoucherId = T2.Id
				where T2.CompanyId = @CompanyId
					and isnull(T2.ProjectId, 0) = isnull(@ProjectId, 0)
					and T2.Date = @NxtInvDate
					and T2.InvoiceId is null
					and T3.ArticleId = T1.ArticleId
			),
			0
		)
	from #OrderedArticles T1
	where T1.Product = 1
	group by T1.ArticleId
	having sum(T1.Quantity) > isnull
		(
			(
				select sum(T3.Quantity)
				from StcTrnVouchers T2
					join StcTrnVchArticles T3 on T3.StcTrnVoucherId = T2.Id
				where T2.CompanyId = @CompanyId
					and isnull(T2.ProjectId, 0) = isnull(@ProjectId, 0)
					and T2.Date = @NxtInvDate
					and T2.InvoiceId is null
					and T3.ArticleId = T1.ArticleId
			),
			0
		)
end
go

-- Van sales (dalnedex): an employee's van is the store whose EmployeeId is theirs. Its goods are loaded from the default
-- store by orders, unloaded to the orders' customers and what is left returned to the default store. The scanned
-- articles come as #...Articles (BarCode, Quantity: units of the bar code's article); each move is written as its
-- document and moves the stock (Stock) of the stores.

-- The stock of #StockMoves (ArticleId, Quantity) moves from @SrcStoreId to @DstStoreId (either may be null: into or out of
-- stock).
create procedure spMoveStock @SrcStoreId dtStoreId, @DstStoreId dtStoreId as
begin
	insert into Stock (ArticleId, StoreId, Quantity)
	select distinct T1.ArticleId, T2.StoreId, 0
	from #StockMoves T1
		cross join (select @SrcStoreId StoreId union all select @DstStoreId) T2
	where T2.StoreId is not null
		and not exists (select * from Stock where ArticleId = T1.ArticleId and StoreId = T2.StoreId)

	update Stock
	set Quantity = Quantity - (select sum(Quantity) from #StockMoves where ArticleId = Stock.ArticleId)
	where StoreId = @SrcStoreId
		and ArticleId in (select ArticleId from #StockMoves)

	update Stock
	set Quantity = Quantity + (select sum(Quantity) from #StockMoves where ArticleId = Stock.ArticleId)
	where StoreId = @DstStoreId
		and ArticleId in (select ArticleId from #StockMoves)

	-- Stock holds what is on hand: a store's emptied article goes (the van's return lists every row as a quantity).
	delete from Stock
	where Quantity = 0
		and ArticleId in (select ArticleId from #StockMoves)
end
go

-- A stock transfer voucher of #StockMoves from @SrcStoreId to @DstStoreId, with the stock moved.
create procedure spTransferStock @SrcStoreId dtStoreId, @DstStoreId dtStoreId, @Notes dtNotes as
begin
	declare @No dtDocumentNo, @VoucherId dtDocumentId, @EmployeeId dtEmployeeId

	if @SrcStoreId is null or @DstStoreId is null
		raiserror ('The store is not specified.', 16, 1)

	execute spGetDflEmployee @EmployeeId output

	execute spNewStcTrnVoucherNo 0, @No output

	insert into StcTrnVouchers (No, Date, Notes, RspEmployeeId, ClcStatus)
	values (@No, getdate(), @Notes, @EmployeeId, 3)

	select @VoucherId = Id
	from StcTrnVouchers
	where No = @No

	insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity)
	select @VoucherId, ArticleId, @SrcStoreId, @DstStoreId, sum(Quantity)
	from #StockMoves
	group by ArticleId

	execute spMoveStock @SrcStoreId, @DstStoreId
end
go

-- The employee's store; refused when they have none or more than one.
create procedure spGetEmpStore @EmployeeId dtEmployeeId, @StoreId dtStoreId output as
begin
	select @StoreId = null

	if (select count(*) from Stores where EmployeeId = @EmployeeId) > 1
		raiserror ('Duomenų bazėje yra daugiau nei vienas nurodyto darbuotojo sandėlys.', 16, 1)

	select @StoreId = Id
	from Stores
	where EmployeeId = @EmployeeId

	if @StoreId is null
		raiserror ('Duomenų bazėje nėra nurodyto darbuotojo sandėlio.', 16, 1)
end
go

-- The order's articles (#LoadedArticles) are loaded into the employee's van: transferred from the default store; the
-- order is collected.
create procedure spLoadingByOrders_Execute @EmployeeId dtEmployeeId, @OrderId dtDocumentId as
begin
	declare @SrcStoreId dtStoreId, @DstStoreId dtStoreId, @Notes dtNotes

	execute spGetEmpStore @EmployeeId, @DstStoreId output

	select @SrcStoreId = DflStoreId
	from TrdSettings

	select @Notes = No
	from Orders
	where Id = @OrderId

	create table #StockMoves (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #StockMoves (ArticleId, Quantity)
	select T2.ArticleId, T1.Quantity
	from #LoadedArticles T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode

	execute spTransferStock @SrcStoreId, @DstStoreId, @Notes

	update Orders
	set ClcStatus = 3
	where Id = @OrderId
end
go

-- The order's articles (#UnloadedArticles) are unloaded to its customer from the order's store (the van): the order's
-- invoice, at the order's prices (a line's ExtPrice is the order line's for the quantity unloaded), with the stock taken out.
create procedure spUnloadByOrder_Execute @OrderId dtDocumentId as
begin
	declare @No dtDocumentNo, @InvoiceId dtDocumentId, @StoreId dtStoreId, @EmployeeId dtEmployeeId

	select @StoreId = StoreId
	from Orders
	where Id = @OrderId

	if @StoreId is null
		raiserror ('The order has no store.', 16, 1)

	execute spGetDflEmployee @EmployeeId output

	create table #StockMoves (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #StockMoves (ArticleId, Quantity)
	select T2.ArticleId, T1.Quantity
	from #UnloadedArticles T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode

	execute spNewInvoiceNo 0, @No output

	insert into Invoices (No, Date, CstCompanyId, RspEmployeeId)
	select @No, getdate(), CstCompanyId, @EmployeeId
	from Orders
	where Id = @OrderId

	select @InvoiceId = Id
	from Invoices
	where No = @No

	insert into InvArticles (InvoiceId, ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice)
	select @InvoiceId, T1.ArticleId, @StoreId, @OrderId, sum(T1.Quantity), max(T2.UntPrice), max(T2.Discount), max(T2.VatTariff),
		round(sum(T1.Quantity) * max(T2.ExtPrice) / max(T2.Quantity), 2)
	from #StockMoves T1
		left join OrdArticles T2 on T2.OrderId = @OrderId and T2.ArticleId = T1.ArticleId
	group by T1.ArticleId

	execute spMoveStock @StoreId, null
end
go

-- What is left in the employee's van (#ReturnedArticles) is returned to the default store.
create procedure spReturnToStore_Execute as
begin
	declare @EmployeeId dtEmployeeId, @SrcStoreId dtStoreId, @DstStoreId dtStoreId

	execute spGetDflEmployee @EmployeeId output

	execute spGetEmpStore @EmployeeId, @SrcStoreId output

	select @DstStoreId = DflStoreId
	from TrdSettings

	create table #StockMoves (ArticleId int not null, Quantity decimal(18, 4) not null)

	insert into #StockMoves (ArticleId, Quantity)
	select T2.ArticleId, T1.Quantity
	from #ReturnedArticles T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode

	execute spTransferStock @SrcStoreId, @DstStoreId, null
end
go

-- The default cost split of an order of @Amount for the company (#TrdDflOrdInterests): all of it to the employee, with
-- their department and project.
create procedure spTrdDflOrdInterests @CompanyId dtCompanyId, @EmployeeId dtEmployeeId, @Amount dtAmount as
begin
	insert into #TrdDflOrdInterests (EmployeeId, DepartmentId, ProjectId, Amount)
	select Id, DepartmentId, ProjectId, isnull(@Amount, 0)
	from Employees
	where Id = @EmployeeId
end
go

-- Starts a full inventory: a process of the procedure with code @PrcCode, with the current employee on its first task,
-- the counted articles (#Start_FullInventory) and the contact person (and their company) whose stock was counted
-- (TrdContacts; none when @CntPersonId is 0 or null).
create procedure spStart_FullInventory @PrcCode nvarchar(50), @CntPersonId dtCntPersonId as
begin
	declare @ProcedureId dtProcedureId, @PrcTaskId dtPrcTaskId, @EmployeeId dtEmployeeId, @ProcessId dtProcessId, @Description dtSmlNotes

	select @ProcedureId = Id, @Description = Name
	from Procedures
	where Code = @PrcCode
		and Active = 1

	if @ProcedureId is null
		raiserror ('Procedure %s does not exist.', 16, 1, @PrcCode)

	select @PrcTaskId = Id
	from PrcTasks
	where ProcedureId = @ProcedureId
		and not exists (select * from PrcTskRoutes where DstPrcTaskId = PrcTasks.Id)

	execute spGetDflEmployee @EmployeeId output

	execute spStrProcess null, @ProcedureId, @Description, null, 1, null, @EmployeeId, null, null, @PrcTaskId, null, @EmployeeId, @ProcessId output

	insert into FllInvArticles (ProcessId, ArticleId, Quantity)
	select @ProcessId, ArticleId, sum(Quantity)
	from #Start_FullInventory
	group by ArticleId

	if isnull(@CntPersonId, 0) <> 0
		insert into TrdContacts (ProcessId, CompanyId, CntPersonId)
		select @ProcessId, CompanyId, Id
		from CntPersons
		where Id = @CntPersonId
end
go
