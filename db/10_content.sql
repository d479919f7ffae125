-- Content blocks (content.ascx) and the content templates (pal_Template rows of type 2; the table is made by 00_core.sql).
DROP TABLE IF EXISTS pal_Content;
CREATE TABLE pal_Content (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  title VARCHAR(255) NOT NULL DEFAULT '',
  contentHTML TEXT NOT NULL DEFAULT '',
  isActive TINYINT(1) NOT NULL DEFAULT 0,
  sequence INT NOT NULL DEFAULT 0
);

INSERT INTO pal_Template (templateTypeId, templateName, templateContent, isActive)
SELECT 2, t.n, t.c, 1 FROM (
  SELECT 'Heading and Text' AS n, '<h2>Heading</h2><p>Your text here.</p>' AS c
  UNION ALL SELECT 'Two Columns', '<div class="row"><div class="col-md-6"><p>Left column.</p></div><div class="col-md-6"><p>Right column.</p></div></div>'
) t
WHERE NOT EXISTS (SELECT 1 FROM pal_Template p WHERE p.templateTypeId = 2 AND p.templateName = t.n);
