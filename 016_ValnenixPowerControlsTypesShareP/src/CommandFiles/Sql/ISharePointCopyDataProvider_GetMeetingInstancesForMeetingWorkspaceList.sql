-- The meeting instances of a meeting series list (the instance ids of its current items).
SELECT DISTINCT tp_InstanceID
FROM AllUserData
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
  AND tp_IsCurrentVersion = 1
  AND tp_InstanceID IS NOT NULL
ORDER BY tp_InstanceID
