-- The folders in a folder.
SELECT Id, DirName, LeafName
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @fullDirName
  AND Type = 1
ORDER BY LeafName
