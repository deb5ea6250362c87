-- The AllDocs row of a document, folder or item by its folder and file name, every column.
SELECT *
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @dirName
  AND LeafName = @leafName
