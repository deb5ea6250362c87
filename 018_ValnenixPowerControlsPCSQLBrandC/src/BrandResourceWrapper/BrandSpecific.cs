/*
 * Exposes brand texts and a token name-to-value map, both loaded lazily from a brand
 * configuration. The static TextProvider and TokenProvider share one lazily created instance,
 * which uses the default data provider and loader. The constructor lets other providers be passed
 * in instead. Reading Texts loads the configuration once. GetBrandTokens builds its dictionary
 * from those texts on its first call.
 */
using System.Collections.Generic;
using System.Linq;
using Valnenix.Config.ConfigLoader;
using Valnenix.Config.ConfigLoader.Types;
using Valnenix.Config.ConfigTokens;

namespace Valnenix.PowerControls.PCSQLBrandConfig.BrandResourceWrapper
{
    public class BrandSpecific : IBrandTexts<BrandConfigurationTexts>, IBrandTokenProvider
    {
        public BrandSpecific(IBrandConfigLoaderDataProvider loaderDataProvider, IBrandConfigLoader<BrandConfiguration> configLoader)
        {
            this.brandConfigLoaderDataProvider = loaderDataProvider;
            this.brandConfigLoader = configLoader;
        }

        public static IBrandTexts<BrandConfigurationTexts> TextProvider
        {
            get
            {
                return GetInstance();
            }
        }

        public static IBrandTokenProvider TokenProvider
        {
            get
            {
                return GetInstance();
            }
        }

        public BrandConfigurationTexts Texts
        {
            get
            {
                return this.GetBrandTexts();
            }
        }

        public IDictionary<string, string> GetBrandTokens()
        {
            // Double-checked locking: the outer check skips the lock once the map exists. The
            // inner check stops a thread that waited on the lock from building the map a second
            // time.
            if (this.tokenNameValuePairs == null)
            {
                lock (this.brandConfigSync)
                {
                    if (this.tokenNameValuePairs == null)
                    {
                        // Reading Texts here takes brandConfigSync again inside
                        // GetBrandConfiguration; C# locks are reentrant on the same thread, so
                        // this does not deadlock.
                        var tokenNameValues = (new Tokens<BrandConfigurationTexts>(this.Texts))
                            .GetTokens();
                        // Each token is cast to TokenNameValuePair<string>; ToDictionary throws if
                        // two tokens share a name.
                        this.tokenNameValuePairs = tokenNameValues.ToDictionary(k => ((TokenNameValuePair<string>)k).TokenName, v => ((TokenNameValuePair<string>)v).TokenValue);
                    }
                }
            }
            return this.tokenNameValuePairs;
        }

        private static BrandSpecific GetInstance()
        {
            if (instance == null)
            {
                lock (brandSpecificSync)
                {
                    if (instance == null)
                    {
                        instance = new BrandSpecific(new BrandConfigLoaderDataProvider(), new BrandConfigLoader<BrandConfiguration>());
                    }
                }
            }

            return instance;
        }

        private BrandConfigurationTexts GetBrandTexts()
        {
            this.GetBrandConfiguration();
            return this.brandConfiguration.Texts;
        }
        private void GetBrandConfiguration()
        {
            if (this.brandConfiguration == null)
            {
                lock (this.brandConfigSync)
                {
                    if (this.brandConfiguration == null)
                    {
                        // If the loader throws, brandConfiguration stays null and the next access
                        // tries the load again.
                        this.brandConfiguration = this.brandConfigLoader.LoadBrandConfiguration(this.brandConfigLoaderDataProvider);
                    }
                }
            }
        }
        private readonly IBrandConfigLoaderDataProvider brandConfigLoaderDataProvider;

        private readonly IBrandConfigLoader<BrandConfiguration> brandConfigLoader;

        private readonly object brandConfigSync = new object();

        private BrandConfiguration brandConfiguration;

        private IDictionary<string, string> tokenNameValuePairs;

        private static readonly object brandSpecificSync = new object();

        /// <summary>
        /// Marked volatile so that a thread reading a non-null instance outside the lock sees a
        /// fully constructed object.
        /// </summary>
        private static volatile BrandSpecific instance;
    }
}
