-- The root web of a site collection.
SELECT Id, SiteId, FullUrl, Title, WebTemplate
FROM Webs
WHERE SiteId = @siteId
  AND ParentWebId IS NULL
