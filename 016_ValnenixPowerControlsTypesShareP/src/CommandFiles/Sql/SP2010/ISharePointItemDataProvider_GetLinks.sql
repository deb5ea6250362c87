-- The links of a document or item to other documents (from 2010 on by its parent folder and id).
SELECT ParentId, DocId, TargetDirName, TargetLeafName, FieldId, LinkNumber
FROM AllLinks
WHERE SiteId = @siteId
  AND ParentId = @parentId
  AND DocId = @docId
ORDER BY LinkNumber
