-- The AllDocs rows of a web (its own row, folders, pages, documents and items), every column.
SELECT *
FROM AllDocs
WHERE SiteId = @siteId
  AND WebId = @webId
ORDER BY DirName, LeafName
