-- The property bag of a web: the MetaInfo of the web's own AllDocs row (type 2).
SELECT Id, MetaInfo
FROM AllDocs
WHERE SiteId = @siteId
  AND WebId = @webId
  AND Type = 2
