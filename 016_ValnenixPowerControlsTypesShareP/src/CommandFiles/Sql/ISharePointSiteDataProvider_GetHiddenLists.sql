-- The hidden lists of a web (list flag 0x100).
SELECT tp_ID, tp_Title, tp_RootFolder, tp_ServerTemplate, tp_Flags, tp_Created
FROM AllLists
WHERE tp_WebId = @webId
  AND (tp_Flags & 256) <> 0
