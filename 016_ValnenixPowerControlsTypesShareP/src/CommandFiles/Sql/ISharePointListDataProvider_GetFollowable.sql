-- Whether a list can be followed (2013 and later).
SELECT Followable
FROM AllListsPlus
WHERE SiteId = @siteId
  AND ListId = @listId
