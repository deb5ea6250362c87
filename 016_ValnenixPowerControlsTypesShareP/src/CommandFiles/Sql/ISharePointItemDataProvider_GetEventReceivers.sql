-- The event receivers of a document or item (the host is its id).
SELECT Id, Name, SiteId, WebId, HostId, HostType, ItemId, DirName, LeafName, Type, SequenceNumber, Assembly, Class, Data, Filter, Credential
FROM EventReceivers
WHERE SiteId = @siteId
  AND WebId = @webId
  AND HostId = @docId
ORDER BY Type, SequenceNumber
