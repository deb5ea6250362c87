-- The content types of a site collection; the name is the Name attribute of the definition.
SELECT ContentTypeId, Definition
FROM ContentTypes
WHERE SiteId = @siteId
