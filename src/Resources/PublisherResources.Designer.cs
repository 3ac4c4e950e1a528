namespace Publisher.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PublisherResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PublisherResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Publisher.Resources.PublisherResources", typeof(PublisherResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AskCompactMedia {
            get {
                return ResourceManager.GetString("AskCompactMedia", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string CannotConnectToServer {
            get {
                return ResourceManager.GetString("CannotConnectToServer", resourceCulture);
            }
        }
        
        internal static string CanNotCreateWildcard {
            get {
                return ResourceManager.GetString("CanNotCreateWildcard", resourceCulture);
            }
        }
        
        internal static string CanNotFindProductPublication {
            get {
                return ResourceManager.GetString("CanNotFindProductPublication", resourceCulture);
            }
        }
        
        internal static string CanNotMakeCopyPublication {
            get {
                return ResourceManager.GetString("CanNotMakeCopyPublication", resourceCulture);
            }
        }
        
        internal static string CatalogVersion {
            get {
                return ResourceManager.GetString("CatalogVersion", resourceCulture);
            }
        }
        
        internal static string CheckingFiles {
            get {
                return ResourceManager.GetString("CheckingFiles", resourceCulture);
            }
        }
        
        internal static string CheckingUploadedFiles {
            get {
                return ResourceManager.GetString("CheckingUploadedFiles", resourceCulture);
            }
        }
        
        internal static string ChooseAFolder {
            get {
                return ResourceManager.GetString("ChooseAFolder", resourceCulture);
            }
        }
        
        internal static string ChooseComponent {
            get {
                return ResourceManager.GetString("ChooseComponent", resourceCulture);
            }
        }
        
        internal static string ChooseComponentFolder {
            get {
                return ResourceManager.GetString("ChooseComponentFolder", resourceCulture);
            }
        }
        
        internal static string CleanTempFolder {
            get {
                return ResourceManager.GetString("CleanTempFolder", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string CompactMedia {
            get {
                return ResourceManager.GetString("CompactMedia", resourceCulture);
            }
        }
        
        internal static string CompactPublicationCopy {
            get {
                return ResourceManager.GetString("CompactPublicationCopy", resourceCulture);
            }
        }
        
        internal static string Component {
            get {
                return ResourceManager.GetString("Component", resourceCulture);
            }
        }
        
        internal static string Components {
            get {
                return ResourceManager.GetString("Components", resourceCulture);
            }
        }
        
        internal static string ConnectingOnServices {
            get {
                return ResourceManager.GetString("ConnectingOnServices", resourceCulture);
            }
        }
        
        internal static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        internal static string ContinuePublication {
            get {
                return ResourceManager.GetString("ContinuePublication", resourceCulture);
            }
        }
        
        internal static string CopingFiles {
            get {
                return ResourceManager.GetString("CopingFiles", resourceCulture);
            }
        }
        
        internal static string CopyingFiles {
            get {
                return ResourceManager.GetString("CopyingFiles", resourceCulture);
            }
        }
        
        internal static string DestFolder {
            get {
                return ResourceManager.GetString("DestFolder", resourceCulture);
            }
        }
        
        internal static string DontHaveComponentsForThisProduct {
            get {
                return ResourceManager.GetString("DontHaveComponentsForThisProduct", resourceCulture);
            }
        }
        
        internal static string DownloadingComponents {
            get {
                return ResourceManager.GetString("DownloadingComponents", resourceCulture);
            }
        }
        
        internal static string ErrorIdentifyZentato {
            get {
                return ResourceManager.GetString("ErrorIdentifyZentato", resourceCulture);
            }
        }
        
        internal static string ErrorToPublish {
            get {
                return ResourceManager.GetString("ErrorToPublish", resourceCulture);
            }
        }
        
        internal static string ErrorUpdatingPublisher {
            get {
                return ResourceManager.GetString("ErrorUpdatingPublisher", resourceCulture);
            }
        }
        
        internal static string ExistOtherPublisherInProcess {
            get {
                return ResourceManager.GetString("ExistOtherPublisherInProcess", resourceCulture);
            }
        }
        
        internal static string Finalizing {
            get {
                return ResourceManager.GetString("Finalizing", resourceCulture);
            }
        }
        
        internal static string FinalizingPublication {
            get {
                return ResourceManager.GetString("FinalizingPublication", resourceCulture);
            }
        }
        
        internal static string HasBeenExcededNumberMaxPublications {
            get {
                return ResourceManager.GetString("HasBeenExcededNumberMaxPublications", resourceCulture);
            }
        }
        
        internal static string Informations {
            get {
                return ResourceManager.GetString("Informations", resourceCulture);
            }
        }
        
        internal static string InvalidFilesFound {
            get {
                return ResourceManager.GetString("InvalidFilesFound", resourceCulture);
            }
        }
        
        internal static string IsOutdatedZentatoVersionQuestion {
            get {
                return ResourceManager.GetString("IsOutdatedZentatoVersionQuestion", resourceCulture);
            }
        }
        
        internal static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NotFoundComponents {
            get {
                return ResourceManager.GetString("NotFoundComponents", resourceCulture);
            }
        }
        
        internal static string NotFoundComponentTypes {
            get {
                return ResourceManager.GetString("NotFoundComponentTypes", resourceCulture);
            }
        }
        
        internal static string NotFoundProduct {
            get {
                return ResourceManager.GetString("NotFoundProduct", resourceCulture);
            }
        }
        
        internal static string NotFoundPublisherIni {
            get {
                return ResourceManager.GetString("NotFoundPublisherIni", resourceCulture);
            }
        }
        
        internal static string NotHaveFilesToUpload {
            get {
                return ResourceManager.GetString("NotHaveFilesToUpload", resourceCulture);
            }
        }
        
        internal static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        internal static string OutdatedZentato {
            get {
                return ResourceManager.GetString("OutdatedZentato", resourceCulture);
            }
        }
        
        internal static string Packing {
            get {
                return ResourceManager.GetString("Packing", resourceCulture);
            }
        }
        
        internal static string PathToSaveCopyDeniedPermission {
            get {
                return ResourceManager.GetString("PathToSaveCopyDeniedPermission", resourceCulture);
            }
        }
        
        internal static string PathToSaveCopyInvalid {
            get {
                return ResourceManager.GetString("PathToSaveCopyInvalid", resourceCulture);
            }
        }
        
        internal static string PreparingFiles {
            get {
                return ResourceManager.GetString("PreparingFiles", resourceCulture);
            }
        }
        
        internal static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        internal static string ProcessingFiles {
            get {
                return ResourceManager.GetString("ProcessingFiles", resourceCulture);
            }
        }
        
        internal static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        internal static string ZentatoVersion {
            get {
                return ResourceManager.GetString("ZentatoVersion", resourceCulture);
            }
        }
        
        internal static string PublicationCancelled {
            get {
                return ResourceManager.GetString("PublicationCancelled", resourceCulture);
            }
        }
        
        internal static string PublicationDone {
            get {
                return ResourceManager.GetString("PublicationDone", resourceCulture);
            }
        }
        
        internal static string Publish {
            get {
                return ResourceManager.GetString("Publish", resourceCulture);
            }
        }
        
        internal static string PublisherIsShuttingDown {
            get {
                return ResourceManager.GetString("PublisherIsShuttingDown", resourceCulture);
            }
        }
        
        internal static string PublisherLocked {
            get {
                return ResourceManager.GetString("PublisherLocked", resourceCulture);
            }
        }
        
        internal static string Publishing {
            get {
                return ResourceManager.GetString("Publishing", resourceCulture);
            }
        }
        
        internal static string SaveCopy {
            get {
                return ResourceManager.GetString("SaveCopy", resourceCulture);
            }
        }
        
        internal static string SaveCopyPublish {
            get {
                return ResourceManager.GetString("SaveCopyPublish", resourceCulture);
            }
        }
        
        internal static string SavingCopy {
            get {
                return ResourceManager.GetString("SavingCopy", resourceCulture);
            }
        }
        
        internal static string SearchComponent {
            get {
                return ResourceManager.GetString("SearchComponent", resourceCulture);
            }
        }
        
        internal static string SelectComponent {
            get {
                return ResourceManager.GetString("SelectComponent", resourceCulture);
            }
        }
        
        internal static string SelectSaveCopy {
            get {
                return ResourceManager.GetString("SelectSaveCopy", resourceCulture);
            }
        }
        
        internal static string SelectSourceFolder {
            get {
                return ResourceManager.GetString("SelectSourceFolder", resourceCulture);
            }
        }
        
        internal static string SourceFolder {
            get {
                return ResourceManager.GetString("SourceFolder", resourceCulture);
            }
        }
        
        internal static string Starting {
            get {
                return ResourceManager.GetString("Starting", resourceCulture);
            }
        }
        
        internal static string TherePublicationOfProgram {
            get {
                return ResourceManager.GetString("TherePublicationOfProgram", resourceCulture);
            }
        }
        
        internal static string TherePublicationsOfProgramToContinue {
            get {
                return ResourceManager.GetString("TherePublicationsOfProgramToContinue", resourceCulture);
            }
        }
        
        internal static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        internal static string UnableCompletePublicationComponent {
            get {
                return ResourceManager.GetString("UnableCompletePublicationComponent", resourceCulture);
            }
        }
        
        internal static string UnableConnectServer {
            get {
                return ResourceManager.GetString("UnableConnectServer", resourceCulture);
            }
        }
        
        internal static string UnableLoadInfoCompatibilitiesRequired {
            get {
                return ResourceManager.GetString("UnableLoadInfoCompatibilitiesRequired", resourceCulture);
            }
        }
        
        internal static string UnableLoadInfoLibrariesUsed {
            get {
                return ResourceManager.GetString("UnableLoadInfoLibrariesUsed", resourceCulture);
            }
        }
        
        internal static string UnableStartUpdate {
            get {
                return ResourceManager.GetString("UnableStartUpdate", resourceCulture);
            }
        }
        
        internal static string UnableToAuthenticate {
            get {
                return ResourceManager.GetString("UnableToAuthenticate", resourceCulture);
            }
        }
        
        internal static string UploadingFiles {
            get {
                return ResourceManager.GetString("UploadingFiles", resourceCulture);
            }
        }
        
        internal static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        internal static string Wait {
            get {
                return ResourceManager.GetString("Wait", resourceCulture);
            }
        }
        
        internal static string WantCancel {
            get {
                return ResourceManager.GetString("WantCancel", resourceCulture);
            }
        }
        
        internal static string WantClose {
            get {
                return ResourceManager.GetString("WantClose", resourceCulture);
            }
        }
        
        internal static string WantCreateWildcard {
            get {
                return ResourceManager.GetString("WantCreateWildcard", resourceCulture);
            }
        }
        
        internal static string WantSaveLocalCopy {
            get {
                return ResourceManager.GetString("WantSaveLocalCopy", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        internal static string YouDontHavePermissions {
            get {
                return ResourceManager.GetString("YouDontHavePermissions", resourceCulture);
            }
        }
    }
}
