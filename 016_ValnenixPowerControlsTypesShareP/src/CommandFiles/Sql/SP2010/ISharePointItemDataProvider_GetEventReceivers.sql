-- The event receivers of a document or item (the host is its id); from 2010 on with their synchronization and solution.
SELECT Id, Name, SiteId, WebId, HostId, HostType, ItemId, DirName, LeafName, Type, SequenceNumber, Assembly, Class, Data, Filter, Credential,
       Synchronization, SolutionId
FROM EventReceivers
WHERE SiteId = @siteId
  AND WebId = @webId
  AND HostId = @docId
ORDER BY Type, SequenceNumber
