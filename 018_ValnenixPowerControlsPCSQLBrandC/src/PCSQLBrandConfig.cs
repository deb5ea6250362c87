#pragma warning disable 1591

namespace Valnenix.PowerControls.PCSQLBrandConfig {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:BrandConfiguration")]
    [System.Xml.Serialization.XmlRootAttribute("BrandConfiguration", Namespace="urn:BrandConfiguration", IsNullable=false)]
    public class BrandConfiguration {
        
        private BrandConfigurationTexts textsField;
        
        public BrandConfigurationTexts Texts {
            get {
                return this.textsField;
            }
            set {
                this.textsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:BrandConfiguration")]
    public class BrandConfigurationTexts {
        
        private string aboutBoxCopyrightField;
        
        private string aboutBoxHyperlinkField;
        
        private string genericOEMEnforcementFailureMessageField;
        
        private string temporaryFilesDirField;
        
        private string moreLicensingInfoMessageField;
        
        private string productNameField;
        
        private string productNameWithVersionField;
        
        private string targetApplicationDistinguisherField;
        
        private string feedbackLinkTextField;
        
        private string feedbackUrlRootField;
        
        private string licensingEnforcementEncryptionKeysField;
        
        private string licensingEnforcementEncryptionValuesField;
        
        private string licensingEnforcementFlagsField;
        
        private string agentNotAvailableField;
        
        public string AboutBoxCopyright {
            get {
                return this.aboutBoxCopyrightField;
            }
            set {
                this.aboutBoxCopyrightField = value;
            }
        }
        
        public string AboutBoxHyperlink {
            get {
                return this.aboutBoxHyperlinkField;
            }
            set {
                this.aboutBoxHyperlinkField = value;
            }
        }
        
        public string GenericOEMEnforcementFailureMessage {
            get {
                return this.genericOEMEnforcementFailureMessageField;
            }
            set {
                this.genericOEMEnforcementFailureMessageField = value;
            }
        }
        
        public string TemporaryFilesDir {
            get {
                return this.temporaryFilesDirField;
            }
            set {
                this.temporaryFilesDirField = value;
            }
        }
        
        public string MoreLicensingInfoMessage {
            get {
                return this.moreLicensingInfoMessageField;
            }
            set {
                this.moreLicensingInfoMessageField = value;
            }
        }
        
        public string ProductName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        public string ProductNameWithVersion {
            get {
                return this.productNameWithVersionField;
            }
            set {
                this.productNameWithVersionField = value;
            }
        }
        
        public string TargetApplicationDistinguisher {
            get {
                return this.targetApplicationDistinguisherField;
            }
            set {
                this.targetApplicationDistinguisherField = value;
            }
        }

        public string FeedbackLinkText {
            get {
                return this.feedbackLinkTextField;
            }
            set {
                this.feedbackLinkTextField = value;
            }
        }
        
        public string FeedbackUrlRoot {
            get {
                return this.feedbackUrlRootField;
            }
            set {
                this.feedbackUrlRootField = value;
            }
        }
        
        public string LicensingEnforcementEncryptionKeys {
            get {
                return this.licensingEnforcementEncryptionKeysField;
            }
            set {
                this.licensingEnforcementEncryptionKeysField = value;
            }
        }
        
        public string LicensingEnforcementEncryptionValues {
            get {
                return this.licensingEnforcementEncryptionValuesField;
            }
            set {
                this.licensingEnforcementEncryptionValuesField = value;
            }
        }
        
        public string LicensingEnforcementFlags {
            get {
                return this.licensingEnforcementFlagsField;
            }
            set {
                this.licensingEnforcementFlagsField = value;
            }
        }

        public string AgentNotAvailable {
            get {
                return this.agentNotAvailableField;
            }
            set {
                this.agentNotAvailableField = value;
            }
        }
    }
}

#pragma warning restore 1591
