-- The AllDocs row of an item.
SELECT Id, SiteId, DirName, LeafName, ParentId, Type, DocFlags, SetupPath
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND Id = @docId
