-- The files and folders in a folder, to tell folders from items.
SELECT DirName, LeafName, Type
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @dirName
