-- A blob of a remote blob store: its id and pool in the store, and its length.
SELECT store_blob_id, blob_store_id, store_pool_id, length
FROM [mssqlrbs_resources].[rbs_internal_blobs]
WHERE blob_id = @storeBlobId
  AND blob_store_id = @blobStoreId
