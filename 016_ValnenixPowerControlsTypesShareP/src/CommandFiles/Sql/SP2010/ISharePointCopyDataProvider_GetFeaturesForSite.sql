-- The features activated on a web (WebId empty: on the site collection); from 2010 on with their version.
SELECT SiteId, WebId, FeatureId, TimeActivated, Flags, Properties, Version
FROM Features
WHERE SiteId = @siteId
  AND WebId = @webId
ORDER BY TimeActivated
