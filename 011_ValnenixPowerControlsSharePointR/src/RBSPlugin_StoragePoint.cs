/*
 * Sizes and reads blobs in a remote blob store that is reached over HTTP. The size is the sum of
 * rows returned by the database provider, and the sum stops if the operation is cancelled. Reading
 * a blob needs the configurator built by PopulateConfigurationControls. Its URL, credentials,
 * cookies and temp path drive a download into a file, and that file is returned wrapped in a
 * FileStreamDataReader. IsConfigured is true only once that configurator exists and reports a
 * validated connection.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Forms;
using Valnenix.Controls;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using System.Xml.Linq;
using System.Diagnostics;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStoragePoint
{
	public class RBSPlugin_StoragePoint : IRBSPlugin, IRBSConfigurator, IRBSProvider
	{
		public string UniqueName
		{
			get { return RBSStoragePoint_Configurator.ProviderName; }
		}

		public ulong CalculateBlobStoreSize(IRBSDatabaseDataProvider dbProvider)
		{
			var functionName = "RBSPlugin_StoragePoint.CalculateBlobStoreSize";
			Logger.MethodStart(functionName, dbProvider.DBName);
			try
			{
				ulong ret = 0;
				// Each row carries one Int64 size in column 0. An empty reader yields 0.
				using (IDataReader reader = dbProvider.GetBlobSizesFromRbsInternalBlobs((int)dbProvider.BlobStoreId))
				{
					while (reader.Read())
					{
						// Checking for cancel here because of possible long iteration on large rbs container
						if (((ISupportAsyncOperationInfo) dbProvider).AsyncOperationInfo != null && ((ISupportAsyncOperationInfo) dbProvider).AsyncOperationInfo.Canceled)
						{
							// A cancel returns 0, not the partial sum, so callers see the same
							// result as for an empty store.
							return 0;
						}
						ret += (ulong) reader.GetInt64(0);
					}
				}

				return ret;
			}
			finally
			{
				Logger.MethodEnd(functionName);
			}
		}

		public ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, IRBSPoolsReaderProvider provider)
		{
			// The pools provider is not used, so the result is the same as CalculateBlobStoreSize.
			return CalculateBlobStoreSize(dbProvider);
		}

		public void SetCoreConfiguration(XDocument coreConfiguration, int blobStoreId)
		{
		}

		public bool DuplicateProvidersNeeded
		{
			get { return false; }
		}

		/// <summary>
		/// Stays null until PopulateConfigurationControls runs. GetDataReader and
		/// ConfiguratorClosing dereference it.
		/// </summary>
		RBSStoragePoint_Configurator myConfigurator = null;

		public Control PopulateConfigurationControls(IRBSConfiguratorInfo configuratorInfo)
		{
			// The previous configurator, null on the first call, is passed into the new one.
			myConfigurator = new RBSStoragePoint_Configurator(configuratorInfo, myConfigurator);
			return myConfigurator.InitialFocusedControl;
		}

		public void ConfiguratorClosing(bool accepted)
		{
			if (accepted)
			{
				myConfigurator.ConfiguratorClosing();
			}
		}

		public IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, byte[] storePoolId, string outputFilename, out int streamColumn, out bool wroteToFile)
		{
			var functionName = "RBSPlugin_StoragePoint.GetDataReader";
			Logger.MethodStart(functionName, databaseDataProvider.DBName);

			wroteToFile = false;
			using (new WaitCursor())
				{
					// The blob id is Base64-encoded and then URL-encoded so that '+', '/' and '='
					// survive in the query. For example, bytes FB FF give "+/8=", which becomes
					// "%2b%2f8%3d".
					string serviceUrl = myConfigurator.CurrentURL + "/_layouts/StoragePoint/proxy.ashx?op=getstream&ref=" + HttpUtility.UrlEncode(Convert.ToBase64String(databaseDataProvider.StoreBlobId));
					try
					{
						streamColumn = 0;
						HttpWebRequest request = (HttpWebRequest) WebRequest.Create(serviceUrl);
						request.Credentials = myConfigurator.CreateCredentialCache();
						if (myConfigurator.UseFormsCredentials)
						{
							request.CookieContainer = myConfigurator.GetFormsAuthCookies();
						}

						// A random name in the configurator's temp path is used unless the caller
						// supplied a non-blank output filename.
						string filename = Path.Combine(myConfigurator.TempPath, Path.GetRandomFileName());
						if (!string.IsNullOrWhiteSpace(outputFilename))
						{
							filename = outputFilename;
						}

						string directory = Path.GetDirectoryName(filename);
						if (!Directory.Exists(directory))
						{
							Directory.CreateDirectory(directory);
						}

						// if no outputFilename is set, then we must first write the stream to a temorary file -- because SQL Server will lock up for any streaming data reader method.
						using (Stream stream = request.GetResponse().GetResponseStream())
						{
							// The response is copied in 64 KB chunks until Read returns 0, so the
							// whole blob is on disk before the reader is built.
							byte[] buffer = new byte[65536];
							using (var fstr = new FileStream(filename, FileMode.Create, FileAccess.Write))
							{
								int read = 0;
								while ((read = stream.Read(buffer, 0, 65536)) > 0)
								{
									fstr.Write(buffer, 0, read);
								}
							}
						}

						bool usedOutputFile = !string.IsNullOrWhiteSpace(outputFilename);
						wroteToFile = usedOutputFile;
						// The second argument is true only for the temporary file. wroteToFile is
						// true only when the caller's path was used.
						return new FileStreamDataReader(filename, !usedOutputFile);
					}
					catch (Exception ex)
					{
						// Any failure, from the request, file or directory, is logged with the hex
						// blob id and rethrown as ERBSIOError.
						Logger.Write(String.Format("{0} - Blob not found: store_blob_id: '{1}' service Url: '{2}' error details: '{3}'", functionName, ConvertByteArrayToString(databaseDataProvider.StoreBlobId), serviceUrl, ex.Message), TraceLevel.Error);
						throw new ERBSIOError(ConvertByteArrayToString(databaseDataProvider.StoreBlobId), ex.Message);
					}
					finally
					{
						Logger.MethodEnd(functionName);
					}
				}
		}

		public bool IsConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator)
		{
			return myConfigurator != null && myConfigurator.ConnectionValidated;
		}

		public string ProviderName
		{
			get { return RBSStoragePoint_Configurator.ProviderNameFriendly; }
		}

		static string ConvertByteArrayToString(byte[] bytes)
		{
			if (bytes == null)
			{
				return null;
			}

			string ret = BitConverter.ToString(bytes).ToUpper(); // Hexidecimal Dash-seperated string
			ret = string.Format("0x{0}", ret.Replace("-", "")); // Remove Dash characters, Add "0x" prefix
			return ret;
		}
	}
}
