-- Attachments of a surface item, product, note or task; the owners product, note, task (+ history).
DROP TABLE IF EXISTS pal_Attachment;
CREATE TABLE pal_Attachment (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  moduleId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  typeId INT NOT NULL DEFAULT 0,
  fieldName VARCHAR(255) NOT NULL DEFAULT '',
  fileName VARCHAR(255) NOT NULL DEFAULT '',
  folderName VARCHAR(255) NOT NULL DEFAULT '',
  sourcePath VARCHAR(255) NOT NULL DEFAULT '',
  display VARCHAR(255) NOT NULL DEFAULT '',
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  userIdSaved INT NOT NULL DEFAULT 0,
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01',
  userIdUpdated INT NOT NULL DEFAULT 0,
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01',
  KEY ix_owner (moduleId, entityId)
);

DROP TABLE IF EXISTS pal_Note;
CREATE TABLE pal_Note (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  moduleId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  typeId INT NOT NULL DEFAULT 0,
  fieldName VARCHAR(255) NOT NULL DEFAULT '',
  title VARCHAR(255) NOT NULL DEFAULT '',
  caption TEXT NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  userIdSaved INT NOT NULL DEFAULT 0,
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01'
);

DROP TABLE IF EXISTS pal_Product;
CREATE TABLE pal_Product (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  display VARCHAR(255) NOT NULL DEFAULT '',
  fileName VARCHAR(255) NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_Task;
CREATE TABLE pal_Task (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_TaskHistory;
CREATE TABLE pal_TaskHistory (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  taskId INT NOT NULL DEFAULT 0
);

-- User names as the attachment list shows them (who saved a file).
DROP VIEW IF EXISTS pal_vUserShared;
CREATE VIEW pal_vUserShared AS
  SELECT recId, TRIM(CONCAT(name, ' ', surname)) AS name FROM pal_User;

-- Attachments of a task: those of the given module whose owner is one of the task's history rows.
DROP PROCEDURE IF EXISTS sp_TaskAttachments;
DELIMITER //
CREATE PROCEDURE sp_TaskAttachments(IN moduleId INT, IN taskId INT)
BEGIN
  SELECT a.* FROM pal_Attachment a
  WHERE a.moduleId = moduleId
    AND a.entityId IN (SELECT h.recId FROM pal_TaskHistory h WHERE h.taskId = taskId)
  ORDER BY a.sequence, a.recId;
END //
DELIMITER ;

INSERT INTO pal_Product (display) VALUES ('Sample product');
INSERT INTO pal_Note (title, caption, typeId, isActive, dateSaved) VALUES ('Sample note', 'A note to attach files to.', 1, 1, NOW());
INSERT INTO pal_Task (name) VALUES ('Sample task');
INSERT INTO pal_TaskHistory (taskId) VALUES (1);
