// content <file> [FILESTREAM container folder] [configure]: opens a content database, with the folder of its FILESTREAM
// container when given (the container's filestream.hdr joins the database's files), prints the size on disk of its
// remote blob stores and, with "configure", configures them through the plug-ins' settings dialogs (a display is
// needed; this program's licence helper refuses every licence, so no store that asks for one is configured). Then it
// prints the content of every document of the sites' lists, of its earlier versions and of the list items'
// attachments, or why it cannot be read. The blob-store plug-ins are found beside the program.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

static class ContentCommand
{
    public static int Run(string[] args)
    {
        using (SharePointDataStore store = Open(args[1], args.Length > 2 && args[2] != "configure" ? args[2] : null))
        {
            if (store == null)
                return 1;
            if (store.HasRbsProviders)
            {
                if (args.Last() == "configure")
                    Console.WriteLine("Configuring the blob stores: {0}", store.ConfigureRBSProviders(new LicenceRefusingHelper()));
                Console.WriteLine("Remote blobs on disk: {0} bytes", store.GetProperties(DataStoreProperties.All).GetValue("TotalFileStreamFileSize"));
            }
            foreach (IPowerControlsObject database in store.GetChildren(PowerControlsObjectTypes.Content))
                foreach (IPowerControlsObject site in database.GetChildren(PowerControlsObjectTypes.Site))
                    PrintSite((SharePointSite)site);
        }
        return 0;
    }

    /// <summary>Opens a content database file, with the folder of its FILESTREAM container if given; null when it cannot.</summary>
    internal static SharePointDataStore Open(string file, string fileStreamContainer)
    {
        var builder = new SPSqlLibConnectionStringBuilder();
        builder.AddBackupFiles(fileStreamContainer == null ? new[] { file } : new[] { file, Path.Combine(fileStreamContainer, "filestream.hdr") });
        try
        {
            var store = (SharePointDataStore)new SharePointDataStoreFactory().Open(builder, null);
            store.Key = string.Empty;
            return store;
        }
        catch (Exception ex) when (ex is DbException || ex is NotSupportedException)
        {
            Console.Error.WriteLine("Cannot open {0}: {1}", file, ex.Message);
            return null;
        }
    }

    private static void PrintSite(SharePointSite site)
    {
        foreach (SharePointList list in site.GetChildren(PowerControlsObjectTypes.List))
            PrintFolder(list, list.DisplayName);
        foreach (SharePointSite subSite in site.GetChildren(PowerControlsObjectTypes.Site))
            PrintSite(subSite);
    }

    private static void PrintFolder(IPowerControlsObject folder, string path)
    {
        var items = (IPowerControlsList)folder;
        items.Load();
        for (int row = 0; row < items.GetRowCount(); row++)
        {
            var item = (SharePointItem)items.GetItem(row);
            if (item.HasStream)
            {
                item.Load();
                for (int version = 0; version < item.GetRowCount(); version++)
                {
                    var revision = (SharePointItem)item.GetItem(version);
                    Print(path + "/" + item.LeafName + " " + revision.UIVersionString, revision, null, SharePointStreamType.Document);
                }
            }
            foreach (string attachment in item.GetAttachmentNames())
                Print(path + "/" + item.LeafName + " attachment " + attachment, item, attachment, SharePointStreamType.Attachment);
        }
        foreach (IPowerControlsObject child in folder.GetChildren(PowerControlsObjectTypes.Folder))
            PrintFolder(child, path + "/" + child.DisplayName);
    }

    /// <summary>The size and the start of a document's or attachment's content, as a program streams it.</summary>
    private static void Print(string name, SharePointItem item, string attachment, SharePointStreamType type)
    {
        try
        {
            bool opened;
            using (var reader = new SharePointStreamReader(item, attachment, type, out opened))
            {
                if (!opened)
                {
                    Console.WriteLine("{0}: cannot be opened", name);
                    return;
                }
                var content = new MemoryStream();
                reader.GetColumnStream().CopyTo(content);
                string text = Encoding.UTF8.GetString(content.ToArray());
                Console.WriteLine("{0}: {1} bytes \"{2}\"", name, content.Length, text.Length > 40 ? text.Substring(0, 40) + "..." : text);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("{0}: cannot be read: {1}: {2}", name, ex.GetType().Name, ex.Message);
        }
    }

    /// <summary>This program's part of the blob stores' settings dialogs; it holds no licence, so it refuses each.</summary>
    private class LicenceRefusingHelper : IRBSConfiguratorUIHelper
    {
        public void FileStream_DisplayInvalidContainer(string filePath, int reason) { Console.WriteLine("Not a FILESTREAM container ({0}): {1}", reason, filePath); }
        public bool ContinueOpeningWithUnsupportedProviders(List<string> providerList) { Console.WriteLine("Unsupported blob stores: {0}", string.Join(", ", providerList)); return true; }
        public string STR_RBS_UI_GROUPBOX { get { return "{0}"; } }
        public string STR_RBS_UI_GROUPBOX_NO_X_OF_Y { get { return "{0} ({1} of {2})"; } }
        public string[] GetConfigurationData(string configId) { return null; }
        public bool SetConfigurationData(string configId, string[] newValue) { return false; }
        public string ButtonNextCaption { get { return "Next >"; } }
        public string ButtonFinishCaption { get { return "Finish"; } }
        public void DisplayHelp(string rbsProviderName) { Console.WriteLine("No help for {0}", rbsProviderName); }

        public bool ValidateLicensing(string rbsProviderName)
        {
            Console.WriteLine("No licence for {0}", rbsProviderName);
            return false;
        }
    }
}
