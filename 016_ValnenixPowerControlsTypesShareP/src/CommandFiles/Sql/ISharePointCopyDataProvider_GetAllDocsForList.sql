-- The AllDocs rows (documents, folders, pages) directly in a folder, every column.
SELECT *
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @dirName
ORDER BY Type DESC, LeafName
