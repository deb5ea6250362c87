-- The current version of every item, for the counts.
SELECT tp_SiteId, tp_ID, tp_DirName, tp_LeafName, tp_ContentType, tp_ContentTypeId
FROM AllUserData
WHERE tp_IsCurrentVersion = 1
  AND tp_RowOrdinal = 0
