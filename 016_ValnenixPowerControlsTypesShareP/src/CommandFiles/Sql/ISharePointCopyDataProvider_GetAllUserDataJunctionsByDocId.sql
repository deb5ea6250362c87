-- The values of a multi-value lookup or user field of an item version (tp_Id: the looked-up item or user).
SELECT tp_FieldId, tp_Ordinal, tp_Id
FROM AllUserDataJunctions
WHERE tp_SiteId = @siteId
  AND tp_DocId = @docId
  AND tp_FieldId = @fieldId
  AND tp_UIVersion = @uiVersion
ORDER BY tp_Ordinal
