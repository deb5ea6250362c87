-- The definitions of the content types (class 1) or site columns (class 0) of a site collection.
SELECT ContentTypeId, Scope, Definition
FROM ContentTypes
WHERE SiteId = @siteId
  AND Class = @contentTypeClass
