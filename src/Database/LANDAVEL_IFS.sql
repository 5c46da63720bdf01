-- LANDAVEL_IFS: the database of SyncDhis2ElmisOrders (T-SQL; run it in LANDAVEL_IFS with sqlcmd).

-- DHIS2's WAOS order report, as the CSV's 17 fields arrive (UploadCsvOrder inserts them by position).
CREATE TABLE stgWAOS_Report (
    Order_No VARCHAR(50),
    Date_Order_Entered VARCHAR(50),
    Date_Order_Prepared VARCHAR(50),
    Order_Deadline VARCHAR(50),
    District VARCHAR(100),
    SubCounty VARCHAR(100),
    Facility VARCHAR(100),
    cycle VARCHAR(100),
    OrderType VARCHAR(100),
    Warehouse VARCHAR(100),
    Warehouse_Zone VARCHAR(100),
    Routine VARCHAR(50),
    Category VARCHAR(255),
    Code VARCHAR(50),
    Commodity VARCHAR(255),
    Quantity VARCHAR(50),
    Comment VARCHAR(500)
);
GO

CREATE TABLE cOrderHeader (
    transaction_id INT IDENTITY(1,1) PRIMARY KEY,
    OrderNo VARCHAR(50) NOT NULL,
    orderDate DATE,
    orderPrepDate DATE,
    orderDeadline DATE,
    district VARCHAR(100),
    subCounty VARCHAR(100),
    facilityUid VARCHAR(100),
    cycle VARCHAR(100),
    orderType VARCHAR(100),
    warehouse VARCHAR(100),
    warehouseZone VARCHAR(100),
    routeEmerg VARCHAR(50),
    category VARCHAR(255),
    orderRef VARCHAR(100),
    orderStatus INT,
    orderStatusMessage VARCHAR(1000)
);
GO

CREATE TABLE Lines (
    transaction_id INT NOT NULL,
    OrderNo VARCHAR(50) NOT NULL,
    partNo VARCHAR(50),
    description VARCHAR(255),
    orderQty INT
);
GO

-- IFS customers; associationNo is the facility's code (cOrderHeader.facilityUid).
CREATE TABLE stgLandavelCustomerData (
    customerId VARCHAR(50) NOT NULL,
    associationNo VARCHAR(100)
);
GO

-- IFS warehouse stock (GetWarehouseStock bulk-copies into it by position).
CREATE TABLE stgLandavelStockData (
    part_number VARCHAR(50),
    part_description VARCHAR(255),
    qty DECIMAL(18, 2),
    expiry_date DATETIME,
    lst_chg_date DATETIME
);
GO

CREATE TABLE cLandavelStockData (
    part_number VARCHAR(50),
    part_description VARCHAR(255),
    qty DECIMAL(18, 2),
    expiry_date DATETIME,
    lst_chg_date DATETIME
);
GO

-- Runs after every CSV row: adds the orders and order lines of stgWAOS_Report that are not there yet.
CREATE PROCEDURE proc_LoadDhis2Orders AS
BEGIN
    INSERT INTO cOrderHeader (OrderNo, orderDate, orderPrepDate, orderDeadline, district, subCounty, facilityUid,
        cycle, orderType, warehouse, warehouseZone, routeEmerg, category)
    SELECT S.Order_No, MAX(S.Date_Order_Entered), MAX(S.Date_Order_Prepared), MAX(S.Order_Deadline), MAX(S.District),
        MAX(S.SubCounty), MAX(S.Facility), MAX(S.cycle), MAX(S.OrderType), MAX(S.Warehouse), MAX(S.Warehouse_Zone),
        MAX(S.Routine), MAX(S.Category)
    FROM stgWAOS_Report S
    WHERE NOT EXISTS (SELECT 1 FROM cOrderHeader H WHERE H.OrderNo = S.Order_No)
    GROUP BY S.Order_No;

    INSERT INTO Lines (transaction_id, OrderNo, partNo, description, orderQty)
    SELECT DISTINCT H.transaction_id, S.Order_No, S.Code, S.Commodity, S.Quantity
    FROM stgWAOS_Report S
    INNER JOIN cOrderHeader H ON H.OrderNo = S.Order_No
    WHERE NOT EXISTS (SELECT 1 FROM Lines L WHERE L.OrderNo = S.Order_No AND L.partNo = S.Code);
END
GO

-- Replaces the core stock with the staged stock.
CREATE PROCEDURE proc_LoadLandavelStock AS
BEGIN
    DELETE FROM cLandavelStockData;

    INSERT INTO cLandavelStockData (part_number, part_description, qty, expiry_date, lst_chg_date)
    SELECT part_number, part_description, qty, expiry_date, lst_chg_date FROM stgLandavelStockData;
END
GO
