-- The versions of a folder (as an item), with all of their rows (a list with more fields than one row holds has rows of higher row ordinal).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_ID = @id
ORDER BY tp_UIVersion, tp_RowOrdinal
