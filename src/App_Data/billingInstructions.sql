CREATE TABLE IF NOT EXISTS prop1_BillingInstructions (
    recId INT AUTO_INCREMENT PRIMARY KEY,
    entityId INT NOT NULL,
    billingInstructions LONGTEXT
);

DELIMITER //
CREATE OR REPLACE PROCEDURE sproc_PROP1_BillingInstructions_AddUpdate(IN entityId INT, IN billingInstructions LONGTEXT)
BEGIN
    IF EXISTS (SELECT 1 FROM prop1_BillingInstructions b WHERE b.entityId = entityId) THEN
        UPDATE prop1_BillingInstructions b SET b.billingInstructions = billingInstructions WHERE b.entityId = entityId;
    ELSE
        INSERT INTO prop1_BillingInstructions (entityId, billingInstructions) VALUES (entityId, billingInstructions);
    END IF;
END //
DELIMITER ;
