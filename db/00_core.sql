-- Core tables: users, customers, user types, modules, setup, templates (+ exam subject roles), and their seed rows.
-- Ids of seeded types/modules equal the pNums enum values (framework_business/pNums.cs).
DROP TABLE IF EXISTS pal_User;
CREATE TABLE pal_User (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL DEFAULT '', surname VARCHAR(255) NOT NULL DEFAULT '', email VARCHAR(255) NOT NULL DEFAULT '',
  tel VARCHAR(255) NOT NULL DEFAULT '', idNumber VARCHAR(255) NOT NULL DEFAULT '', vatNum VARCHAR(255) NOT NULL DEFAULT '',
  company VARCHAR(255) NOT NULL DEFAULT '', addressCompany TEXT NOT NULL DEFAULT '', addressPhysical TEXT NOT NULL DEFAULT '',
  addressPostal TEXT NOT NULL DEFAULT '', userType INT NOT NULL DEFAULT 0, mimicUserType INT NOT NULL DEFAULT 0,
  customerCode VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0, isTermsAccepted TINYINT(1) NOT NULL DEFAULT 0,
  birthDate DATETIME NOT NULL DEFAULT '1900-01-01', isReset TINYINT(1) NOT NULL DEFAULT 0, resetCode VARCHAR(255) NOT NULL DEFAULT '',
  password VARCHAR(255) NOT NULL DEFAULT '', dateCreated DATETIME NOT NULL DEFAULT '1900-01-01',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01', isSetup TINYINT(1) NOT NULL DEFAULT 0, modules TEXT NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_Customer;
CREATE TABLE pal_Customer (
  recId INT AUTO_INCREMENT PRIMARY KEY, code VARCHAR(255) NOT NULL DEFAULT '', customer VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_UserType;
CREATE TABLE pal_UserType (
  recId INT AUTO_INCREMENT PRIMARY KEY, userType VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_Module;
CREATE TABLE pal_Module (
  recId INT AUTO_INCREMENT PRIMARY KEY, module VARCHAR(255) NOT NULL DEFAULT '', path VARCHAR(255) NOT NULL DEFAULT '',
  control VARCHAR(255) NOT NULL DEFAULT '', objectName VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0, isCanvas TINYINT(1) NOT NULL DEFAULT 0, isSurfaceField TINYINT(1) NOT NULL DEFAULT 0,
  isPicklist TINYINT(1) NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_Setup;
CREATE TABLE pal_Setup (
  recId INT AUTO_INCREMENT PRIMARY KEY, code VARCHAR(255) NOT NULL DEFAULT '', communicationEmail VARCHAR(255) NOT NULL DEFAULT '',
  sendingEmailName VARCHAR(255) NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_Template;
CREATE TABLE pal_Template (
  recId INT AUTO_INCREMENT PRIMARY KEY, templateTypeId INT NOT NULL DEFAULT 0, templateName VARCHAR(255) NOT NULL DEFAULT '',
  templateContent TEXT NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);

-- Exam subject roles (examHandler.GetSubjectResourceRole): role = examNums.SubjectResourceRole.
DROP TABLE IF EXISTS pal_SubjectResource;
CREATE TABLE pal_SubjectResource (
  recId INT AUTO_INCREMENT PRIMARY KEY, subjectId INT NOT NULL DEFAULT 0, userId INT NOT NULL DEFAULT 0, role INT NOT NULL DEFAULT 0
);

INSERT INTO pal_Setup (code, communicationEmail, sendingEmailName) VALUES ('DEMO-1', 'noreply@example.com', 'Back Office');
INSERT INTO pal_Customer (code, customer, isActive) VALUES ('DEMO-1', 'Demo Customer', 1);

INSERT INTO pal_UserType (recId, userType, isActive, sequence) VALUES
  (1, 'Basic', 1, 1), (2, 'Affiliate Customer', 1, 2), (3, 'Author', 1, 3), (4, 'Student', 1, 4), (5, 'Alpha', 1, 5),
  (6, 'Site Administrator', 1, 6), (7, 'Installation', 1, 7);

-- Modules with a path are in the menu's Modules drop-down.
INSERT INTO pal_Module (recId, module, path, control, objectName, isActive, sequence, isCanvas, isSurfaceField, isPicklist) VALUES
  (1, 'Users', 'Admin_Users.aspx', '', '', 1, 1, 0, 0, 0),
  (2, 'Content', 'Admin_Content.aspx', '', '', 1, 2, 1, 0, 0),
  (3, 'Surface', 'Admin_Surface.aspx', 'surface/surfaceApp.template', 'pal_Surface', 1, 3, 0, 0, 1),
  (4, 'Reports', 'Admin_Report.aspx', '', '', 1, 4, 1, 0, 0),
  (5, 'Campaigns', 'Admin_Campaigns.aspx', '', '', 1, 5, 0, 0, 0),
  (6, 'Surface App', '', '', '', 1, 6, 1, 0, 0),
  (7, 'Promotions', '', '', '', 1, 7, 1, 0, 0),
  (8, 'Page Templates', '', '', '', 1, 8, 1, 0, 0),
  (9, 'File Explorer', '', '', '', 1, 9, 1, 0, 0),
  (10, 'Products', '', '', '', 1, 10, 0, 0, 0),
  (11, 'Surface Items', '', '', '', 1, 11, 0, 0, 0),
  (12, 'Notes', '', '', '', 1, 12, 0, 0, 0),
  (13, 'Tasks', '', '', '', 1, 13, 0, 0, 0),
  (14, 'Medical', '', '', '', 1, 14, 0, 0, 0),
  (15, 'Image Map', '', '', '', 1, 15, 0, 1, 0),
  (16, 'Confidential Notes', '', '', '', 1, 16, 0, 1, 0),
  (63, 'Signature', '', '', '', 1, 63, 0, 1, 0),
  (64, 'Drawing', '', '', '', 1, 64, 0, 1, 0);

INSERT INTO pal_Template (templateTypeId, templateName, templateContent, isActive) VALUES
  (3, 'Welcome Email', '<p>Dear {name} {surname},</p><p>An account was created for you with the e-mail address {email}.</p><p>Please set your password here: <a href="{WebAddress}/reset?code={encCode}">{WebAddress}/reset?code={encCode}</a></p>', 1);

-- Administrator: admin@example.com / admin (password = encryption("PASSWORD_KEY_PLACEHOLDER").encryptValue("admin")).
INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive, isTermsAccepted, isSetup, password, dateCreated, dateUpdated, modules)
  SELECT 'Admin', 'User', 'admin@example.com', 7, 'DEMO-1', 1, 1, 1, 't02E0a8OdPWIKi3pb52fbQ==', NOW(), NOW(),
         (SELECT GROUP_CONCAT(recId ORDER BY recId) FROM pal_Module);
