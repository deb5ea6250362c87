-- The meeting series list (template 200) of a web, when the web is a meeting workspace.
SELECT tp_ID
FROM AllLists
WHERE tp_WebId = @webId
  AND tp_ServerTemplate = 200
