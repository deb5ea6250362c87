-- The field definitions (tp_Fields) of a list.
SELECT tp_Fields
FROM AllLists
WHERE tp_WebId = @webId
  AND tp_ID = @listId
