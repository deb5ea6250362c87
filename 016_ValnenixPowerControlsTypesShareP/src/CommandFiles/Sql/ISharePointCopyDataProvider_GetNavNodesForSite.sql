-- The navigation nodes of a web, every column.
SELECT *
FROM NavNodes
WHERE SiteId = @siteId
  AND WebId = @webId
ORDER BY EidParent, RankChild
