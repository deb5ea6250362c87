-- The Webs row of a web, every column.
SELECT *
FROM Webs
WHERE SiteId = @siteId
  AND Id = @webId
