-- The root folders of all lists, for the counts.
SELECT d.Id, d.SiteId, d.DirName, d.LeafName
FROM AllDocs d
JOIN AllLists l ON l.tp_RootFolder = d.Id
