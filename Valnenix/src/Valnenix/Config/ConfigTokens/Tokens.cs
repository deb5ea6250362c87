using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Valnenix.Config.ConfigTokens
{
    /// <summary>A named token; <see cref="TokenNameValuePair{V}"/> carries its value.</summary>
    public abstract class TokenNameValuePair
    {
        protected TokenNameValuePair(string tokenName) { TokenName = tokenName; }

        public string TokenName { get; private set; }
    }

    public class TokenNameValuePair<V> : TokenNameValuePair
    {
        public TokenNameValuePair(string tokenName, V tokenValue) : base(tokenName) { TokenValue = tokenValue; }

        public V TokenValue { get; private set; }
    }

    /// <summary>The token table of a texts object: one token per public string property, named after the property.</summary>
    public class Tokens<T>
    {
        private readonly T texts;

        public Tokens(T texts) { this.texts = texts; }

        public IList<TokenNameValuePair> GetTokens()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
                .Select(p => (TokenNameValuePair)new TokenNameValuePair<string>(p.Name, (string)p.GetValue(texts, null)))
                .ToList();
        }
    }
}
