-- The current version of every item, for the counts; folder and file name from the item's AllDocs row
-- (AllUserData has no tp_DirName, tp_LeafName or tp_ContentType from 2010 on).
SELECT u.tp_SiteId, u.tp_ID, d.DirName AS tp_DirName, d.LeafName AS tp_LeafName, NULL AS tp_ContentType, u.tp_ContentTypeId
FROM AllUserData u
JOIN AllDocs d ON d.Id = u.tp_DocId
WHERE u.tp_IsCurrentVersion = 1
  AND u.tp_RowOrdinal = 0
