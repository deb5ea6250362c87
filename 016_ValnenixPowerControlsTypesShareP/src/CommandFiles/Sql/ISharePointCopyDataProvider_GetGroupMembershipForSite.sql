-- The members of the SharePoint groups of a site collection.
SELECT SiteId, GroupId, MemberId
FROM GroupMembership
WHERE SiteId = @siteId
ORDER BY GroupId, MemberId
