-- The lengths of the blobs of a blob store.
SELECT length
FROM [mssqlrbs_resources].[rbs_internal_blobs]
WHERE blob_store_id = @blobStoreId
