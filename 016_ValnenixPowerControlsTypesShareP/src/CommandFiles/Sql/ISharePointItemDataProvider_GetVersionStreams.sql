-- The streams of a document or attachment: whole (Type 0) or pieces of a shredded one, each inline (Content) or the id
-- of its blob in a remote blob store (RbsId).
SELECT BSN, Type, Size, Content, RbsId
FROM DocStreams
WHERE SiteId = @siteId
  AND DocId = @docId
  AND Partition = @partition
