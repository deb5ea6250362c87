-- The content of an earlier version of a document, by its UI version (512 = 1.0).
SELECT s.Content, v.Size
FROM AllDocVersions v
JOIN AllDocStreams s ON s.SiteId = v.SiteId AND s.Id = v.Id AND s.InternalVersion = v.InternalVersion
WHERE v.SiteId = @siteId
  AND v.Id = @docId
  AND v.UIVersion = @version
