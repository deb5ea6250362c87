-- The sub-sites of a web.
SELECT Id, SiteId, Title, FullUrl, WebTemplate, ParentWebId, Language, ProvisionConfig, ProductVersion
FROM Webs
WHERE SiteId = @siteId
  AND ParentWebId = @webId
ORDER BY FullUrl
