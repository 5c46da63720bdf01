-- IFS customers of the example's facilities (associationNo is the facility's code).
INSERT INTO stgLandavelCustomerData (customerId, associationNo) VALUES ('PSM10001', 'FAC0001');
INSERT INTO stgLandavelCustomerData (customerId, associationNo) VALUES ('PSM10002', 'FAC0002');
INSERT INTO stgLandavelCustomerData (customerId, associationNo) VALUES ('PSM10003', 'FAC0003');
GO
