-- Surface apps: apps, fields, links, picklists, reference types, signature/drawing settings, and the item/value store
-- of their data (a published app reads its data through the view pal_SurfaceData_{surfaceId}, made on publish).
-- Ids of the reference rows equal the pNums values (FieldType, ActionType) and enValidationTypes.
DROP TABLE IF EXISTS pal_Surface;
CREATE TABLE pal_Surface (
  recId INT AUTO_INCREMENT PRIMARY KEY, surface VARCHAR(255) NOT NULL DEFAULT '', name VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0, isModal TINYINT(1) NOT NULL DEFAULT 0, isPublished TINYINT(1) NOT NULL DEFAULT 0,
  isDefaultToForm TINYINT(1) NOT NULL DEFAULT 0, isWizzard TINYINT(1) NOT NULL DEFAULT 0, isComparable TINYINT(1) NOT NULL DEFAULT 0,
  columnCount INT NOT NULL DEFAULT 0, isLinkedSurface TINYINT(1) NOT NULL DEFAULT 0, isDisableRequired TINYINT(1) NOT NULL DEFAULT 0,
  linkUser TINYINT(1) NOT NULL DEFAULT 0, isCapitalizeInput TINYINT(1) NOT NULL DEFAULT 0, surfaceActionId INT NOT NULL DEFAULT 0,
  dateCreated DATETIME NOT NULL DEFAULT '1900-01-01'
);

DROP TABLE IF EXISTS pal_SurfaceField;
CREATE TABLE pal_SurfaceField (
  recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, parentId INT NOT NULL DEFAULT 0,
  surfaceFieldTypeId INT NOT NULL DEFAULT 0, surfaceFieldName VARCHAR(255) NOT NULL DEFAULT '',
  surfaceFieldDisplay VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0, isGrid TINYINT(1) NOT NULL DEFAULT 0, isGrouped TINYINT(1) NOT NULL DEFAULT 0,
  isFilter TINYINT(1) NOT NULL DEFAULT 0, required TINYINT(1) NOT NULL DEFAULT 0, isAutoPostback TINYINT(1) NOT NULL DEFAULT 0,
  defaultToCurrent TINYINT(1) NOT NULL DEFAULT 0, isHidden TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromWizzard TINYINT(1) NOT NULL DEFAULT 0, isHiddenFromView TINYINT(1) NOT NULL DEFAULT 0,
  isHiddenFromForm TINYINT(1) NOT NULL DEFAULT 0, isReadOnly TINYINT(1) NOT NULL DEFAULT 0, isUnique TINYINT(1) NOT NULL DEFAULT 0,
  isComparable TINYINT(1) NOT NULL DEFAULT 0, alternateView TINYINT(1) NOT NULL DEFAULT 0, isLabelHidden TINYINT(1) NOT NULL DEFAULT 0,
  isControlled TINYINT(1) NOT NULL DEFAULT 0, isOnNewLine TINYINT(1) NOT NULL DEFAULT 0, hasBottomBorder TINYINT(1) NOT NULL DEFAULT 0,
  hasFullBorder TINYINT(1) NOT NULL DEFAULT 0, enableBulkUpdate TINYINT(1) NOT NULL DEFAULT 0, isCurrency TINYINT(1) NOT NULL DEFAULT 0,
  isVerticalHeader TINYINT(1) NOT NULL DEFAULT 0, isCloneable TINYINT(1) NOT NULL DEFAULT 0, isCustomSource TINYINT(1) NOT NULL DEFAULT 0,
  length INT NOT NULL DEFAULT 0, sequence INT NOT NULL DEFAULT 0, gridSequence INT NOT NULL DEFAULT 0, accessLevel INT NOT NULL DEFAULT 0,
  lookupCategory INT NOT NULL DEFAULT 0, surfaceFieldSize INT NOT NULL DEFAULT 0, labelSize INT NOT NULL DEFAULT 0,
  contentId INT NOT NULL DEFAULT 0, surfaceDateTypeId INT NOT NULL DEFAULT 0, validationType INT NOT NULL DEFAULT 0,
  defaultValue VARCHAR(255) NOT NULL DEFAULT '', placeholder VARCHAR(255) NOT NULL DEFAULT '', controlText VARCHAR(255) NOT NULL DEFAULT '',
  controlledValue VARCHAR(255) NOT NULL DEFAULT '', relationalSurface VARCHAR(255) NOT NULL DEFAULT '',
  relationalFields TEXT NOT NULL DEFAULT '', relationalValues TEXT NOT NULL DEFAULT '', relationalObject VARCHAR(255) NOT NULL DEFAULT '',
  relationalOrderBy TEXT NOT NULL DEFAULT '', relationalWhere TEXT NOT NULL DEFAULT '',
  actionType INT NOT NULL DEFAULT 0, action INT NOT NULL DEFAULT 0, actionSource INT NOT NULL DEFAULT 0, actionValue TEXT NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_SurfaceLink;
CREATE TABLE pal_SurfaceLink (
  recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, linkedSurfaceId INT NOT NULL DEFAULT 0,
  filterField INT NOT NULL DEFAULT 0, filterValue TEXT NOT NULL DEFAULT ''
);

DROP TABLE IF EXISTS pal_SurfaceLookupCategory;
CREATE TABLE pal_SurfaceLookupCategory (
  recId INT AUTO_INCREMENT PRIMARY KEY, lookupCategory VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_SurfaceLookup;
CREATE TABLE pal_SurfaceLookup (
  recId INT AUTO_INCREMENT PRIMARY KEY, categoryId INT NOT NULL DEFAULT 0, display VARCHAR(255) NOT NULL DEFAULT '',
  customCode VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0, wantsReason TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_SurfaceSignatureConfig;
CREATE TABLE pal_SurfaceSignatureConfig (
  recId INT AUTO_INCREMENT PRIMARY KEY, fieldId INT NOT NULL DEFAULT 0, includePhoto TINYINT(1) NOT NULL DEFAULT 0,
  labelText VARCHAR(255) NOT NULL DEFAULT '', disclaimer TEXT NOT NULL DEFAULT '', editRoles VARCHAR(255) NOT NULL DEFAULT '',
  allowPhotoEdit TINYINT(1) NOT NULL DEFAULT 0, allowSignatureEdit TINYINT(1) NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_SurfaceDrawingConfig;
CREATE TABLE pal_SurfaceDrawingConfig (
  recId INT AUTO_INCREMENT PRIMARY KEY, fieldId INT NOT NULL DEFAULT 0, placeholder VARCHAR(255) NOT NULL DEFAULT '',
  placeHolderH VARCHAR(255) NOT NULL DEFAULT '', placeHolderW VARCHAR(255) NOT NULL DEFAULT ''
);

-- The data of the apps: an item per record, a value per item and field.
DROP TABLE IF EXISTS pal_SurfaceItem;
CREATE TABLE pal_SurfaceItem (
  recId INT AUTO_INCREMENT PRIMARY KEY, surfaceId INT NOT NULL DEFAULT 0, isActive TINYINT(1) NOT NULL DEFAULT 0,
  KEY (surfaceId)
);

DROP TABLE IF EXISTS pal_SurfaceItemValue;
CREATE TABLE pal_SurfaceItemValue (
  recId INT AUTO_INCREMENT PRIMARY KEY, itemId INT NOT NULL DEFAULT 0, fieldId INT NOT NULL DEFAULT 0, value TEXT NOT NULL DEFAULT '',
  UNIQUE KEY (itemId, fieldId)
);

DROP TABLE IF EXISTS pal_SurfaceFieldType;
CREATE TABLE pal_SurfaceFieldType (
  recId INT AUTO_INCREMENT PRIMARY KEY, surfaceFieldType VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);
-- 30 and up are not offered in the field editor.
INSERT INTO pal_SurfaceFieldType (recId, surfaceFieldType, isActive) VALUES
  (1, 'Tab', 1), (2, 'Group', 1), (3, 'Text', 1), (4, 'Integer', 1), (5, 'Decimal', 1), (6, 'Drop Down', 1), (7, 'Date', 1),
  (8, 'Check Box', 1), (9, 'Radio Button List', 1), (10, 'Button', 1), (11, 'Grid', 1), (12, 'File Upload', 1),
  (13, 'Surface Lookup', 1), (14, 'Calculated', 1), (15, 'Image', 1), (16, 'Wizard', 1), (17, 'List Box', 1), (18, 'Content', 1),
  (19, 'Html', 1), (20, 'Text Area', 1), (21, 'Gallery', 1), (22, 'Map', 1), (23, 'Link', 1), (24, 'Composite', 1), (25, 'Time', 1),
  (26, 'Check Box List', 1), (27, 'Location', 1), (28, 'Control', 1), (29, 'Label', 1), (30, 'Relational Field', 0),
  (31, 'Mediswitch MSV', 0), (32, 'Parent Surface Item Id', 0), (33, 'Text No Tag', 0), (34, 'Rich Text', 0), (35, 'Checkbox', 0),
  (36, 'Drop List', 0), (37, 'Radio', 0), (38, 'Yes No', 0), (39, 'Email Address', 0), (40, 'Label Only', 0), (41, 'Range', 0),
  (42, 'Numeric', 0), (43, 'Money', 0);

DROP TABLE IF EXISTS pal_SurfaceActionType;
CREATE TABLE pal_SurfaceActionType (
  recId INT AUTO_INCREMENT PRIMARY KEY, actionType VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_SurfaceActionType (recId, actionType, isActive) VALUES
  (1, 'Copy', 1), (2, 'Condition', 1), (3, 'Calculation', 1), (4, 'Secure', 1), (5, 'Visible', 0),
  (6, 'Surface Aggregation', 1), (7, 'Styling', 1), (8, 'Field Aggregation', 1);

-- The code compares these action texts. "Surface Save" (type 0) is the surfaces' custom action on save, never a field's.
DROP TABLE IF EXISTS pal_SurfaceAction;
CREATE TABLE pal_SurfaceAction (
  recId INT AUTO_INCREMENT PRIMARY KEY, action VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0,
  actionType INT NOT NULL DEFAULT 0
);
INSERT INTO pal_SurfaceAction (action, isActive, actionType) VALUES
  ('Copy', 1, 1), ('Visible', 1, 2), ('VAT', 1, 3), ('Age', 1, 3), ('Gender', 1, 3), ('Divide', 1, 3), ('Lookup', 1, 3),
  ('Lookup Field', 1, 3), ('Ranking', 1, 3), ('Secure', 1, 4), ('Sum', 1, 6), ('Text Colour', 1, 7), ('Sum', 1, 8),
  ('Average', 1, 8), ('Difference', 1, 8), ('Distinction Count', 1, 8), ('Failed Count', 1, 8), ('Passed Count', 1, 8),
  ('Surface Save', 1, 0);

DROP TABLE IF EXISTS pal_SurfaceDateType;
CREATE TABLE pal_SurfaceDateType (
  recId INT AUTO_INCREMENT PRIMARY KEY, surfaceDateType VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_SurfaceDateType (recId, surfaceDateType, isActive) VALUES (1, 'Date', 1), (2, 'Date and Time', 1), (3, 'Month and Year', 1);

DROP TABLE IF EXISTS pal_SurfaceFieldValidationType;
CREATE TABLE pal_SurfaceFieldValidationType (
  recId INT AUTO_INCREMENT PRIMARY KEY, validationType VARCHAR(255) NOT NULL DEFAULT '', isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_SurfaceFieldValidationType (recId, validationType, isActive) VALUES
  (1, 'Numeric', 1), (2, 'Email', 1), (3, 'Alpha', 1), (4, 'Alphanumeric', 1), (5, 'Date', 1);
