-- The root folder of a list.
SELECT Id, DirName, LeafName, ParentId
FROM AllDocs
WHERE SiteId = @siteId
  AND Id = @rootFolderId
