namespace Valnenix.Branding.PCSPBrandConfig.BrandResourceWrapper
{
    using System.Collections.Generic;
    using System.Linq;

    using Valnenix.Config.ConfigLoader;
    using Valnenix.Config.ConfigLoader.Types;
    using Valnenix.Config.ConfigTokens;

    /// <summary>
    /// Brand specific class that will be used to load the appropriate brand specific configuration and provide access to the 
    /// brand specific configuration information.
    /// </summary>
    public class BrandSpecific : IBrandTexts<BrandConfigurationTexts>, IBrandFeatures<BrandConfigurationFeatures>, IBrandTokenProvider
    {
        /// <summary>
        /// Object is used to lock object when attempting to create instance of <see cref="BrandSpecific"/> class.
        /// </summary>
        private static readonly object brandSpecificSync = new object();

        /// <summary>
        /// Instance of <see cref="IBrandConfigLoaderDataProvider"/> to provide the <see cref="ConfigLoader"/> with required information.
        /// </summary>
        private readonly IBrandConfigLoaderDataProvider brandConfigLoaderDataProvider;

        /// <summary>
        /// Instance of <see cref="IBrandConfigLoader{T}"/> where T is of type <see cref="BrandConfiguration"/> to 
        /// load the brand specific configuration information.
        /// </summary>
        private readonly IBrandConfigLoader<BrandConfiguration> brandConfigLoader;

        /// <summary>
        /// Object is used to lock object when accessing brand configuration.
        /// </summary>
        private readonly object brandConfigSync = new object();

        /// <summary>
        /// Singleton instance of <see cref="BrandSpecific"/>.
        /// </summary>
        private static volatile BrandSpecific instance;

        /// <summary>
        /// Instance of <see cref="BrandConfiguration"/> to hold the Brand specific configuration information once 
        /// it has been successfully loaded.
        /// </summary>
        private BrandConfiguration brandConfiguration;

        /// <summary>
        /// Dictionary of token names to token values.
        /// The dictionary will hold all the tokens for the brand.
        /// </summary>
        private IDictionary<string, string> tokenNameValuePairs;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrandSpecific"/> class.
        /// </summary>
        /// <param name="loaderDataProvider">
        /// Instance of <see cref="BrandResourceWrapper.BrandConfigLoaderDataProvider"/> to provide the <see cref="ConfigLoader"/> with 
        /// the information it needs.
        /// </param>
        /// <param name="configLoader">
        /// The configuration loader.
        /// </param>
        public BrandSpecific(IBrandConfigLoaderDataProvider loaderDataProvider, IBrandConfigLoader<BrandConfiguration> configLoader)
        {
            this.brandConfigLoaderDataProvider = loaderDataProvider;
            this.brandConfigLoader = configLoader;
        }

        /// <summary>
        /// Gets the singleton instance of <see cref="BrandSpecific"/>.
        /// </summary>
        /// <returns>
        /// The instance of <see cref="BrandSpecific"/>.
        /// </returns>
        public static BrandSpecific GetInstance()
        {
            // Use double-check locking.
            if (instance == null)
            {
                // We use an object here because using instance could cause a lock on an object that might be null at the time of the lock being released.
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

        #region IBrandTexts<BrandTexts> Members

        /// <summary>
        /// Gets <see cref="IBrandTexts{T}"/> where T is of type <see cref="BrandConfigurationTexts"/>.
        /// </summary>
        public static IBrandTexts<BrandConfigurationTexts> TextProvider
        {
            get
            {
                return GetInstance();
            }
        }

        #endregion

        #region IBrandFeatures<BrandConfigurationFeatures> Members

        /// <summary>
        /// Gets <see cref="IBrandFeatures{T}"/> where T is of type <see cref="BrandConfigurationFeatures"/>.
        /// </summary>
        public static IBrandFeatures<BrandConfigurationFeatures> FeatureProvider
        {
            get
            {
                return GetInstance();
            }
        }

        #endregion

        #region IBrandTokenProvider Members

        /// <summary>
        /// Gets <see cref="IBrandTokenProvider"/>.
        /// </summary>
        public static IBrandTokenProvider TokenProvider
        {
            get
            {
                return GetInstance();
            }
        }

        #endregion

        /// <summary>
        /// Gets <see cref="BrandConfigurationTexts"/> for brand.
        /// </summary>
        public BrandConfigurationTexts Texts
        {
            get
            {
                return this.GetBrandTexts();
            }
        }

        /// <summary>
        /// Gets <see cref="BrandConfigurationFeatures"/> for brand.
        /// </summary>
        public BrandConfigurationFeatures Features
        {
            get
            {
                return this.GetBrandFeatures();
            }
        }

        #region IBrandTokenProvider Members

        /// <summary>
        /// Gets the brand's tokens.
        /// </summary>
        /// <returns>
        /// List of <see cref="IDictionary{TKey,TValue}"/>, key is brand token name.
        /// </returns>
        public IDictionary<string, string> GetBrandTokens()
        {
            if (this.tokenNameValuePairs == null)
            {
                lock (this.brandConfigSync)
                {
                    if (this.tokenNameValuePairs == null)
                    {
                        IList<TokenNameValuePair> tokenNameValuePairsX = new Tokens<BrandConfigurationTexts>(this.Texts).GetTokens();
                        this.tokenNameValuePairs = tokenNameValuePairsX.ToDictionary(k => ((TokenNameValuePair<string>)k).TokenName, v => ((TokenNameValuePair<string>)v).TokenValue);
                    }
                }
            }

            return this.tokenNameValuePairs;
        }

        #endregion

        /// <summary>
        /// Gets <see cref="BrandConfigurationTexts"/>.
        /// </summary>
        /// <returns>
        /// Returns <see cref="BrandConfigurationTexts"/>.
        /// </returns>
        private BrandConfigurationTexts GetBrandTexts()
        {
            this.GetBrandConfiguration();

            return this.brandConfiguration.Texts;
        }

        /// <summary>
        /// Gets <see cref="BrandConfigurationFeatures"/>.
        /// </summary>
        /// <returns>Returns <see cref="BrandConfigurationFeatures"/>.</returns>
        private BrandConfigurationFeatures GetBrandFeatures()
        {
            this.GetBrandConfiguration();

            return this.brandConfiguration.Features;
        }

        /// <summary>
        /// Gets brandConfiguration
        /// </summary>
        private void GetBrandConfiguration()
        {
            if (this.brandConfiguration == null)
            {
                lock (this.brandConfigSync)
                {
                    if (this.brandConfiguration == null)
                    {
                        this.brandConfiguration = this.brandConfigLoader.LoadBrandConfiguration(this.brandConfigLoaderDataProvider);
                    }
                }
            }
        }
    }
}
