-- The earlier versions of a document (Version: the UI version, which the 2007 item renames UIVersion).
SELECT Id, UIVersion AS Version, Level, Size, DocFlags, CheckinComment, MetaInfo, TimeCreated
FROM AllDocVersions
WHERE SiteId = @siteId
  AND Id = @docId
ORDER BY UIVersion
