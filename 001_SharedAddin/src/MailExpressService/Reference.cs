/*
 * Describes the request and reply messages of a package upload service and the client class that
 * exchanges them over WCF. Data classes map field by field to unqualified XML elements. Each of
 * the nine operations has a request wrapper and a response wrapper named after it, and every
 * response puts its answer in an element named return. The IDs passed between the messages set the
 * order of a send: uploadCreatePackage returns the package ID and the file IDs, the segment,
 * status and file-complete calls take a file ID, and uploadPackageComplete and uploadAbortPackage
 * take the package ID. The client class adds no logic of its own: the binding and address come
 * from its constructor, and every method forwards its wrapper to the channel.
 */
namespace SharedAddin.MailExpressService {
    /// <summary>
    /// The user's policy as getPolicy answers it. fileSizeThreshold and messageSizeThreshold are
    /// bytes; maxSize is the largest package in bytes, as decimal text.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class PolicyResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resultStatus result;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool accountInviteEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public sampleInviteResponse[] sampleInviteResponses;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public pluginUsageRequired pluginUsageRequired;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public replyInviteBehavior replyInviteEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public replyInviteUserChoiceDefaultBehavior alwaysIncludeReplyInvite;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool fileSizeEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long fileSizeThreshold;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool fileExtensionEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] fileExtensions;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool limitExtensions;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] extensionsExcluded;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool attachmentCountEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int attachmentCount;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool linkExpirationEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public expirationPeriod linkExpiration;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool embeddedEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool pickupAuthenticationRequired;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public disconnectBehavior whenDisconnected;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool integrityCheckEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool enforceRtfConversion;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string attachmentNamePattern;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] activeLocales;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string defaultLocale;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool messageSizeEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long messageSizeThreshold;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool limitMaxSize;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string maxSize;
    }
    
    /// <summary>
    /// A length of time: number times timeUnit. The policy's default link expiration.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class expirationPeriod {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int number;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public unitOfTime timeUnit;
    }
    
    /// <summary>
    /// A sample account invitation in one locale, as HTML and plain text.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class sampleInviteResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string HTML;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string text;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string subject;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string locale;
    }
    
    /// <summary>
    /// A new package: its mail's details, its files and its recipients, the sender last as the
    /// Originator.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class createPackageRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string subject;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string sender;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string locale;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public fileRequest[] files;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public recipientRequest[] recipients;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int segmentSize;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string passphrase;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool pickupAuthenticationRequired;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool notifyOnDownload;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool accountInvitation;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool replyInvitation;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool secureBody;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string secureBodyText;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool linkExpirationEnabled;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int expireAfterAmount;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public unitOfTime expireAfterTimeUnit;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string expireAfterTimeUnitString;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool linkExpiredOnFirstVisit;
    }
    
    /// <summary>
    /// One file of a new package; fileSize is in bytes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class fileRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fileName;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long fileSize;
    }
    
    /// <summary>
    /// One recipient of a new package; typeString is the name of type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class recipientRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string emailAddress;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public recipientType type;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string typeString;
    }
    
    /// <summary>
    /// The created package: its ID, its anonymous download link, its files in request order and
    /// its recipients' links.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class createPackageResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resultStatus result;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string packageID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadUrl;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public fileResponse[] files;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public recipientResponse[] recipients;
    }
    
    /// <summary>
    /// A file's ID and download link.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class fileResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fileID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadUrl;
    }
    
    /// <summary>
    /// One recipient's links, with a download link for each file in request order.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class recipientResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string downloadUrl;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string replyUrl;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string replyAllUrl;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accountUrl;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public fileResponse[] files;
    }
    
    /// <summary>
    /// One segment of a file, numbered from 0.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class uploadFileSegmentRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fileID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long segmentID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] segmentData;
    }
    
    /// <summary>
    /// The segment from which a file's upload resumes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class fileStatusResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resultStatus result;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long segmentID;
    }
    
    /// <summary>
    /// An uploaded file with the SHA-1 digest the client computed.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class fileCompleteRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string fileID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string digest;
    }
    
    /// <summary>
    /// A package whose files are uploaded, with the body format for its link template.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class packageCompleteRequest {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string packageID;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public templateFlavor templateType;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string templateTypeString;
    }
    
    /// <summary>
    /// The completed package's link template, its links attachment template and each
    /// recipient's account header and invitation.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class packageCompleteResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resultStatus result;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string template;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string attachment;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public recipientContent[] headers;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public recipientContent[] invitations;
    }
    
    /// <summary>
    /// A message for one recipient, by e-mail address.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="mailexpress.caldavel.com")]
    public partial class recipientContent {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string recipient;
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string message;
    }
    
    /// <summary>
    /// Parameterless request: the user is taken from the credentials.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="connect", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class connect {
        
        /// <remarks/>
        public connect() {
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="connectResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class connectResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public resultStatus @return;
        
        public connectResponse() {
        }
    }
    
    /// <summary>
    /// Parameterless request: the user is taken from the credentials.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="disconnect", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class disconnect {
        
        /// <remarks/>
        public disconnect() {
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="disconnectResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class disconnectResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public resultStatus @return;
        
        public disconnectResponse() {
        }
    }
    
    /// <summary>
    /// Parameterless request: the policy is the signed-in user's.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPolicy", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class getPolicy {
        
        /// <remarks/>
        public getPolicy() {
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getPolicyResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class getPolicyResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public PolicyResponse @return;
        
        public getPolicyResponse() {
        }
    }
    
    /// <summary>
    /// arg0 is sent as the single element of the wrapper.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadCreatePackage", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadCreatePackage {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public createPackageRequest arg0;
        
        /// <remarks/>
        public uploadCreatePackage(createPackageRequest arg0) {
            // The request object is stored as a reference, not copied. Any change made to arg0
            // before the call is serialized still goes out with the message.
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadCreatePackageResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadCreatePackageResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public createPackageResponse @return;
        
        public uploadCreatePackageResponse() {
        }
    }
    
    /// <summary>
    /// arg0 is sent as the single element of the wrapper.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileSegment", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileSegment {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uploadFileSegmentRequest arg0;
        
        /// <remarks/>
        public uploadFileSegment(uploadFileSegmentRequest arg0) {
            // segmentData is a byte array, which the XML serializer writes as base64 text, so a
            // segment grows by about a third on the wire. For example, 3,000 bytes of data go out
            // as 4,000 characters.
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileSegmentResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileSegmentResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public resultStatus @return;
        
        /// <summary>
        /// Only a status comes back. The segment ID is not echoed, so the caller has to keep track
        /// of which segment this reply answers.
        /// </summary>
        public uploadFileSegmentResponse() {
        }
    }
    
    /// <summary>
    /// arg0 is the file ID.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileStatus", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileStatus {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string arg0;
        
        /// <remarks/>
        public uploadFileStatus(string arg0) {
            // arg0 is sent as a bare string element holding the file ID, with no segment or
            // package data; the whole question is which segment the service expects next.
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileStatusResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileStatusResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public fileStatusResponse @return;
        
        public uploadFileStatusResponse() {
        }
    }
    
    /// <summary>
    /// arg0 is sent as the single element of the wrapper.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileComplete", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileComplete {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public fileCompleteRequest arg0;
        
        /// <remarks/>
        public uploadFileComplete(fileCompleteRequest arg0) {
            // The digest travels as plain text inside fileCompleteRequest. How the SHA-1 value is
            // turned into that text is set by the code that fills the request, and it has to be
            // the same form the service expects.
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadFileCompleteResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadFileCompleteResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public resultStatus @return;
        
        /// <summary>
        /// A status is the only answer to completing one file; nothing here hands back a link,
        /// which comes in the replies to uploadCreatePackage and uploadPackageComplete.
        /// </summary>
        public uploadFileCompleteResponse() {
        }
    }
    
    /// <summary>
    /// arg1 asks for the pickup page link only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadPackageComplete", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadPackageComplete {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public packageCompleteRequest arg0;
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=1)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool arg1;
        
        /// <remarks/>
        public uploadPackageComplete(packageCompleteRequest arg0, bool arg1) {
            // Order 0 on arg0 and Order 1 on arg1 make the request element come first and the flag
            // second inside the wrapper, matching the constructor's parameter order.
            this.arg0 = arg0;
            // bool is a value type, so the element is always written. A caller that never sets it
            // sends false.
            this.arg1 = arg1;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadPackageCompleteResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadPackageCompleteResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public packageCompleteResponse @return;
        
        public uploadPackageCompleteResponse() {
        }
    }
    
    /// <summary>
    /// arg0 is the package ID.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadAbortPackage", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadAbortPackage {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string arg0;
        
        /// <remarks/>
        public uploadAbortPackage(string arg0) {
            // Only the package ID is sent, so one call covers all the package's files, whatever
            // their upload state.
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="uploadAbortPackageResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class uploadAbortPackageResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public resultStatus @return;
        
        public uploadAbortPackageResponse() {
        }
    }
    
    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class MailExpressServiceClient : global::System.ServiceModel.ClientBase<MailExpressService>, MailExpressService {
        
        /// <summary>
        /// ServiceClient creates the client through this constructor with Activator.CreateInstance.
        /// </summary>
        public MailExpressServiceClient(global::System.ServiceModel.Channels.Binding binding, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <remarks/>
        public connectResponse connect(connect request) {
            // Each method in this class passes its wrapper to base.Channel and returns the reply
            // wrapper unchanged. ClientBase creates and opens the channel on first use, so the
            // first call made, whichever it is, also carries the setup cost. Nothing is checked
            // here; a null request goes straight to the channel.
            return base.Channel.connect(request);
        }
        
        /// <remarks/>
        public disconnectResponse disconnect(disconnect request) {
            // disconnect only sends a message. It does not close this client or its channel; that
            // still has to be done through ClientBase's Close or Abort.
            return base.Channel.disconnect(request);
        }
        
        /// <remarks/>
        public getPolicyResponse getPolicy(getPolicy request) {
            // The call blocks until the reply arrives or the binding's send timeout passes; a
            // timeout surfaces as TimeoutException. A fault reported by the service arrives as
            // FaultException, and a transport failure arrives as CommunicationException.
            return base.Channel.getPolicy(request);
        }
        
        /// <remarks/>
        public uploadCreatePackageResponse uploadCreatePackage(uploadCreatePackage request) {
            // The created package's IDs are read from the returned wrapper's @return; the wrapper
            // itself holds nothing else.
            return base.Channel.uploadCreatePackage(request);
        }
        
        /// <remarks/>
        public uploadFileSegmentResponse uploadFileSegment(uploadFileSegment request) {
            // Each segment is one round trip. If every segment but the last holds S bytes, a file
            // of N bytes takes N divided by S, rounded up, calls: 10,000 bytes in 4,096-byte
            // segments is 3 calls, with segmentID 0, 1 and 2.
            return base.Channel.uploadFileSegment(request);
        }
        
        /// <remarks/>
        public uploadFileStatusResponse uploadFileStatus(uploadFileStatus request) {
            // The answer is read as @return.segmentID. After a broken send, this lets the upload
            // carry on from that segment instead of starting the file again at 0.
            return base.Channel.uploadFileStatus(request);
        }
        
        /// <remarks/>
        public uploadFileCompleteResponse uploadFileComplete(uploadFileComplete request) {
            // This is sent once per file, after its last segment, with the digest of the whole
            // file as it was read for upload.
            return base.Channel.uploadFileComplete(request);
        }
        
        /// <remarks/>
        public uploadPackageCompleteResponse uploadPackageComplete(uploadPackageComplete request) {
            // The files must be completed first, since this request names only the package and the
            // template format. The reply's texts are what the add-in writes into the mail.
            return base.Channel.uploadPackageComplete(request);
        }
        
        /// <remarks/>
        public uploadAbortPackageResponse uploadAbortPackage(uploadAbortPackage request) {
            // If an earlier call left the channel faulted, this call throws
            // CommunicationObjectFaultedException instead of reaching the service. An abort after
            // such a failure therefore has to go through a new client.
            return base.Channel.uploadAbortPackage(request);
        }
    }
}
