-- Stand-in for SQL Server: a few rows in the ERP database to try the program by hand (tests put their own rows).
-- Sign in as field / secret. Made-up names, addresses and numbers only. Run once on a fresh database after erp.sql:
-- rows of identity tables are inserted without Id and get 1, 2, 3... in the order written here.

-- ===== Login, user, permissions, settings =====

insert into Logins (Name, Password) values ('field', 'secret')

insert into Modules (Id, Name) values
	('Cnt', 'Cars'), ('Dba', 'Administration'), ('Grg', 'Garage'), ('Ldg', 'Ledger'), ('Mbl', 'Mobile'),
	('Mny', 'Money'), ('Org', 'Organisation'), ('Scr', 'Security'), ('Trd', 'Trade'), ('Wrk', 'Workflow')

-- field may use every module (no forbidden ones); office may not use the garage.
insert into UsrFrbModules (UserId, ModuleId) values ('office', 'Grg')

-- The [Permission] objects of the app's screens, and the objects whose records carry attachments.
insert into UsrObjects (UserId, ObjectId, VwData, InsData, UpdData, DltData, VwAttachments, InsAttachments, DltAttachments) values
	('field', 'Mbl.Tasks', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.Schedules', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.Trips', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.MissedCalls', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.DetailInfo', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.Employees', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.Companies', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.CntPersons', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.CollectArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.CollectDocumentArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.InsertNewOrder', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.InsertNewStcRcpVoucher', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.InsertNewStcExpVoucher', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.InsertNewStcTrnVoucher', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.SetArticleLocation', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.TrnWrkNewArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.TrnWrkRsrArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Mbl.AssignBarCode', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CollectInvoiceArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CountConfectionery', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CountProduction', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CountSpoilage', 1, 1, 1, 1, 1, 1, 1),
	('field', 'FullInventory', 1, 1, 1, 1, 1, 1, 1),
	('field', 'LoadingByOrders', 1, 1, 1, 1, 1, 1, 1),
	('field', 'ReturnToStore', 1, 1, 1, 1, 1, 1, 1),
	('field', 'SaleConfectionery', 1, 1, 1, 1, 1, 1, 1),
	('field', 'TakeArticles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'TransferProductionToStore', 1, 1, 1, 1, 1, 1, 1),
	('field', 'TransferRawsToProduction', 1, 1, 1, 1, 1, 1, 1),
	('field', 'TransferRawsToStore', 1, 1, 1, 1, 1, 1, 1),
	('field', 'UnloadByOrder', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Articles', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Cars', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CntPersons', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CntPrsFunctions', 1, 1, 1, 1, 1, 1, 1),
	('field', 'CntPrsGroups', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Companies', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Departments', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Employees', 1, 1, 1, 1, 1, 1, 1),
	('field', 'FlCnsTypes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'FlTypes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Invoices', 1, 1, 1, 1, 1, 1, 1),
	('field', 'JobTypes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Orders', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Parts', 1, 1, 1, 1, 1, 1, 1),
	('field', 'PrcInvoices', 1, 1, 1, 1, 1, 1, 1),
	('field', 'PrcOrders', 1, 1, 1, 1, 1, 1, 1),
	('field', 'PrcReturnings', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Processes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Projects', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Returnings', 1, 1, 1, 1, 1, 1, 1),
	('field', 'StcExpTypes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'StcExpVouchers', 1, 1, 1, 1, 1, 1, 1),
	('field', 'StcRcpTypes', 1, 1, 1, 1, 1, 1, 1),
	('field', 'StcRcpVouchers', 1, 1, 1, 1, 1, 1, 1),
	('field', 'StcTrnVouchers', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Stores', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Tasks', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Trips', 1, 1, 1, 1, 1, 1, 1),
	('field', 'Works', 1, 1, 1, 1, 1, 1, 1)

insert into UsrOptions (UserId, OptionId, Value) values
	('field', 'DefaultStore', 'MAIN'),
	('field', 'DflWrkStrTime', '08:00')

insert into Objects (Id, Name, HasAttachments, MaxAtcSize, MaxAtcDimension) values
	('Articles', 'Articles', 1, 5242880, 1600),
	('Cars', 'Cars', 1, 5242880, 1600),
	('CntPersons', 'Contact persons', 1, 5242880, 1600),
	('CntPrsFunctions', 'Contact person functions', 1, 5242880, 1600),
	('CntPrsGroups', 'Contact person groups', 1, 5242880, 1600),
	('Companies', 'Companies', 1, 5242880, 1600),
	('Departments', 'Departments', 1, 5242880, 1600),
	('Employees', 'Employees', 1, 5242880, 1600),
	('FlCnsTypes', 'Fuel consumption types', 1, 5242880, 1600),
	('FlTypes', 'Fuel types', 1, 5242880, 1600),
	('Invoices', 'Sales invoices', 1, 5242880, 1600),
	('JobTypes', 'Job types', 1, 5242880, 1600),
	('Orders', 'Sales orders', 1, 5242880, 1600),
	('Parts', 'Parts', 1, 5242880, 1600),
	('PrcInvoices', 'Purchase invoices', 1, 5242880, 1600),
	('PrcOrders', 'Purchase orders', 1, 5242880, 1600),
	('PrcReturnings', 'Purchase returns', 1, 5242880, 1600),
	('Processes', 'Processes', 1, 5242880, 1600),
	('Projects', 'Projects', 1, 5242880, 1600),
	('Returnings', 'Sales returns', 1, 5242880, 1600),
	('StcExpTypes', 'Stock expenditure types', 1, 5242880, 1600),
	('StcExpVouchers', 'Stock expenditure vouchers', 1, 5242880, 1600),
	('StcRcpTypes', 'Stock receipt types', 1, 5242880, 1600),
	('StcRcpVouchers', 'Stock receipt vouchers', 1, 5242880, 1600),
	('StcTrnVouchers', 'Stock transfer vouchers', 1, 5242880, 1600),
	('Stores', 'Stores', 1, 5242880, 1600),
	('Tasks', 'Tasks', 1, 5242880, 1600),
	('Trips', 'Trips', 1, 5242880, 1600),
	('Works', 'Jobs', 1, 5242880, 1600)

insert into ScrSettings (ModuleId, IntCntCode, IntAcsCode, NtnAcsCode, SmsSender, SmtpHost, SmtpPort, SmtpSslEnabled, SmtpUsername, SmtpPassword)
values ('Scr', '44', '00', '0', 'Optimum', 'localhost', 2525, 0, null, null)

insert into OrgSettings (CmpName, CmpCode, CmpEMail, CmpAddress, CmpCityId)
values ('Example Trading Ltd', '100000001', 'office@example.com', '1 High Street', 1)

insert into TrdSettings
	(
		DflStoreId, OrdTrnTypeId, InvTrnTypeId, RtrTrnTypeId, PrcOrdTrnTypeId, PrcInvTrnTypeId, PrcRtrTrnTypeId, StcRcpVchTrnTypeId, StcExpVchTrnTypeId,
		StcTrnVchTrnTypeId, InvStcExpTypeId, PrcRtrStcExpTypeId, RtrStcRcpTypeId, PrcInvStcRcpTypeId, PrdStcRcpTypeId, LogEMail, WrtOffCompanyId, SlsCompanyId
	)
values (1, 'ORD', 'INV', 'RTR', 'PORD', 'PINV', 'PRTR', 'SRV', 'SEV', 'STV', 2, 3, 2, 3, 4, 'log@example.com', null, null)

insert into LdgSettings (NtnCurrencyId) values ('EUR')

insert into DbaSettings (CustomContentKey, WebUsername, WebPassword, FilesUrl)
values (null, 'mobile', 'mobile', 'http://localhost:8080/files/')

insert into GrgSettings (WrkTrnTypeId, WrkStoreId, ClnProcedureId) values ('WRK', 2, 2)

-- ===== Organisation =====

insert into Countries (Id, Name) values (1, 'United Kingdom'), (2, 'Germany')

insert into Cities (Id, Name, CountryId) values (1, 'London', 1), (2, 'Manchester', 1), (3, 'Hamburg', 2)

insert into Functions (Id, Name) values (1, 'Field engineer'), (2, 'Sales manager'), (3, 'Storekeeper')

insert into Departments (Id, FllCode, Name, Active, Address, PstCode, CityId) values
	(1, 'SRV', 'Service', 1, '12 Mill Road', 'E1 1AA', 1),
	(2, 'SLS', 'Sales', 1, '1 High Street', 'E1 1AB', 1)

insert into Projects (Id, FllCode, Name, Active, Address, PstCode, CityId) values
	(1, 'P001', 'Office fit-out', 1, '5 Canal Street', 'M1 1AA', 2)

insert into Employees (Id, Code, FllName, FunctionId, DepartmentId, ProjectId, Active, IntPhone, Phone, Fax, Mobile, EMail) values
	(1, 'field', 'Field User', 1, 1, 1, 1, '101', '+44 20 7946 0101', null, '+44 7700 900101', 'field@example.com'),
	(2, 'office', 'Office User', 2, 2, null, 1, '102', '+44 20 7946 0102', null, '+44 7700 900102', 'office@example.com'),
	(3, 'store', 'Store Keeper', 3, 2, null, 1, '103', '+44 20 7946 0103', null, '+44 7700 900103', 'store@example.com')

-- ===== Customers and contacts =====

insert into IndBranches (Id, Name) values (1, 'Retail'), (2, 'Construction')

insert into CstGroups (Id, Name) values (1, 'Retail customers'), (2, 'Wholesale customers')

insert into SplGroups (Id, Name) values (1, 'Suppliers')

insert into Banks (Id, Name) values ('BANK', 'Bank')

insert into Companies
	(
		Id, Code, VatCode, Name, Color, IndBranchId, CstGroupId, SplGroupId, Notes, Active, Address, PstCode, CityId, DlvAddress, DlvPstCode, DlvCityId,
		Phone, Fax, Mobile, EMail, WwwAddress, CurrencyId, DbtLimit, CrdLimit, BnkCorrespondentId, BnkCrsAccountNo, BankId, BnkAccountNo, CrrStoreId,
		PrcTrackingUrl, NxtInvDate, NxtDlvDate
	)
values
	(1, 'C001', 'GB000000001', 'Acme Supplies Ltd', null, 1, 1, null, 'Key customer.', 1, '10 Park Lane', 'W1 1AA', 1, 'Unit 4, Park Lane', 'W1 1AB', 1,
		'+44 20 7946 0201', null, '+44 7700 900201', 'info@acme.example.com', 'www.acme.example.com', 'EUR', 5000, 0, null, null, 'BANK', 'GB00 BANK 0000 0000 0001', null,
		null, null, null),
	(2, 'C002', 'GB000000002', 'Northwind Foods', -64, 1, 2, null, null, 1, '22 Market Street', 'M2 2BB', 2, null, null, null,
		'+44 161 496 0202', null, null, 'orders@northwind.example.com', null, 'EUR', 10000, 0, null, null, 'BANK', 'GB00 BANK 0000 0000 0002', null,
		null, null, null),
	(3, 'C003', 'DE000000003', 'Blue River Tools GmbH', null, 2, null, 1, 'Tool supplier.', 1, '3 Harbour Road', '20095', 3, null, null, null,
		'+49 40 0000 0303', null, null, 'sales@blueriver.example.com', 'www.blueriver.example.com', 'EUR', 0, 20000, null, null, 'BANK', 'DE00 BANK 0000 0000 0003', null,
		'https://track.example.com/{TrackingNo}', null, null),
	(4, 'C004', 'GB000000004', 'Green Garden Ltd', null, 1, 1, null, null, 1, '8 Elm Row', 'E2 2CC', 1, null, null, null,
		'+44 20 7946 0404', null, null, 'hello@greengarden.example.com', null, 'EUR', 2000, 0, null, null, null, null, null,
		null, null, null)

insert into CmpCntEmployees (CompanyId, EmployeeId) values (1, 1), (2, 2), (4, 1)

insert into CntPrsFunctions (Id, Name, Active) values (1, 'Director', 1), (2, 'Buyer', 1), (3, 'Accountant', 1)

insert into CntPrsGroups (Id, FllCode, Name, Active) values (1, 'CST', 'Customers', 1), (2, 'SPL', 'Suppliers', 1)

-- Ids 1..4.
insert into CntPersons (FrsName, LstName, Addressee, CompanyId, CntPrsFunctionId, CntPrsGroupId, Color, Notes, Active, Phone, Fax, Mobile, EMail) values
	('Jane', 'Sample', 'Ms Sample', 1, 1, 1, null, null, 1, '+44 20 7946 0211', null, '+44 7700 900211', 'jane@acme.example.com'),
	('Tom', 'Tester', 'Mr Tester', 1, 2, 1, null, 'Calls before noon.', 1, '+44 20 7946 0212', null, '+44 7700 900212', 'tom@acme.example.com'),
	('Kim', 'Contact', 'Ms Contact', 2, 2, 1, null, null, 1, '+44 161 496 0213', null, '+44 7700 900213', 'kim@northwind.example.com'),
	('Max', 'Example', 'Mr Example', 3, 1, 2, null, null, 1, '+49 40 0000 0314', null, null, 'max@blueriver.example.com')

-- A visit of field to Acme Supplies today (shown in the trip's detail).
insert into Contacts (DtTime, CompanyId, CntPersonId, RspEmployeeId, CntTypeId, Notes)
values (dateadd(hour, 10, dbo.DtTime2Date(getdate())), 1, 1, 1, 1, 'Checked the door lock.')

-- ===== Articles and stock =====

insert into Measures (Id, Name) values ('pcs', 'pcs'), ('kg', 'kg'), ('h', 'h')

insert into ArtGroups (Id, FllCode, Name) values ('TOOL', 'TOOL', 'Tools'), ('PART', 'PART', 'Parts'), ('SERV', 'SERV', 'Services')

insert into Articles
	(
		Id, Code, Name, FllName, Type, MeasureId, ArtGroupId, Product, Active, Notes, PckQuantity, SlsPrcCurrencyId, SlsUntPrice, VatTariff, SplCompanyId,
		PrdRcpStoreId, PrcUntPrice, PrcDiscount, DlvTime, UseLots, OrgCountryId
	)
values
	(1, 'A001', 'Claw hammer', 'Claw hammer 500 g', 'Hand tool', 'pcs', 'TOOL', 1, 1, null, 1, 'EUR', 12.50, 0.2000, 3, null, 7.80, 0, 5, 0, 2),
	(2, 'A002', 'Screwdriver set', 'Screwdriver set, 6 pieces', 'Hand tool', 'pcs', 'TOOL', 1, 1, null, 1, 'EUR', 18.00, 0.2000, 3, null, 11.00, 0, 5, 0, 2),
	(3, 'A003', 'Wood screws', 'Wood screws 4x40, box of 200', 'Fastener', 'pcs', 'PART', 1, 1, 'Sold in cartons of 10 boxes.', 10, 'EUR', 4.20, 0.2000, 3, null, 2.10, 0, 3, 0, 2),
	(4, 'S001', 'Installation work', 'Installation work, per hour', 'Service', 'h', 'SERV', 0, 1, null, null, 'EUR', 30.00, 0.2000, null, null, null, null, null, 0, null)

insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values
	('2000000000015', 1, 1, 1),
	('2000000000022', 2, 1, 1),
	('2000000000039', 3, 1, 1),
	('2000000000046', 3, 10, 0)

insert into ArtOrgCodes (ArticleId, OrgCode) values (1, 'HM-500'), (2, 'SD-6'), (3, 'WS-440')

-- MAIN.VAN is a sub-store of MAIN (FllCode prefix) and the van store of field.
insert into Stores (Id, FllCode, Name, Active, Consignment, Address, PstCode, CityId, EmployeeId, DepartmentId, ProjectId) values
	(1, 'MAIN', 'Main warehouse', 1, 0, '1 Dock Road', 'E16 1AA', 1, 3, 2, null),
	(2, 'MAIN.VAN', 'Service van', 1, 0, null, null, null, 1, 1, null)

insert into Stock (ArticleId, StoreId, Quantity) values (1, 1, 25), (2, 1, 8), (3, 1, 120), (1, 2, 2), (3, 2, 15)

insert into StcLevels (ArticleId, StoreId, Location, RdrLevel, MaxLevel) values
	(1, 1, 'A-01', 5, 40),
	(2, 1, 'A-02', 2, 20),
	(3, 1, 'B-01', 20, 200),
	(3, 2, 'BOX-1', 5, 30)

insert into StcRcpTypes (Id, FllCode, Name, Active) values
	(1, 'RCP', 'General receipt', 1), (2, 'RTR', 'Customer returns', 1), (3, 'PRC', 'Purchases', 1), (4, 'PRD', 'Production', 1)

insert into StcExpTypes (Id, FllCode, Name, Active) values
	(1, 'EXP', 'General expenditure', 1), (2, 'SLS', 'Sales', 1), (3, 'PRT', 'Returns to suppliers', 1), (4, 'WOF', 'Write-off', 1)

insert into CmpSlsArticles (CompanyId, ArticleId, UntPrice, Discount, Margin) values (1, 1, 11.90, 0.0500, null)

insert into CmpSlsArtGroups (CompanyId, ArtGroupId, Discount, Margin) values (1, 'PART', 0.1000, null)

-- Order 1 (No '1') of Acme Supplies from the main warehouse, to collect with the scanner.
insert into Orders (No, Date, CstCompanyId, CntPersonId, Reference, Notes, RspEmployeeId, DepartmentId, ProjectId, StoreId, Active, ClcStatus, DlvAddress, DlvCityId)
values ('1', dbo.DtTime2Date(getdate()), 1, 2, null, 'Deliver in the morning.', 2, 2, null, 1, 1, 0, 'Unit 4, Park Lane', 1)

insert into OrdArticles (OrderId, ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, DlvDate, Notes) values
	(1, 1, 2, 11.90, 0.0500, 0.2000, 22.61, dbo.DtTime2Date(getdate()), null),
	(1, 3, 10, 4.20, 0, 0.2000, 42.00, dbo.DtTime2Date(getdate()), null)

-- ===== Workflow =====

insert into Procedures (Id, Code, Name, Active, CstNamespace, MnlPrcStart, MnlSbpStart, EmployeeId, DepartmentId, ProjectId) values
	(1, 'SRV', 'Service request', 1, null, 1, 0, null, 1, null),
	(2, 'CALL', 'Call the advisor', 1, null, 0, 0, null, 1, null)

insert into PrcTasks (Id, Code, Name, ProcedureId, CstNamespace, Priority, Color, Routing, PrlPrcJoin, GnrPurpose, DflExcDuration, EmpAsgMethod) values
	(1, 'REG', 'Register the request', 1, null, 1, null, 0, 0, 0, 0.25, 1),
	(2, 'DO', 'Do the job', 1, null, 1, -16744448, 0, 0, 0, 2.00, 1),
	(3, 'CHK', 'Check the result', 1, null, 1, null, 0, 0, 0, 0.50, 1),
	(4, 'CALL', 'Call the advisor', 2, null, 2, null, 0, 0, 0, 0.25, 1)

insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name, [Group], NtsRequired) values
	(1, 2, 'Do the job', null, 0),
	(2, 3, 'Check the result', null, 0)

insert into PrcTskEmployees (PrcTaskId, EmployeeId) values (1, 1), (1, 2), (2, 1), (2, 2), (3, 1), (3, 2), (4, 1), (4, 2)

insert into PrcTskAttachments (PrcTaskId, Name, Extension, Single, Required, MaxDimension) values (2, 'Photo', '.jpg', 0, 0, 1600)

-- Process 1: registered yesterday, its job assigned to field with a deadline today. Process 2: a request nobody has taken.
insert into Processes (SourceId, ProcedureId, Description, Status, Priority, DlnDtTime, EmployeeId, DepartmentId, ProjectId) values
	(null, 1, 'Door lock repair at Acme Supplies', 0, 1, dbo.EndOfDay(getdate()), 1, 1, null),
	(null, 1, 'Broken window at Northwind Foods', 0, 1, null, 2, 1, null)

-- Tasks 1..3.
insert into Tasks (ProcessId, PrcTaskId, SourceId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime, AsgDtTime, DlnDtTime, SchDtTime, SchDuration, ExcDtTime) values
	(1, 1, null, 2, 1, 0, 1, dateadd(day, -1, getdate()), dateadd(day, -1, getdate()), null, null, null, dateadd(hour, 1, dateadd(day, -1, getdate()))),
	(1, 2, 1, 1, 0, 0, 1, dateadd(hour, 1, dateadd(day, -1, getdate())), dateadd(hour, 1, dateadd(day, -1, getdate())), dateadd(hour, 17, dbo.DtTime2Date(getdate())), null, null, null),
	(2, 1, null, null, 0, 0, 0, getdate(), null, null, null, null, null)

insert into TskNotes (TaskId, EmployeeId, Notes, DtTime, Type) values
	(1, 2, 'The customer reports that the front door lock is stuck.', dateadd(hour, 1, dateadd(day, -1, getdate())), 5)

insert into TskNotifications (TaskId) values (2)

-- ===== Cars and trips =====

insert into FlCnsTypes (Id, Name, Active) values (1, 'City', 1), (2, 'Highway', 1)

insert into FlTypes (Id, Name, Active) values (1, 'Diesel', 1), (2, 'Petrol', 1)

insert into Cars (Id, RegistrationNo, Mark, DflFlCnsTypeId, DflFlTypeId, Active) values (1, 'AB12 CDE', 'Ford Transit', 1, 1, 1)

insert into CarFlCnsNorms (CarId, FlCnsTypeId, FlTypeId, Norm) values (1, 1, 1, 9.50), (1, 2, 1, 7.20)

-- Trip 1 of field, today.
insert into Trips (StrDtTime, EndDtTime, Done, Purpose, CarId, StrRun, EndRun, FlCnsTypeId, FlTypeId, RflFlTypeId, RflQuantity, DrvEmployeeId)
values (dateadd(hour, 8, dbo.DtTime2Date(getdate())), dateadd(hour, 17, dbo.DtTime2Date(getdate())), 0, 'Customer visits', 1, 120000, 120085, 1, 1, 1, 20, 1)
