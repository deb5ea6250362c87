-- The user resources (titles, descriptions in other languages) of a web or of a list (2010 and later).
SELECT ResourceName, BitType, LCID, BitDirty, NvarcharVal, NtextVal
FROM Resources
WHERE SiteId = @siteId
  AND WebId = @webId
  AND ListId = @listId
ORDER BY ResourceName, LCID
