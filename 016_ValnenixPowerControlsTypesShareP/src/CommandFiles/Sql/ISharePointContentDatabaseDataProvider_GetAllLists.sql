-- Every list of the database, for the counts.
SELECT tp_ID, tp_WebId, tp_RootFolder
FROM AllLists
