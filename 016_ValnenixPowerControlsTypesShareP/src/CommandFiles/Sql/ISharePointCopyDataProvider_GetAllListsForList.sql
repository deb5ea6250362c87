-- The AllLists row of a list, every column.
SELECT *
FROM AllLists
WHERE tp_WebId = @webId
  AND tp_ID = @listId
