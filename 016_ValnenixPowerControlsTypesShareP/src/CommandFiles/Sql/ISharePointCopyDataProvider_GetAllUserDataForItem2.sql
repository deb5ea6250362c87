-- The current version of an item or folder, with all of its rows; GetAllUserDataForItem (ForFolder) has the earlier ones.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 1
ORDER BY tp_RowOrdinal
