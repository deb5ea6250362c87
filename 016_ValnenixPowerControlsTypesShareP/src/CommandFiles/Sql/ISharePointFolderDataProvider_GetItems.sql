-- The items in a folder (current versions) with all of their rows: a list with more fields than one row holds keeps
-- the rest in rows of higher row ordinal, which the folder joins; the item walk skips those rows (no content type).
SELECT {columns}
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_DirName = @fullDirName
  AND tp_IsCurrentVersion = 1
ORDER BY tp_ID, tp_RowOrdinal
