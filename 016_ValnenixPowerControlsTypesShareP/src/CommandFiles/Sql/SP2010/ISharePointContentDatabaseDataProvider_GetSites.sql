-- The root webs of the site collections.
SELECT Id, SiteId, Title, FullUrl, WebTemplate, ParentWebId, Language, ProvisionConfig, ProductVersion, UIVersion
FROM Webs
WHERE ParentWebId IS NULL
ORDER BY FullUrl
