-- The attachments of a list item: the files in its attachment folder (<list>/Attachments/<item id>).
SELECT Id, SiteId, DirName, LeafName, Size, Level, ParentId, TimeCreated, TimeLastModified
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @attachmentUrl
  AND Type = 0
ORDER BY LeafName
