-- SMS credits (central tables): one credit row per customer, the credit log, and the trigger that keeps the balance.
-- currentBalance = credits held: a log row of type 3 (manual top up) adds its qty, a row of any other type (credits used) takes it off.
-- allocatedBalance = credits reserved for pending SMS campaigns; availableBalance = currentBalance - allocatedBalance (computed).
DROP VIEW IF EXISTS pal_vSMSCreditHistory;
DROP TABLE IF EXISTS pal_SMSCreditLog;
DROP TABLE IF EXISTS pal_SMSCredit;
CREATE TABLE pal_SMSCredit (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  customerCode VARCHAR(255) NOT NULL DEFAULT '',
  currentBalance INT NOT NULL DEFAULT 0,
  allocatedBalance INT NOT NULL DEFAULT 0,
  availableBalance INT AS (currentBalance - allocatedBalance) PERSISTENT,
  threshold INT NOT NULL DEFAULT 0,
  KEY ix_customer (customerCode)
);

CREATE TABLE pal_SMSCreditLog (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  customerCode VARCHAR(255) NOT NULL DEFAULT '',
  qty INT NOT NULL DEFAULT 0,
  reference VARCHAR(255) NOT NULL DEFAULT '',
  transactionDate DATETIME NOT NULL DEFAULT '1900-01-01',
  transactionType INT NOT NULL DEFAULT 0,
  userId INT NOT NULL DEFAULT 0,
  KEY ix_customer (customerCode)
);

DELIMITER //
CREATE TRIGGER trg_SMSCreditLog_ai AFTER INSERT ON pal_SMSCreditLog FOR EACH ROW
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pal_SMSCredit WHERE customerCode = NEW.customerCode) THEN
    INSERT INTO pal_SMSCredit (customerCode) VALUES (NEW.customerCode);
  END IF;
  UPDATE pal_SMSCredit
     SET currentBalance = currentBalance + CASE WHEN NEW.transactionType = 3 THEN NEW.qty ELSE -NEW.qty END
   WHERE customerCode = NEW.customerCode;
END//
DELIMITER ;

CREATE VIEW pal_vSMSCreditHistory AS
SELECT l.recId, l.customerCode, l.transactionDate, l.qty, l.reference,
       CASE WHEN l.transactionType = 3 THEN 'manual top up' ELSE 'credits used' END AS type,
       TRIM(CONCAT(COALESCE(u.name, ''), ' ', COALESCE(u.surname, ''))) AS user
FROM pal_SMSCreditLog l
LEFT JOIN pal_User u ON u.recId = l.userId;

-- The seeded customer's credit row (the Campaigns screen reads it).
INSERT INTO pal_SMSCredit (customerCode, currentBalance) VALUES ('DEMO-1', 0);
