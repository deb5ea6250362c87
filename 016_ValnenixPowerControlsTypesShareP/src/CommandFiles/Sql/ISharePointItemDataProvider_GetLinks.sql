-- The links of a document or item to other documents (by its folder and file name).
SELECT DirName, LeafName, TargetDirName, TargetLeafName, FieldId, LinkNumber
FROM AllLinks
WHERE SiteId = @siteId
  AND DirName = @dirName
  AND LeafName = @leafName
ORDER BY LinkNumber
