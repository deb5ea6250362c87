-- The attachments of a list item: the files in its attachment folder (<list>/Attachments/<item id>), with the
-- internal version their content is kept under.
SELECT Id, SiteId, DirName, LeafName, Size, Level, ParentId, InternalVersion, TimeCreated, TimeLastModified
FROM AllDocs
WHERE SiteId = @siteId
  AND DirName = @attachmentUrl
  AND Type = 0
ORDER BY LeafName
