-- The features activated on a web (WebId empty: on the site collection).
SELECT SiteId, WebId, FeatureId, TimeActivated, Flags, Properties
FROM Features
WHERE SiteId = @siteId
  AND WebId = @webId
ORDER BY TimeActivated
