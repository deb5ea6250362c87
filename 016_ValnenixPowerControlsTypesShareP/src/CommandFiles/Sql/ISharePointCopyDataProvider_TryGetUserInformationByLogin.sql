-- A user of a site collection by login.
SELECT tp_ID, tp_SystemID, tp_Title, tp_Login, tp_Email, tp_MobilePhone, tp_Flags, tp_DomainGroup, tp_Deleted
FROM UserInfo
WHERE tp_SiteID = @siteId
  AND tp_Login = @login
