namespace SpExec.WebDrive.Client.WebDriveServer {
    using System.Runtime.Serialization;
    using System;
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WebDriveFileClientStatusForUpload", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.WebDriveFileClientStatusForUploadWithToken))]
    public partial class WebDriveFileClientStatusForUpload : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash CurrentFileField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash OriginalFileField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash CurrentFile {
            get {
                return this.CurrentFileField;
            }
            set {
                if ((object.ReferenceEquals(this.CurrentFileField, value) != true)) {
                    this.CurrentFileField = value;
                    this.RaisePropertyChanged("CurrentFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash OriginalFile {
            get {
                return this.OriginalFileField;
            }
            set {
                if ((object.ReferenceEquals(this.OriginalFileField, value) != true)) {
                    this.OriginalFileField = value;
                    this.RaisePropertyChanged("OriginalFile");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WebDriveFileInfoWithHash", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithDictationId))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.XmlFileInfoWithHash))]
    public partial class WebDriveFileInfoWithHash : SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] HashField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Hash {
            get {
                return this.HashField;
            }
            set {
                if ((object.ReferenceEquals(this.HashField, value) != true)) {
                    this.HashField = value;
                    this.RaisePropertyChanged("Hash");
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WebDriveFileClientStatusForUploadWithToken", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class WebDriveFileClientStatusForUploadWithToken : SpExec.WebDrive.Client.WebDriveServer.WebDriveFileClientStatusForUpload {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ChunkCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long SizeInBytesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SpExec.WebDrive.Client.WebDriveServer.UploadToken UploadTokenField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ChunkCount {
            get {
                return this.ChunkCountField;
            }
            set {
                if ((this.ChunkCountField.Equals(value) != true)) {
                    this.ChunkCountField = value;
                    this.RaisePropertyChanged("ChunkCount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long SizeInBytes {
            get {
                return this.SizeInBytesField;
            }
            set {
                if ((this.SizeInBytesField.Equals(value) != true)) {
                    this.SizeInBytesField = value;
                    this.RaisePropertyChanged("SizeInBytes");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.UploadToken UploadToken {
            get {
                return this.UploadTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.UploadTokenField, value) != true)) {
                    this.UploadTokenField = value;
                    this.RaisePropertyChanged("UploadToken");
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WebDriveFileInfoBase", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.BeginUploadResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithDictationId))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.XmlFileInfoWithHash))]
    public partial class WebDriveFileInfoBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HierarchyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Hierarchy {
            get {
                return this.HierarchyField;
            }
            set {
                if ((object.ReferenceEquals(this.HierarchyField, value) != true)) {
                    this.HierarchyField = value;
                    this.RaisePropertyChanged("Hierarchy");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BeginUploadResult", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class BeginUploadResult : SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SpExec.WebDrive.Client.WebDriveServer.UploadToken UploadTokenField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.UploadToken UploadToken {
            get {
                return this.UploadTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.UploadTokenField, value) != true)) {
                    this.UploadTokenField = value;
                    this.RaisePropertyChanged("UploadToken");
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WebDriveFileInfoWithDictationId", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class WebDriveFileInfoWithDictationId : SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid DictationIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid DictationId {
            get {
                return this.DictationIdField;
            }
            set {
                if ((this.DictationIdField.Equals(value) != true)) {
                    this.DictationIdField = value;
                    this.RaisePropertyChanged("DictationId");
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="XmlFileInfoWithHash", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class XmlFileInfoWithHash : SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash {
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadToken", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class UploadToken : SpExec.WebDrive.Client.WebDriveServer.FileTransferTokenBase {
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FileTransferTokenBase", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.UploadToken))]
    public partial class FileTransferTokenBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DictationChangedOnServerFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class DictationChangedOnServerFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MainDocumentNotFoundFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class MainDocumentNotFoundFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SubscriptionSuspendedFault", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class SubscriptionSuspendedFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserSettingsContext", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class UserSettingsContext : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetChangesResult", Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service")]
    public partial class GetChangesResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithDictationId[] FilesToDownload { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash[] FilesToDelete { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/SpExec.WebDrive.WebRole.Service", ConfigurationName="WebDriveServer.IWebDriveService")]
    public interface IWebDriveService {
        
        [System.ServiceModel.OperationContractAttribute()]
        SpExec.WebDrive.Client.WebDriveServer.UserSettingsContext LogOn(int subscriptionId);
        
        [System.ServiceModel.OperationContractAttribute()]
        SpExec.WebDrive.Client.WebDriveServer.GetChangesResult GetChanges(int subscriptionId, System.Guid webfolderId, System.Nullable<System.Guid> dictationId, SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoWithHash[] clientFiles);
        
        [System.ServiceModel.OperationContractAttribute()]
        [System.ServiceModel.FaultContractAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.DictationChangedOnServerFault))]
        [System.ServiceModel.FaultContractAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.MainDocumentNotFoundFault))]
        [System.ServiceModel.FaultContractAttribute(typeof(SpExec.WebDrive.Client.WebDriveServer.SubscriptionSuspendedFault))]
        void UploadFile(int subscriptionId, System.Guid webfolderId, System.Guid dictationId, SpExec.WebDrive.Client.WebDriveServer.WebDriveFileClientStatusForUpload fileStatus, byte[] content);
        
        [System.ServiceModel.OperationContractAttribute()]
        byte[] DownloadFile(int subscriptionId, System.Guid webfolderId, SpExec.WebDrive.Client.WebDriveServer.WebDriveFileInfoBase file);
        
        [System.ServiceModel.OperationContractAttribute()]
        void DeleteDictation(int subscriptionId, System.Guid webfolderId, System.Guid dictationId);
    }
}
