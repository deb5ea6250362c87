-- The pools the RBS core keeps (those of the FILESTREAM blob stores).
SELECT pool_id, blob_store_id, store_pool_id
FROM [mssqlrbs_resources].[rbs_internal_pools]
