-- The earlier versions of a document.
SELECT Id, UIVersion, Level, Size, DocFlags, CheckinComment, MetaInfo, TimeCreated
FROM AllDocVersions
WHERE SiteId = @siteId
  AND Id = @docId
ORDER BY UIVersion
