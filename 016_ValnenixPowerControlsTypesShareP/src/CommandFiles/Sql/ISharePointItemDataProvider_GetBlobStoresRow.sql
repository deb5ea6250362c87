-- A remote blob store of the database (all of them for -1): its provider, location and core configuration.
SELECT blob_store_id, blob_store_name, blob_store_type, blob_store_location, core_config
FROM [mssqlrbs_resources].[rbs_internal_blob_stores]
WHERE @blobStoreId = -1
   OR blob_store_id = @blobStoreId
ORDER BY blob_store_id
