-- The items in a folder (current versions).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ParentId = @parentId
  AND tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
ORDER BY tp_ID
