/*
 * Expands {name} tokens in strings through one static instance whose token map is read once from
 * the provider given to Init, so Init must run before any string containing a brace is expanded.
 * Every occurrence of each known token is replaced, and a token whose value itself contains a
 * known token raises NestedTokenException.
 */
using System.Collections.Generic;

namespace Valnenix.Config.ConfigLoader.Types {
    public class StringExpander {
        private IBrandTokenProvider _tokenProvider;
        private IDictionary<string, string> _tokens;
        private static StringExpander _expander;

        private StringExpander(IBrandTokenProvider tokenProvider) {
            _tokenProvider = tokenProvider;
            _tokens = _tokenProvider.GetBrandTokens();
        }

        public static void Init(IBrandTokenProvider tokenProvider) {
            _expander = new StringExpander(tokenProvider);
        }

        public static string ExpandTokenisedString(string tokenizedString) {
            // Strings without a brace are returned unchanged without touching the shared instance.
            if (tokenizedString.Contains("{")) {
                return _expander.ExpandTokenizedStringInternal(tokenizedString);
            }

            return tokenizedString;
        }

        private string ExpandTokenizedStringInternal(string tokenizedString) {
            foreach (var token in _tokens) {
                if (tokenizedString.Contains(string.Format("{{{0}}}", token.Key))) {
                    // don't want to support nested tokens,
                    // since it's easier to make them work
                    // for top -> bottom then left -> right
                    if (ExpandTokenisedString(token.Value) != token.Value) {
                        throw new NestedTokenException(token.Key);
                    }

                    // The format yields "{key}", so key "name" replaces "{name}"; unknown tokens
                    // stay as written.
                    tokenizedString = tokenizedString.Replace(string.Format("{{{0}}}", token.Key), token.Value);
                }
            }

            return tokenizedString;
        }
    }

    public class NestedTokenException : System.Exception {
        public NestedTokenException(string token) :
            base(string.Format("{0} contains a nested token", token))
        {
            Token = token;
        }

        public string Token { get; set; }
    }
}
