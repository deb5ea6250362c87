-- One user of a site collection.
SELECT tp_ID, tp_Login, tp_Title, tp_SystemID, tp_Email, tp_Flags, tp_DomainGroup, tp_Deleted
FROM UserInfo
WHERE tp_SiteID = @siteId
  AND tp_ID = @userId
