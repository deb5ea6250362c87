-- The permission scopes of a site collection (a web, list, folder or item with permissions of its own).
SELECT SiteId, ScopeId, RoleDefWebId, WebId, ScopeUrl, AnonymousPermMask
FROM Perms
WHERE SiteId = @siteId
