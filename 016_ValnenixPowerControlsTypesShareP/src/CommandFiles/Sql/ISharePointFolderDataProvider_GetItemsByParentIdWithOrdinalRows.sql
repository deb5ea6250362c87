-- The items in a folder (current versions) with all of their rows (row ordinals).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ParentId = @parentId
  AND tp_IsCurrentVersion = 1
ORDER BY tp_ID, tp_RowOrdinal
