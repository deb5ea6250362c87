-- A web part by its id.
SELECT *
FROM WebParts
WHERE tp_SiteId = @siteId
  AND tp_ID = @webPartId
