-- Reports built from surface data: reports, their fields, and the aggregate types a field may use.
DROP TABLE IF EXISTS pal_Report;
CREATE TABLE pal_Report (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL DEFAULT '',
  display VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  isPublic TINYINT(1) NOT NULL DEFAULT 0,
  enableAggregation TINYINT(1) NOT NULL DEFAULT 0,
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01',
  createdBy INT NOT NULL DEFAULT 0,
  updatedBy INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS pal_ReportField;
CREATE TABLE pal_ReportField (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  reportId INT NOT NULL DEFAULT 0,
  reportFieldName VARCHAR(255) NOT NULL DEFAULT '',
  reportFieldDisplay VARCHAR(255) NOT NULL DEFAULT '',
  reportFieldTypeId INT NOT NULL DEFAULT 0,
  parentSurfaceId INT NOT NULL DEFAULT 0,
  surfaceId INT NOT NULL DEFAULT 0,
  surfaceFieldId INT NOT NULL DEFAULT 0,
  aggregationType INT NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  isFilter TINYINT(1) NOT NULL DEFAULT 0,
  isGrouped TINYINT(1) NOT NULL DEFAULT 0,
  KEY ix_report (reportId)
);

DROP TABLE IF EXISTS pal_SurfaceGridAggregateType;
CREATE TABLE pal_SurfaceGridAggregateType (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  aggregateType VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_SurfaceGridAggregateType (recId, aggregateType, isActive) VALUES
  (1, 'Sum', 1), (2, 'Average', 1), (3, 'Count', 1), (4, 'Min', 1), (5, 'Max', 1);
