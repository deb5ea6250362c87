-- The AllDocs row of an item by its folder and file name.
SELECT Id, SiteId, DirName, LeafName, ParentId, Type, DocFlags, SetupPath
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @dirName
  AND LeafName = @leafName
