/*
 * Small checks of SharePoint helper classes, each on fixed input. They cover geolocation text and
 * hex conversion, build-to-version mapping and cell formatting. They also cover folding a wide
 * item's ordinal rows into one row, the version a list reports from its data provider, and the
 * FileStream size given to data store properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Xunit;

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void GeolocationTextSurvivesBytesAndHex()
        {
            // Text to hex and back must give the same text and the hex must validate, while a
            // two-byte hex string does not.
            string hex = Geolocation.GeolocationHumanReadbleStringToHexString("POINT (-122.349 47.651)");
            Assert.True(Geolocation.Validate(hex));
            Assert.Equal("POINT (-122.349 47.651)", Geolocation.GeolocationHexStringToHumanReadbleString(hex));
            Assert.False(Geolocation.Validate("0102"));
        }

        [Theory]
        [InlineData("12.0.0.6421", SharePointVersion.v2007)]
        [InlineData("14.0.7015.1000", SharePointVersion.v2010)]
        [InlineData("15.0.4569.1000", SharePointVersion.v2013)]
        [InlineData("16.0.4351.1000", SharePointVersion.v2016)]
        [InlineData("16.0.10337.12109", SharePointVersion.v2019)]
        [InlineData("16.0.14326.20450", SharePointVersion.vSubscriptionEdition)]
        public void VersionResolverMapsBuildToVersion(string build, SharePointVersion expected)
        {
            // Three builds share major version 16 and the resolver tells them apart by the build
            // part: 4351 gives 2016, 10337 gives 2019 and 14326 gives Subscription Edition.
            Assert.Equal(expected, new VersionResolver().GetSPVersionForBuild(new Version(build)));
        }

        [Fact]
        public void ListFormatProviderFormatsCells()
        {
            var provider = new SharePointListFormatProvider();
            var utc = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            // A UTC DateTime is shown as local time in the default format, bytes as 0x plus
            // uppercase hex (0A FF becomes 0x0AFF), and a 400-character string is cut to 300.
            Assert.Equal(utc.ToLocalTime().ToString(), provider.GetFormattedValue(utc));
            Assert.Equal("0x0AFF", provider.GetFormattedValue(new byte[] { 0x0A, 0xFF }));
            Assert.Equal(300, provider.GetFormattedValue(new string('x', 400)).Length);
        }

        [Fact]
        public void MergerFoldsOrdinalRowsOfAWideItem()
        {
            var table = new DataTable();
            table.Columns.Add("tp_ID", typeof(int));
            table.Columns.Add("tp_Version", typeof(int));
            table.Columns.Add("tp_RowOrdinal", typeof(byte));
            table.Columns.Add("tp_IsCurrent", typeof(bool));
            table.Columns.Add("nvarchar1", typeof(string));
            // Both rows have tp_ID 1 and tp_Version 512 and differ only in tp_RowOrdinal. The
            // merger folds them into one row, putting the ordinal-1 row's nvarchar1 value under
            // nvarchar1__ord_1, the FieldColumn with ordinal 1.
            table.Rows.Add(1, 512, (byte)0, true, "first");
            table.Rows.Add(1, 512, (byte)1, true, "second");
            var columns = new List<FieldColumn> { new FieldColumn("nvarchar1", "Title", 0), new FieldColumn("nvarchar1__ord_1", "Notes", 1) };

            DataTable merged = new MultiOrdinalRowsDataMerger().MergeItemsFromOrdinalRowsIntoSingleEntry(table, columns, false);

            Assert.Single(merged.Rows);
            Assert.Equal("first", merged.Rows[0]["nvarchar1"]);
            Assert.Equal("second", merged.Rows[0]["nvarchar1__ord_1"]);
        }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>
    /// SharePointList2016 reports the version that follows from the build given to its data
    /// provider, so the three 16.0 builds give 2016, 2019 and Subscription Edition.
    /// </summary>
    public class VersionOfDatabaseTests
    {
        [Theory]
        [InlineData("16.0.4351.1000", SharePointVersion.v2016)]
        [InlineData("16.0.10337.12109", SharePointVersion.v2019)]
        [InlineData("16.0.14326.20450", SharePointVersion.vSubscriptionEdition)]
        public void List2016ReportsTheVersionOfItsDatabase(string build, SharePointVersion expected)
        {
            // Empty connection settings and empty Guids; only the build passed here is read back
            // through the list.
            var provider = new Valnenix.Data.SharePoint.SharePointContentDatabaseDataProvider(new System.Data.SqlClient.SqlConnectionStringBuilder(),
                DataStoreType.Db, null, new Version(build), "WSS_Content", Guid.Empty, Guid.Empty, null);
            var list = new SharePointList2016("Docs", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "Docs", 0,
                Enumerations.SharePointListServerTemplate.DocumentLibrary, Enumerations.SharePointSiteWebTemplate.Unknown, provider, "k", false, 16, 15);
            Assert.Equal(expected, list.SharePointVersion);
        }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.Tests
{
    /// <summary>
    /// The size passed to SharePointDataStoreProperties, 4096, is what TotalFileStreamFileSize
    /// reports, not the database property's 7.
    /// </summary>
    public class DataStorePropertiesTests
    {
        [Fact]
        public void SizeOnDiskOfFileStoreReplacesTheFileStreamSize()
        {
            var content = new Valnenix.Data.SharePoint.ContentDatabaseProperties { SharePointVersionString = "16.0.4351.1000", DatabaseProperties = new Valnenix.Data.SqlLib.SqlLibDatabaseProperties { TotalFileStreamFileSize = 7 } };
            IPowerControlsDataStoreProperties properties = new SharePointDataStoreProperties(content, 4096UL);
            Assert.Equal(4096UL, properties.GetValue("TotalFileStreamFileSize"));
        }
    }
}
