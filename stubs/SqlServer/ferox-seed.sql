-- Stand-in for SQL Server: a small Ferox company database, loaded into a new database file.
CREATE TABLE Parameters (CompanyName nvarchar(100), BranchCode nvarchar(10), VAT decimal(5,2));
INSERT INTO Parameters VALUES ('Ralne Outdoor (Pty) Ltd', 'JHB', 15);

CREATE TABLE Users (UserName nvarchar(50) NOT NULL, FullName nvarchar(100), Password nvarchar(100));
INSERT INTO Users VALUES ('anna', 'Anna Botha', 'secret1'), ('piet', 'Piet Nel', 'secret2');

CREATE TABLE WareHouse (WarehouseShortName nvarchar(10) NOT NULL, WarehouseName nvarchar(50));
INSERT INTO WareHouse VALUES ('JHB', 'Johannesburg'), ('CPT', 'Cape Town'), ('DBN', 'Durban');

CREATE TABLE Customer (CustomerNumber nvarchar(20) NOT NULL, CustomerName nvarchar(100), Telephone nvarchar(20), Email nvarchar(100), WebPassword nvarchar(50));
INSERT INTO Customer VALUES
  ('C001', 'Van Wyk Hunting', '011 555 0101', 'info@vanwyk.example', 'vw2026'),
  ('C002', 'Mokoena Outfitters', '021 555 0202', 'sales@mokoena.example', 'mk2026'),
  ('C003', 'Cash Sale', NULL, NULL, NULL);

CREATE TABLE Inventory (PartNumber nvarchar(30) NOT NULL, Description nvarchar(100), InventoryGroup nvarchar(20),
  InventoryType nvarchar(20), InventoryCategory nvarchar(20), Active bit, Discontinued bit, Deleted bit);
INSERT INTO Inventory VALUES
  ('TENT-2P', 'Two-person dome tent', 'CAMPING', 'STOCK', 'TENTS', 1, 0, 0),
  ('BAG-SLP', 'Sleeping bag -5C', 'CAMPING', 'STOCK', 'BEDDING', 1, 0, 0),
  ('KNF-FLD', 'Folding knife', 'KNIVES', 'STOCK', 'BLADES', 1, 0, 0),
  ('AMM-308', '.308 Win ammunition (20)', 'AMMO', 'STOCK', 'RIFLE', 1, 0, 0),
  ('LMP-OLD', 'Gas lamp (old model)', 'CAMPING', 'STOCK', 'LIGHTS', 0, 1, 0);

CREATE TABLE InvoiceHeader (InvoiceNumber nvarchar(20) NOT NULL, InvoiceDate datetime, CustomerNumber nvarchar(20),
  CustomerName nvarchar(100), Warehouse nvarchar(10), Salesman nvarchar(50), [User] nvarchar(50),
  Exclusive decimal(18,2), VAT decimal(18,2), Inclusive decimal(18,2), Discount decimal(18,2),
  Cancelled bit, IsWholesale bit, Paid bit, Balance decimal(18,2));
INSERT INTO InvoiceHeader VALUES
  ('INV1001', '2026-11-03 09:15:00', 'C001', 'Van Wyk Hunting', 'JHB', 'Anna', 'anna', 2000.00, 300.00, 2300.00, 0, 0, 1, 1, 0),
  ('INV1002', '2026-11-10 14:40:00', 'C002', 'Mokoena Outfitters', 'CPT', 'Piet', 'piet', 1500.00, 225.00, 1725.00, 50.00, 0, 0, 0, 1725.00),
  ('INV1003', '2026-11-21 11:05:00', 'C003', 'Cash Sale', 'JHB', 'Anna', 'anna', 400.00, 60.00, 460.00, 0, 0, 0, 1, 0),
  ('INV1004', '2026-12-01 10:00:00', 'C001', 'Van Wyk Hunting', 'DBN', 'Piet', 'piet', 800.00, 120.00, 920.00, 0, 1, 0, 0, 920.00),
  ('INV1005', '2026-12-08 16:30:00', 'C002', 'Mokoena Outfitters', 'JHB', 'Anna', 'anna', 1250.00, 187.50, 1437.50, 0, 0, 1, 0, 1437.50);

CREATE TABLE InvoiceLine (InvoiceNumber nvarchar(20) NOT NULL, LineNumber int, PartNumber nvarchar(30),
  Description nvarchar(100), Quantity decimal(18,2), UnitPrice decimal(18,2), Exclusive decimal(18,2));
INSERT INTO InvoiceLine VALUES
  ('INV1001', 1, 'TENT-2P', 'Two-person dome tent', 2, 1000.00, 2000.00),
  ('INV1002', 1, 'BAG-SLP', 'Sleeping bag -5C', 3, 500.00, 1500.00),
  ('INV1003', 1, 'KNF-FLD', 'Folding knife', 1, 400.00, 400.00),
  ('INV1004', 1, 'AMM-308', '.308 Win ammunition (20)', 4, 200.00, 800.00),
  ('INV1005', 1, 'TENT-2P', 'Two-person dome tent', 1, 1000.00, 1000.00),
  ('INV1005', 2, 'KNF-FLD', 'Folding knife', 1, 250.00, 250.00);
