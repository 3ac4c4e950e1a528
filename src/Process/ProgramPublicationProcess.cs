/*
 * Publishes the main program component. When the component is linked to a product, PreCopy first
 * writes an encrypted bin\Program.data that names the product's library and the executable for its
 * product type. It then builds, stamps, saves and checks the control list as the other processes
 * do. The version is read from bin\zentato.version under the SourceFolder app setting by joining
 * four attributes of its ReleaseInfo element.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Zentato.Update.ExceptionHandler.CustomExceptions;
using Publisher.Infrastructure.App;
using Publisher.Resources;
using Publisher.ViewModels;
using Symeza.Cryptography;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace Publisher.Process
{
    public class ProgramPublicationProcess : PublicationProcess
    {
        const string PROMOBVERSION = @"bin\zentato.version";
        const string RELEASEINFO = "ReleaseInfo";
        const string VERSION = "Version";
        const string REVISION = "Revision";
        const string BUILD = "Build";
        const string COMMIT = "Commit";
        const string DOT = ".";

        public ProgramPublicationProcess(BackgroundWorker worker,
                                        DoWorkEventArgs e,
                                        PublicationProgressInfo progressInfo,
                                        ComponentViewModel component) : base(worker,
                                                                            e,
                                                                            progressInfo,
                                                                            component)
        { }


        public override void PreCopy(string sourceFolder)
        {
            // The component is read from app data, not from the view model passed to the
            // constructor.
            var component = _appInfo.GetData<ComponentViewModel>("Component");
            var compProduct = DataProvider.GetInstance().GetProductRelatedComponent(component.ComponentId);
            // A component with no related product, or with a ProductId of zero or less, skips the
            // Program.data step and goes straight to the control list.
            if (compProduct != null && compProduct.ProductId > 0)
            {
                var product = DataProvider.GetInstance().GetProduct(compProduct.ProductId);
                // The related product must exist and name a library. Only the two handled product
                // types are accepted; any other type throws.
                if (product == null || string.IsNullOrEmpty(product.Library))
                    throw new Exception("Invalid Program Publication");

                if (product.ProductType == ProductType.ZentatoProduction)
                {
                    // Program.data is written into sourceFolder\bin before CreateControlList runs
                    // on the same folder.
                    CreateProgramDataFile(sourceFolder, product.Library, "Zentato.Production.exe");
                }
                else if (product.ProductType == ProductType.ZentatoDesign)
                {
                    CreateProgramDataFile(sourceFolder, product.Library, "ZentatoDesign.exe");
                }
                else
                {
                    throw new Exception("Invalid Program Publication");
                }
            }

            _publicationService.CreateControlList(sourceFolder);

            _publicationService.InsertRequestId();

            //Salvar ControlList
            _publicationService.ComponentFilesList.SaveControlList(AppInfo.TEMPPUBLISHERFOLDER, "ControlList.xml");

            //Faz a checagem de arquivos
            _publicationService.RequestFilesToUpload();
            _componentFilesList = _publicationService.ComponentFilesList;
        }

        public override void Copy(string sourceFolder)
        {
            // Loads the list saved under the request id that PreCopy inserted; RunTempCopy then
            // uses that list with sourceFolder.
            ComponentFilesList componentFilesList = Symeza.DataAccess.Infrastructure.XmlObjectSerializer<ComponentFilesList>.Load(Path.Combine(AppInfo.TEMPPUBLISHERFOLDER,
                                                                                                                              _publicationService.ComponentFilesList.Name,
                                                                                                                              _publicationService.ComponentFilesList.RequestId.ToString()));
            _publicationService.RunTempCopy(componentFilesList, sourceFolder);
        }

        protected override Zentato.Entities.Publication BuildPublication(ComponentFilesList componentFilesList)
        {
            return new Zentato.Entities.Publication()
            {
                Active = false,
                ComponentId = componentFilesList.ComponentID,
                Description = string.Empty,
                Lenght = GetTotalLenght(componentFilesList),
                PublicationDate = DateTime.Now,
                StorageRelativeFilesPath = "files",
                StorageUri = "http://files-cdn.example",
                Version = GetVersion()
            };
        }

        public override string GetVersion()
        {
            // Reads the SourceFolder app setting, not the list's SourceFolder; GetFullPath
            // normalizes the combined path.
            string versionFile = Path.GetFullPath(Path.Combine(_appInfo.GetData<string>("SourceFolder"), PROMOBVERSION));

            if (!File.Exists(versionFile))
                throw new SingleMessageException(PublisherResources.ErrorIdentifyZentato, new FileNotFoundException("Zentato.Version not found"));

            string version = string.Empty;

            foreach (var item in XElement.Load(versionFile).Descendants(RELEASEINFO))
            {
                version = item.Attribute(VERSION).Value + DOT +
                          item.Attribute(REVISION).Value + DOT +
                          item.Attribute(BUILD).Value + DOT +
                          item.Attribute(COMMIT).Value;
            }

            return version;
        }

        private void CreateProgramDataFile(string sourceFolder, string libraryId, string executableName)
        {
            // The file sits in the bin folder of sourceFolder, and any existing copy is deleted
            // before the new one is written.
            string programdata = Path.Combine(sourceFolder, "bin", "Program.data");

            if (File.Exists(programdata))
                File.Delete(programdata);

            // The plain content before encryption is a Configurations root holding LibraryId and
            // ExecutableName elements.
            XElement configurations = new XElement("Configurations",
                new XElement("LibraryId", libraryId),
                new XElement("ExecutableName", executableName));

            var cryptographer = new Cryptographer("CSharp");
            cryptographer.WriteEncryptedFile(configurations.ToString(), programdata);
        }
    }
}
