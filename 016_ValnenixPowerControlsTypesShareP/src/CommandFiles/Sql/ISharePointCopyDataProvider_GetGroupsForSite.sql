-- The SharePoint groups of a site collection.
SELECT ID, Title, Description, Owner, OwnerIsUser, RequestEmail, Flags
FROM Groups
WHERE SiteId = @siteId
ORDER BY ID
