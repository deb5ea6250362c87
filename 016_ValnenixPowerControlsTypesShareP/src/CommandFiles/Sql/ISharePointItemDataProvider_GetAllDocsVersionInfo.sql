-- Size and internal version of a version of a document, by its UI version: the current one (AllDocs) or an earlier
-- one (AllDocVersions).
SELECT Size, InternalVersion
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND Id = @docId
  AND UIVersion = @version
UNION ALL
SELECT Size, InternalVersion
FROM AllDocVersions
WHERE SiteId = @siteId
  AND Id = @docId
  AND UIVersion = @version
