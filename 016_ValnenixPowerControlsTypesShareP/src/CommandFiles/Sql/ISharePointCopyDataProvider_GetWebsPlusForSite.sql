-- What 2010 and later keep of a web besides Webs: its alternate languages.
SELECT Id, AlternateMUICultures, OverwriteMUICultures
FROM WebsPlus
WHERE SiteId = @siteId
  AND Id = @webId
