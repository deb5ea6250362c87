-- The current version of an item (GetRevisions has the earlier ones); with all of its rows when the list has
-- row ordinals.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 1
  AND (@hasOrdinalRows = 1 OR tp_RowOrdinal = 0)
ORDER BY tp_UIVersion, tp_RowOrdinal
