-- The number of lists of a web that are not hidden (list flag 0x100).
SELECT COUNT(*)
FROM AllLists
WHERE tp_WebId = @webId
  AND (tp_Flags & 256) = 0
