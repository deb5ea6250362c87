-- The comments on a document (2019 and later).
SELECT Id, Text, ParentId, UserId, Created, UIVersion, ModifiedBy, ModifiedDate, Location
FROM DocComments
WHERE SiteId = @siteId
  AND DocId = @docId
ORDER BY Id
