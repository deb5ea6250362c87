-- The site collections in the site recycle bin (2010 SP1 and later).
SELECT SiteId
FROM SiteDeletion
