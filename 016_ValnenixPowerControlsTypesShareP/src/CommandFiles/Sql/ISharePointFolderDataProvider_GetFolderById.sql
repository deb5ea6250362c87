-- The files and folders in a folder, to tell folders from items and to name the items.
SELECT Id, LeafName, Type
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
