-- The web parts on the pages of a list (its views and forms).
SELECT *
FROM WebParts
WHERE tp_SiteId = @siteId
  AND tp_ListId = @listId
ORDER BY tp_PageUrlID, tp_ZoneID, tp_PartOrder
