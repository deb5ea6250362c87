-- The earlier versions of a folder (as an item), with all of their rows; GetAllUserDataForFolder2 has the current one.
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
  AND tp_IsCurrentVersion = 0
ORDER BY tp_UIVersion, tp_RowOrdinal
