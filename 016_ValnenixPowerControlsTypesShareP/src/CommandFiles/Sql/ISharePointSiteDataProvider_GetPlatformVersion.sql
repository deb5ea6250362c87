-- The platform version (compatibility level, e.g. 15) of a site collection (2013 and later).
SELECT PlatformVersion
FROM Sites
WHERE Id = @siteId
