-- Campaigns (campaigns.ascx): campaigns, their recipients, types, intervals, calendar-event mappings, the list and log views,
-- and the campaign e-mail templates (pal_Template rows of type 3; the table is made by 00_core.sql).
DROP VIEW IF EXISTS pal_vCampaignDetail;
DROP VIEW IF EXISTS pal_vCampaignLog;
DROP TABLE IF EXISTS pal_CampaignRecipient;
DROP TABLE IF EXISTS pal_Campaign;
DROP TABLE IF EXISTS pal_CampaignType;
DROP TABLE IF EXISTS pal_CampaignInterval;
DROP TABLE IF EXISTS pal_CalendarEventModule;
DROP TABLE IF EXISTS pal_CalendarEventContact;

CREATE TABLE pal_Campaign (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  campaignTitle VARCHAR(255) NOT NULL DEFAULT '',
  campaignType INT NOT NULL DEFAULT 0,
  messageType INT NOT NULL DEFAULT 0,
  campaignBody MEDIUMTEXT NOT NULL DEFAULT '',
  `interval` INT NOT NULL DEFAULT 0,
  isRecurring TINYINT(1) NOT NULL DEFAULT 0,
  nextSend DATETIME NOT NULL DEFAULT '1900-01-01',
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  isDraft TINYINT(1) NOT NULL DEFAULT 0,
  lastSent DATETIME NOT NULL DEFAULT '1900-01-01',
  dateUpdated DATETIME NOT NULL DEFAULT '1900-01-01',
  dateSaved DATETIME NOT NULL DEFAULT '1900-01-01',
  createdBy INT NOT NULL DEFAULT 0,
  contactSourceSurface INT NOT NULL DEFAULT 0,
  contactNumberField VARCHAR(255) NOT NULL DEFAULT '',
  contactNameField VARCHAR(255) NOT NULL DEFAULT '',
  filterField VARCHAR(255) NOT NULL DEFAULT '',
  filterValue TEXT NOT NULL DEFAULT '',
  KEY ix_nextSend (nextSend)
);

-- a deleted campaign takes its recipients with it
CREATE TABLE pal_CampaignRecipient (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  campaignId INT NOT NULL DEFAULT 0,
  recipientName VARCHAR(255) NOT NULL DEFAULT '',
  recipientNumber VARCHAR(255) NOT NULL DEFAULT '',
  surfaceItemId INT NOT NULL DEFAULT 0,
  isIncluded TINYINT(1) NOT NULL DEFAULT 0,
  KEY ix_campaign (campaignId)
);
CREATE TRIGGER trg_Campaign_ad AFTER DELETE ON pal_Campaign FOR EACH ROW
  DELETE FROM pal_CampaignRecipient WHERE campaignId = OLD.recId;

-- 1 is the appointment reminder (SetCampaignFromEvent); "Ad Hoc" is the type of once-off messages
CREATE TABLE pal_CampaignType (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  campaignType VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_CampaignType (recId, campaignType, isActive) VALUES
  (1, 'Appointment Reminder', 1), (2, 'Ad Hoc', 1), (3, 'Newsletter', 1);

-- interval 1 is the only non-recurring one (SavePageFormValues)
CREATE TABLE pal_CampaignInterval (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  `interval` VARCHAR(255) NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0
);
INSERT INTO pal_CampaignInterval (recId, `interval`, isActive) VALUES
  (1, 'Once Off', 1), (2, 'Daily', 1), (3, 'Weekly', 1), (4, 'Monthly', 1);

-- which surface and fields hold a calendar's contacts, and the contacts picked for an event
CREATE TABLE pal_CalendarEventModule (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  calendarId INT NOT NULL DEFAULT 0,
  entityId INT NOT NULL DEFAULT 0,
  entityNameField INT NOT NULL DEFAULT 0,
  entityMobileField INT NOT NULL DEFAULT 0
);
CREATE TABLE pal_CalendarEventContact (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  calendarEventId INT NOT NULL DEFAULT 0,
  contactSurfaceItemId INT NOT NULL DEFAULT 0,
  recipientName VARCHAR(255) NOT NULL DEFAULT '',
  recipientNumber VARCHAR(255) NOT NULL DEFAULT '',
  isIncluded TINYINT(1) NOT NULL DEFAULT 0,
  KEY ix_event (calendarEventId)
);

CREATE VIEW pal_vCampaignDetail AS
SELECT c.recId, c.campaignTitle, COALESCE(t.campaignType, '') AS campaignType,
       CASE c.messageType WHEN 1 THEN 'Email' WHEN 2 THEN 'SMS' ELSE '' END AS messageType,
       COALESCE(i.`interval`, '') AS `interval`, c.nextSend, c.lastSent, c.isDraft, c.isActive,
       (SELECT COUNT(*) FROM pal_CampaignRecipient r WHERE r.campaignId = c.recId AND r.isIncluded = 1) AS recipients
FROM pal_Campaign c
LEFT JOIN pal_CampaignType t ON t.recId = c.campaignType
LEFT JOIN pal_CampaignInterval i ON i.recId = c.`interval`;

-- sent campaigns, latest first
CREATE VIEW pal_vCampaignLog AS
SELECT c.recId, c.recId AS campaignId, c.campaignTitle,
       CASE c.messageType WHEN 1 THEN 'Email' WHEN 2 THEN 'SMS' ELSE '' END AS messageType, c.lastSent,
       (SELECT COUNT(*) FROM pal_CampaignRecipient r WHERE r.campaignId = c.recId AND r.isIncluded = 1) AS recipients
FROM pal_Campaign c
WHERE c.lastSent > '1900-01-01'
ORDER BY c.lastSent DESC;

INSERT INTO pal_Template (templateTypeId, templateName, templateContent, isActive)
SELECT 3, t.n, t.c, 1 FROM (
  SELECT 'Newsletter' AS n, '<p><img src="/images/logo.png" alt="logo" /></p><h2>News</h2><p>Your news here.</p><p><a href="{WebAddress}">Visit us</a></p>' AS c
  UNION ALL SELECT 'Event Invitation', '<h2>You are invited</h2><p>Date, time and place.</p><p><a href="{WebAddress}">Reply here</a></p>'
) t
WHERE NOT EXISTS (SELECT 1 FROM pal_Template p WHERE p.templateTypeId = 3 AND p.templateName = t.n);
