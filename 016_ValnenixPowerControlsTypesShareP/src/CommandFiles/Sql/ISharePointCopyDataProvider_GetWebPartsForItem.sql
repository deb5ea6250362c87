-- The web parts on a page (a document).
SELECT *
FROM WebParts
WHERE tp_SiteId = @siteId
  AND tp_PageUrlID = @docId
ORDER BY tp_ZoneID, tp_PartOrder
