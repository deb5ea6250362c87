-- The folders in a folder.
SELECT Id, DirName, LeafName
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND Type = 1
ORDER BY LeafName
