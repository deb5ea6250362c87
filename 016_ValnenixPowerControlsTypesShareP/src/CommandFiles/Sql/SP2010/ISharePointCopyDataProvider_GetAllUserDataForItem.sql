-- The earlier versions of an item, with all of their rows; GetAllUserDataForItem2 has the current one.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @itemId
  AND tp_IsCurrentVersion = 0
ORDER BY tp_UIVersion, tp_RowOrdinal
