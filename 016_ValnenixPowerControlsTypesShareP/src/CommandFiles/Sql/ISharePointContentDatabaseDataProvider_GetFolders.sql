-- The folders in lists, apart from the lists' root folders, for the counts.
SELECT Id, SiteId, DirName, LeafName, ParentId
FROM AllDocs
WHERE Type = 1
  AND ListId IS NOT NULL
  AND Id NOT IN (SELECT tp_RootFolder FROM AllLists)
