-- The number of versions of an item.
SELECT COUNT(*)
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_RowOrdinal = 0
