-- A content type of a site collection by its class and id.
SELECT SiteId, Class, Scope, ContentTypeId, Version, Definition
FROM ContentTypes
WHERE SiteId = @siteId
  AND Class = @contentTypeClass
  AND ContentTypeId = @contentTypeId
