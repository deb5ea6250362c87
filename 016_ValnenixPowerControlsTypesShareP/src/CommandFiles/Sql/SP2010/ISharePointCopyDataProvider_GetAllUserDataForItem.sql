-- The earlier versions of an item (its first row each); GetAllUserDataForItem2 has the current one.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @itemId
  AND tp_IsCurrentVersion = 0
  AND tp_RowOrdinal = 0
ORDER BY tp_UIVersion
