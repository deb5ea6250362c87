-- The site masters (2016 and later), which are not browsed.
SELECT SiteId
FROM SiteMasters
