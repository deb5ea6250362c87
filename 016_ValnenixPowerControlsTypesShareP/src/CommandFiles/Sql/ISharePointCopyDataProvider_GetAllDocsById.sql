-- The AllDocs row of a document, folder or item by its id, every column.
SELECT *
FROM AllDocs
WHERE SiteId = @siteId
  AND Id = @docId
