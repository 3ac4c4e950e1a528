/*
 * Maps a component type to the PublicationProcess subclass that publishes it. Every process it
 * returns shares the same worker, DoWork event args, progress info and component view model, all
 * supplied once to the constructor. The overloads for Component and ComponentType reduce to the
 * eComponentType switch.
 */
using Zentato.Entities;
using Zentato.Entities.Enums;
using Zentato.Publication.Entities;
using Publisher.ViewModels;
using System.ComponentModel;

namespace Publisher.Process
{
    public class PublicationProcessFactory
    {
        /// <summary>
        /// Kept only so each process built by Fabricate gets the same instance.
        /// </summary>
        private BackgroundWorker _worker;
        private DoWorkEventArgs _eventWorker;
        private PublicationProgressInfo _progressInfo;
        private ComponentViewModel _component;

        public PublicationProcessFactory(BackgroundWorker worker, DoWorkEventArgs e, PublicationProgressInfo progressInfo, ComponentViewModel component)
        {
            _worker = worker;
            _eventWorker = e;
            _progressInfo = progressInfo;
            _component = component;
        }

        /// <summary>
        /// Reads component.ComponentType.eComponentType, so the component and its ComponentType
        /// must not be null.
        /// </summary>
        public PublicationProcess Fabricate(Zentato.Entities.Component component) { return Fabricate(component.ComponentType.eComponentType); }
        public PublicationProcess Fabricate(ComponentType componentType) { return Fabricate(componentType.eComponentType); }
        public PublicationProcess Fabricate(eComponentType type)
        {
            switch (type)
            {
                case eComponentType.Program:
                    return new ProgramPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.System:
                    return new SystemPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.Plugin:
                    return new PluginPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                // Library and Extralibrary share LibraryPublicationProcess.
                case eComponentType.Library:
                case eComponentType.Extralibrary:
                    return new LibraryPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.FreeComponent:
                    return new GeneralPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.CodeOnly:
                    return new InvisibleComponentPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.Catalog:
                    return new CatalogPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.Tools:
                    return new ToolPublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                case eComponentType.Core:
                    return new SystemCorePublicationProcess(_worker, _eventWorker, _progressInfo, _component);

                // Any other type gives null, so callers must check the result before using it.
                default:
                    return null;
            }

        }

    }
}
