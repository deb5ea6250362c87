-- The users and domain groups of a site collection.
SELECT tp_ID, tp_SystemID, tp_Title, tp_Login, tp_Email, tp_MobilePhone, tp_Flags, tp_DomainGroup, tp_Deleted, tp_SiteAdmin
FROM UserInfo
WHERE tp_SiteID = @siteId
ORDER BY tp_ID
