-- The current version of an item (its first row); GetAllUserDataForItem has the earlier ones.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
