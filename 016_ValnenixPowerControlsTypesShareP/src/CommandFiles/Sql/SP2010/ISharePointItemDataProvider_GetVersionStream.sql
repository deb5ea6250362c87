-- The content of a version of a document or attachment, by its internal version: inline (Content), or the id of its
-- blob in a remote blob store (RbsId).
SELECT Content, RbsId, Size
FROM AllDocStreams
WHERE SiteId = @siteId
  AND Id = @docId
  AND InternalVersion = @version
