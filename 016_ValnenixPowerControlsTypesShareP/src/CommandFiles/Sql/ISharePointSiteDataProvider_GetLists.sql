-- The lists of a web that are not hidden (list flag 0x100).
SELECT tp_ID, tp_Title, tp_RootFolder, tp_ServerTemplate, tp_Flags
FROM AllLists
WHERE tp_WebId = @webId
  AND (tp_Flags & 256) = 0
ORDER BY tp_Title
