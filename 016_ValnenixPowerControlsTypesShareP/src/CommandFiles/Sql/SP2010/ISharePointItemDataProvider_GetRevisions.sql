-- The earlier versions of an item, oldest first (GetRevisions2 adds the current version); with all of their rows
-- when the list has row ordinals.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 0
  AND (@hasOrdinalRows = 1 OR tp_RowOrdinal = 0)
ORDER BY tp_UIVersion, tp_RowOrdinal
