-- The role assignments of a site collection: which principal has which role in a scope.
SELECT SiteId, ScopeId, RoleId, PrincipalId
FROM RoleAssignment
WHERE SiteId = @siteId
