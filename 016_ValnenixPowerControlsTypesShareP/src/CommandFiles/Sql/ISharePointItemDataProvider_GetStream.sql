-- The content of the current version of a document or attachment at a level.
SELECT s.Content, d.Size
FROM AllDocs d
JOIN AllDocStreams s ON s.SiteId = d.SiteId AND s.Id = d.Id AND s.InternalVersion = d.InternalVersion
WHERE d.SiteId = @siteId
  AND d.ParentId = @parentId
  AND d.Id = @docId
  AND d.Level = @level
