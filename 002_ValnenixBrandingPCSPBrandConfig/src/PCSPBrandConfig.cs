namespace Valnenix.Branding.PCSPBrandConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:pcSpBrandConfig")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="urn:pcSpBrandConfig", IsNullable=false)]
    public class BrandConfiguration {
        
        private BrandConfigurationTexts textsField;
        
        private BrandConfigurationFeatures featuresField;

        /// <remarks/>
        public BrandConfigurationTexts Texts {
            get {
                return this.textsField;
            }
            set {
                this.textsField = value;
            }
        }
        
        /// <remarks/>
        public BrandConfigurationFeatures Features {
            get {
                return this.featuresField;
            }
            set {
                this.featuresField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:pcSpBrandConfig")]
    public class BrandConfigurationTexts {
        
        private string iDS_BRAND_ABOUTField;
        
        private string iDS_BRAND_AGENTNOTAVAILABLEGENERALField;
        
        private string iDS_BRAND_APPLICATION_NAMEField;
        
        private string iDS_BRAND_CA_COPYRIGHTField;
        
        private string iDS_BRAND_HYPERField;

        private string iDS_BRAND_MORE_LICENCING_INFO_POWERCONTROLS_APPLICATION_ADMINISTRATORField;
        
        private string iDS_BRAND_RBS_CLI_EXAMPLEField;
        
        private string iDS_BRAND_RBS_CLI_SYNTAXField;
        
        private string iDS_BRAND_SERVER_EXAMPLEField;
        
        private string iDS_BRAND_SERVER_SYNTAXField;
        
        private string iDS_BRAND_STATUS_NONOEMField;
        
        private string iDS_BRAND_TEMP_DIR_FOLDERField;
        
        private string iDS_ENFORCEMENT_ENCRYPTION_KEYField;
        
        private string iDS_ENFORCEMENT_ENCRYPTION_VALUEField;
        
        private string iDS_ENFORCEMENT_FLAGSField;
        
        private string iDS_TOKEN_EW_PRODUCT_NAMEField;
        
        private string iDS_TOKEN_MORE_LICENCING_INFOField;
        
        private string iDS_TOKEN_PC_EXECUTABLE_NAMEField;
        
        private string iDS_TOKEN_PC_FOR_SHAREPOINT_AGENT_NAMEField;
        
        private string iDS_TOKEN_PC_PRODUCT_NAMEField;
        
        private string iDS_TOKEN_PC_PRODUCT_NAME_WITH_VERSIONField;
        
        private string iDS_TOKEN_PC_TARGET_APPLICATION_DISTINGUISHERField;
        
        private string iDS_TOKEN_RBS_CLI_ADDITIONField;
        
        private string iDS_TOKEN_SERVER_ADDITIONField;
        
        private string sTR_SERVICE_NAMEField;
        
        private string iDS_TOKEN_WEB_CONTENT_HELP_MENU_ITEMField;
        
        private string iDS_TOKEN_VENDOR_PAGE_HELP_MENU_ITEMField;
        
        private string iDS_TOKEN_PRODUCT_PAGE_HELP_MENU_ITEMField;
        
        private string feedbackLinkTextField;
        
        private string feedbackUrlRootField;

        /// <remarks/>
        public string IDS_BRAND_ABOUT {
            get {
                return this.iDS_BRAND_ABOUTField;
            }
            set {
                this.iDS_BRAND_ABOUTField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_AGENTNOTAVAILABLEGENERAL {
            get {
                return this.iDS_BRAND_AGENTNOTAVAILABLEGENERALField;
            }
            set {
                this.iDS_BRAND_AGENTNOTAVAILABLEGENERALField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_APPLICATION_NAME {
            get {
                return this.iDS_BRAND_APPLICATION_NAMEField;
            }
            set {
                this.iDS_BRAND_APPLICATION_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_CA_COPYRIGHT {
            get {
                return this.iDS_BRAND_CA_COPYRIGHTField;
            }
            set {
                this.iDS_BRAND_CA_COPYRIGHTField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_HYPER {
            get {
                return this.iDS_BRAND_HYPERField;
            }
            set {
                this.iDS_BRAND_HYPERField = value;
            }
        }

        /// <remarks/>
        public string IDS_BRAND_MORE_LICENCING_INFO_POWERCONTROLS_APPLICATION_ADMINISTRATOR {
            get {
                return this.iDS_BRAND_MORE_LICENCING_INFO_POWERCONTROLS_APPLICATION_ADMINISTRATORField;
            }
            set {
                this.iDS_BRAND_MORE_LICENCING_INFO_POWERCONTROLS_APPLICATION_ADMINISTRATORField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_RBS_CLI_EXAMPLE {
            get {
                return this.iDS_BRAND_RBS_CLI_EXAMPLEField;
            }
            set {
                this.iDS_BRAND_RBS_CLI_EXAMPLEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_RBS_CLI_SYNTAX {
            get {
                return this.iDS_BRAND_RBS_CLI_SYNTAXField;
            }
            set {
                this.iDS_BRAND_RBS_CLI_SYNTAXField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_SERVER_EXAMPLE {
            get {
                return this.iDS_BRAND_SERVER_EXAMPLEField;
            }
            set {
                this.iDS_BRAND_SERVER_EXAMPLEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_SERVER_SYNTAX {
            get {
                return this.iDS_BRAND_SERVER_SYNTAXField;
            }
            set {
                this.iDS_BRAND_SERVER_SYNTAXField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_STATUS_NONOEM {
            get {
                return this.iDS_BRAND_STATUS_NONOEMField;
            }
            set {
                this.iDS_BRAND_STATUS_NONOEMField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_BRAND_TEMP_DIR_FOLDER {
            get {
                return this.iDS_BRAND_TEMP_DIR_FOLDERField;
            }
            set {
                this.iDS_BRAND_TEMP_DIR_FOLDERField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_ENFORCEMENT_ENCRYPTION_KEY {
            get {
                return this.iDS_ENFORCEMENT_ENCRYPTION_KEYField;
            }
            set {
                this.iDS_ENFORCEMENT_ENCRYPTION_KEYField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_ENFORCEMENT_ENCRYPTION_VALUE {
            get {
                return this.iDS_ENFORCEMENT_ENCRYPTION_VALUEField;
            }
            set {
                this.iDS_ENFORCEMENT_ENCRYPTION_VALUEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_ENFORCEMENT_FLAGS {
            get {
                return this.iDS_ENFORCEMENT_FLAGSField;
            }
            set {
                this.iDS_ENFORCEMENT_FLAGSField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_EW_PRODUCT_NAME {
            get {
                return this.iDS_TOKEN_EW_PRODUCT_NAMEField;
            }
            set {
                this.iDS_TOKEN_EW_PRODUCT_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_MORE_LICENCING_INFO {
            get {
                return this.iDS_TOKEN_MORE_LICENCING_INFOField;
            }
            set {
                this.iDS_TOKEN_MORE_LICENCING_INFOField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PC_EXECUTABLE_NAME {
            get {
                return this.iDS_TOKEN_PC_EXECUTABLE_NAMEField;
            }
            set {
                this.iDS_TOKEN_PC_EXECUTABLE_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PC_FOR_SHAREPOINT_AGENT_NAME {
            get {
                return this.iDS_TOKEN_PC_FOR_SHAREPOINT_AGENT_NAMEField;
            }
            set {
                this.iDS_TOKEN_PC_FOR_SHAREPOINT_AGENT_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PC_PRODUCT_NAME {
            get {
                return this.iDS_TOKEN_PC_PRODUCT_NAMEField;
            }
            set {
                this.iDS_TOKEN_PC_PRODUCT_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PC_PRODUCT_NAME_WITH_VERSION {
            get {
                return this.iDS_TOKEN_PC_PRODUCT_NAME_WITH_VERSIONField;
            }
            set {
                this.iDS_TOKEN_PC_PRODUCT_NAME_WITH_VERSIONField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PC_TARGET_APPLICATION_DISTINGUISHER {
            get {
                return this.iDS_TOKEN_PC_TARGET_APPLICATION_DISTINGUISHERField;
            }
            set {
                this.iDS_TOKEN_PC_TARGET_APPLICATION_DISTINGUISHERField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_RBS_CLI_ADDITION {
            get {
                return this.iDS_TOKEN_RBS_CLI_ADDITIONField;
            }
            set {
                this.iDS_TOKEN_RBS_CLI_ADDITIONField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_SERVER_ADDITION {
            get {
                return this.iDS_TOKEN_SERVER_ADDITIONField;
            }
            set {
                this.iDS_TOKEN_SERVER_ADDITIONField = value;
            }
        }
        
        /// <remarks/>
        public string STR_SERVICE_NAME {
            get {
                return this.sTR_SERVICE_NAMEField;
            }
            set {
                this.sTR_SERVICE_NAMEField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_WEB_CONTENT_HELP_MENU_ITEM {
            get {
                return this.iDS_TOKEN_WEB_CONTENT_HELP_MENU_ITEMField;
            }
            set {
                this.iDS_TOKEN_WEB_CONTENT_HELP_MENU_ITEMField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_VENDOR_PAGE_HELP_MENU_ITEM {
            get {
                return this.iDS_TOKEN_VENDOR_PAGE_HELP_MENU_ITEMField;
            }
            set {
                this.iDS_TOKEN_VENDOR_PAGE_HELP_MENU_ITEMField = value;
            }
        }
        
        /// <remarks/>
        public string IDS_TOKEN_PRODUCT_PAGE_HELP_MENU_ITEM {
            get {
                return this.iDS_TOKEN_PRODUCT_PAGE_HELP_MENU_ITEMField;
            }
            set {
                this.iDS_TOKEN_PRODUCT_PAGE_HELP_MENU_ITEMField = value;
            }
        }
        
        /// <remarks/>
        public string FeedbackLinkText {
            get {
                return this.feedbackLinkTextField;
            }
            set {
                this.feedbackLinkTextField = value;
            }
        }
        
        /// <remarks/>
        public string FeedbackUrlRoot {
            get {
                return this.feedbackUrlRootField;
            }
            set {
                this.feedbackUrlRootField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:pcSpBrandConfig")]
    public class BrandConfigurationFeatures {
        
        private bool saveGuidField;
        
        private bool enableHelpProductPageField;
        
        private bool enableHelpVendorPageField;

        /// <remarks/>
        public bool SaveGuid {
            get {
                return this.saveGuidField;
            }
            set {
                this.saveGuidField = value;
            }
        }
        
        /// <remarks/>
        public bool EnableHelpProductPage {
            get {
                return this.enableHelpProductPageField;
            }
            set {
                this.enableHelpProductPageField = value;
            }
        }
        
        /// <remarks/>
        public bool EnableHelpVendorPage {
            get {
                return this.enableHelpVendorPageField;
            }
            set {
                this.enableHelpVendorPageField = value;
            }
        }
    }
}
