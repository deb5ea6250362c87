-- The role definitions of a web.
SELECT SiteId, WebId, RoleId, Title, Description, PermMask, Hidden, RoleOrder, Type
FROM Roles
WHERE SiteId = @siteId
  AND WebId = @webId
ORDER BY RoleOrder
