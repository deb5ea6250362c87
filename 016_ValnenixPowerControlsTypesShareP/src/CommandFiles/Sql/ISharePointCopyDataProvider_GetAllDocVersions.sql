-- The earlier versions of a document (Version: the UI version).
SELECT Id, UIVersion AS Version, Level, Size, DocFlags, CheckinComment, MetaInfo, TimeCreated
FROM AllDocVersions
WHERE SiteId = @siteId
  AND Id = @docId
ORDER BY UIVersion
