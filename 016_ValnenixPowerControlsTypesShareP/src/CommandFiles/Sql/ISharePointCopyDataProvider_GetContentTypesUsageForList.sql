-- The content types a list uses (Class 1: used by the list, 0: by a field).
SELECT ContentTypeId, Class, WebId, ListId
FROM ContentTypeUsage
WHERE SiteId = @siteId
  AND WebId = @webId
  AND ListId = @listId
