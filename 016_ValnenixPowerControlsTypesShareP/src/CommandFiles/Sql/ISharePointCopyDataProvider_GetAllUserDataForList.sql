-- Every row of a list's items (all versions and row ordinals).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
ORDER BY tp_ID, tp_UIVersion, tp_RowOrdinal
