-- The number of folders in a folder.
SELECT COUNT(*) AS FolderChildCount
FROM AllDocs f
JOIN AllDocs c ON c.ParentId = f.Id
WHERE f.SiteId = @siteId
  AND f.DirName = @dirName
  AND f.LeafName = @leafName
  AND c.Type = 1
