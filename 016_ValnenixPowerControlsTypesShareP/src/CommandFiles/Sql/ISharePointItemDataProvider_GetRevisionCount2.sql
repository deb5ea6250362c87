-- The number of current versions of an item (GetRevisionCount counts the earlier ones).
SELECT COUNT(*)
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
