-- The AllDocs row of a document, folder or item by its parent folder and id, every column.
SELECT *
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND Id = @docId
