-- A blob of the FILESTREAM blob store, in the table of its pool ({tableName}): its FILESTREAM file, or its content
-- kept inline.
SELECT blob_data_filestream, blob_data_inline
FROM {tableName}
WHERE blob_id = @storeBlobId
