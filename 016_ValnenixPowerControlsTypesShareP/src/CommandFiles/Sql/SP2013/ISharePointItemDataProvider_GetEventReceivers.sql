-- The event receivers of a document or item (the host is its id); from 2013 on with the URL of a remote receiver.
SELECT Id, Name, SiteId, WebId, HostId, HostType, ItemId, DirName, LeafName, Type, SequenceNumber, Assembly, Class, Data, Filter, Credential,
       Synchronization, SolutionId, RemoteUrl
FROM EventReceivers
WHERE SiteId = @siteId
  AND WebId = @webId
  AND HostId = @docId
ORDER BY Type, SequenceNumber
