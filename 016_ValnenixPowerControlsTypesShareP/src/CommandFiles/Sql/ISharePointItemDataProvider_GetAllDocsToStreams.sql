-- The streams of a version of a document or attachment (history version 0: the current one) at a level.
SELECT BSN, StreamId
FROM DocsToStreams
WHERE SiteId = @siteId
  AND DocId = @docId
  AND HistVersion = @histVersion
  AND Level = @level
  AND Partition = @partition
