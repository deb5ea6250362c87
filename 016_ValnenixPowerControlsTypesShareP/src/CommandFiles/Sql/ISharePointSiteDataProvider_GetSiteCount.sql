-- The number of sub-sites of a web.
SELECT COUNT(*)
FROM Webs
WHERE SiteId = @siteId
  AND ParentWebId = @webId
