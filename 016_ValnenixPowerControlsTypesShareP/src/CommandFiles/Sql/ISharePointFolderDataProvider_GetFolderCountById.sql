-- The number of folders in a folder (the folder's id is docId).
SELECT COUNT(*) AS FolderChildCount
FROM AllDocs
WHERE SiteId = @siteId
  AND ParentId = @docId
  AND Type = 1
