-- The navigation nodes (quick launch, top bar) that point at a document or folder.
SELECT SiteId, WebId, Eid, EidParent, Name, Url
FROM NavNodes
WHERE DocId = @docId
