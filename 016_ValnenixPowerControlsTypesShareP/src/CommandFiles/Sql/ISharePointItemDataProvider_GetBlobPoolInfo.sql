-- The pools the RBS core keeps for a blob store.
SELECT pool_id, store_pool_id
FROM [mssqlrbs_resources].[rbs_internal_pools]
WHERE blob_store_id = @blobStoreId
