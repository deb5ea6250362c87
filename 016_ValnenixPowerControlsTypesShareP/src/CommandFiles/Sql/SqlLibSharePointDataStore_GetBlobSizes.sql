-- The sizes of the blobs of a FILESTREAM pool table ({tableName}).
SELECT blob_size
FROM {tableName}
