-- The content types (class 1) or site columns (class 0) defined on a web (Scope: the web's URL).
SELECT SiteId, Class, Scope, ContentTypeId, Version, NextChildByte, ResourceDir, Definition
FROM ContentTypes
WHERE SiteId = @siteId
  AND Class = @contentTypeClass
  AND Scope = @fullDirName
