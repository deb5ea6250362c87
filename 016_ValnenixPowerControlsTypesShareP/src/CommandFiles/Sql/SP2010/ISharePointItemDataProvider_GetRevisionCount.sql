-- The number of earlier versions of an item (GetRevisionCount2 counts the current one).
SELECT COUNT(*)
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 0
  AND tp_RowOrdinal = 0
