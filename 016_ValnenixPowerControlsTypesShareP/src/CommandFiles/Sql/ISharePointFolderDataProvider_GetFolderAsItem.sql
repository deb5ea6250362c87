-- A folder's own item (current version).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_DirName = @dirName
  AND tp_LeafName = @leafName
  AND tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
