-- The versions of an item (its first row each).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @itemId
  AND tp_RowOrdinal = 0
ORDER BY tp_UIVersion
