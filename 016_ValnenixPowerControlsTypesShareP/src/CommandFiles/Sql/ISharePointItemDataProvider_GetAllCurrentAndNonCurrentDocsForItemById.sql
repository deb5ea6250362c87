-- The UI versions of a document kept in AllDocs (its current and other levels).
SELECT Id, UIVersion, Level, IsCurrentVersion
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND Id = @docId
