-- The workflow associations of a list.
SELECT *
FROM WorkflowAssociation
WHERE SiteId = @siteId
  AND WebId = @webId
  AND ListId = @listId
