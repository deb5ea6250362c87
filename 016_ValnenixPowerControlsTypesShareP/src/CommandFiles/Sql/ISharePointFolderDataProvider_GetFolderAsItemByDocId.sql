-- A folder's own item (current version).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ParentId = @parentId
  AND tp_DocId = @docId
  AND tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
