-- Pages (canvas) tables and seeds. Re-runnable. No foreign keys: the canvas screen deletes a page before
-- its metadata and leaves children and composite rows in place.
DROP TABLE IF EXISTS pal_Canvas;
CREATE TABLE pal_Canvas (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  parentId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0,
  display VARCHAR(255) NOT NULL DEFAULT '',
  name VARCHAR(255) NOT NULL DEFAULT '',
  description TEXT NOT NULL DEFAULT '',
  externalPath VARCHAR(255) NOT NULL DEFAULT '',
  summary TEXT NOT NULL DEFAULT '',
  isSummary TINYINT(1) NOT NULL DEFAULT 0,
  seoAnalyticsCode TEXT NOT NULL DEFAULT '',
  seoDescription TEXT NOT NULL DEFAULT '',
  seoKeywords VARCHAR(255) NOT NULL DEFAULT '',
  seoTitle VARCHAR(255) NOT NULL DEFAULT '',
  isExternal TINYINT(1) NOT NULL DEFAULT 0,
  isVisible TINYINT(1) NOT NULL DEFAULT 0,
  isVisibleFooter TINYINT(1) NOT NULL DEFAULT 0,
  isComposite TINYINT(1) NOT NULL DEFAULT 0,
  isDefaultToForm TINYINT(1) NOT NULL DEFAULT 0,
  isRightAligned TINYINT(1) NOT NULL DEFAULT 0,
  isAccessible TINYINT(1) NOT NULL DEFAULT 0,
  isPanelShown TINYINT(1) NOT NULL DEFAULT 0,
  isSecureLandingPage TINYINT(1) NOT NULL DEFAULT 0,
  hideNavigation TINYINT(1) NOT NULL DEFAULT 0,
  isRestricted TINYINT(1) NOT NULL DEFAULT 0,
  userTypes VARCHAR(255) NOT NULL DEFAULT '',
  customUsers TEXT NOT NULL DEFAULT '',
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01',
  KEY ixParent (parentId)
);

DROP TABLE IF EXISTS pal_CanvasMetaData;
CREATE TABLE pal_CanvasMetaData (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  canvasId INT NOT NULL DEFAULT 0,
  moduleId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0,
  KEY ixCanvas (canvasId)
);

DROP TABLE IF EXISTS pal_Composite;
CREATE TABLE pal_Composite (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  canvasId INT NOT NULL DEFAULT 0,
  name VARCHAR(255) NOT NULL DEFAULT '',
  composite VARCHAR(255) NOT NULL DEFAULT '',
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01'
);

DROP TABLE IF EXISTS pal_FileExplorerConfig;
CREATE TABLE pal_FileExplorerConfig (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  canvasId INT NOT NULL DEFAULT 0,
  roleView INT NOT NULL DEFAULT 0,
  roleAdd INT NOT NULL DEFAULT 0,
  roleDelete INT NOT NULL DEFAULT 0,
  maxFileSize INT NOT NULL DEFAULT 0,
  allowPaging TINYINT(1) NOT NULL DEFAULT 0,
  pageSize INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_PageTemplate;
CREATE TABLE pal_PageTemplate (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_PageTemplate (name, isActive) VALUES ('Full Width', 1), ('Two Columns', 1), ('Landing Page', 1);

DROP TABLE IF EXISTS pal_Promotion;
CREATE TABLE pal_Promotion (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  title VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_Promotion (title, isActive) VALUES ('Welcome Offer', 1), ('Seasonal Sale', 1);
