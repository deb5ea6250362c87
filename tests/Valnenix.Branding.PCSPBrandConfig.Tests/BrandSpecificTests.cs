/*
 * Checks BrandSpecific's token table and its static text provider. The test class is its own
 * brand-config loader, so BrandSpecific receives two set texts without reading a configuration
 * file.
 */
using System;
using Valnenix.Branding.PCSPBrandConfig;
using Valnenix.Branding.PCSPBrandConfig.BrandResourceWrapper;
using Valnenix.Config.ConfigLoader.Types;
using Xunit;

public class BrandSpecificTests : IBrandConfigLoader<BrandConfiguration>
{
    public BrandConfiguration LoadBrandConfiguration(IBrandConfigLoaderDataProvider provider) =>
        new BrandConfiguration { Texts = new BrandConfigurationTexts { IDS_TOKEN_PC_PRODUCT_NAME = "Product", STR_SERVICE_NAME = "Svc" } };

    [Fact]
    public void TokenTableNamesEachTextAfterItsProperty()
    {
        var tokens = new BrandSpecific(null, this).GetBrandTokens();
        // The table has 30 entries even though only two texts are set here.
        Assert.Equal(30, tokens.Count);
        Assert.Equal("Product", tokens["IDS_TOKEN_PC_PRODUCT_NAME"]);
        Assert.Equal("Svc", tokens["STR_SERVICE_NAME"]);
    }

    [Fact]
    public void LoadingTheEncryptedConfigurationFails()
    {
        // Reading the static TextProvider.Texts throws ApplicationException with this message.
        Assert.Equal("Unable to read settings.", Assert.Throws<ApplicationException>(() => BrandSpecific.TextProvider.Texts).Message);
    }
}
