-- What 2010 and later keep of a list besides AllLists: its resources, external data source and validation.
SELECT TitleResource, DescriptionResource, DataSource, EntityId, ValidationFormula, ValidationMessage
FROM AllListsPlus
WHERE SiteId = @siteId
  AND ListId = @listId
