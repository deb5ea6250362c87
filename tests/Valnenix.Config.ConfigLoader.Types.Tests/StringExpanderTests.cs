/*
 * Checks token expansion in StringExpander, with this class supplying the tokens. Init stores the
 * provider before any expansion; a token whose value contains another token is rejected rather
 * than expanded.
 */
using System.Collections.Generic;
using Valnenix.Config.ConfigLoader.Types;
using Xunit;

public class StringExpanderTests : IBrandTokenProvider
{
    public IDictionary<string, string> GetBrandTokens() =>
        new Dictionary<string, string> { { "NAME", "Product" }, { "VER", "7" }, { "OUTER", "{NAME} Pro" }, { "Suite", "{NAME} Suite" } };

    [Fact]
    public void ExpandsEveryTokenAndRejectsANestedOne()
    {
        StringExpander.Init(this);
        Assert.Equal("Product 7 by Product", StringExpander.ExpandTokenisedString("{NAME} {VER} by {NAME}"));
        // The exception names the token whose value holds the nested one.
        Assert.Equal("OUTER", Assert.Throws<NestedTokenException>(() => StringExpander.ExpandTokenisedString("see {OUTER}")).Token);
        Assert.Equal("Suite", Assert.Throws<NestedTokenException>(() => StringExpander.ExpandTokenisedString("{Suite}")).Token);
    }
}
