-- The event receivers of a list (host type 2).
SELECT Id, Name, SiteId, WebId, HostId, HostType, ItemId, DirName, LeafName, Type, SequenceNumber, Assembly, Class, Data, Filter, Credential
FROM EventReceivers
WHERE SiteId = @siteId
  AND WebId = @webId
  AND HostId = @listId
  AND HostType = 2
ORDER BY Type, SequenceNumber
