using System;
using System.IO;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using System.Xml.Linq;

namespace AppBaseNs.IO
{
    /*
     * Без умолчального конструктора, но имеются статические методы для чтения
     *     (удобно как в асинхронном, так и синхронном вариантах):
     *     
     *  1) из файла:
     *     var workspace = WorkspaceLoader.BuildWorkspaceFromXmlFile(filePath);
     *     WorkspaceLoader.BuildWorkspaceFromXmlFileAsync(filePath);
     *     
     *  2) из строки:
     *     var workspace = WorkspaceLoader.BuildWorkspaceFromXmlString(xmlString);
     *     WorkspaceLoader.BuildWorkspaceFromXmlStringAsync(xmlString);
     *     
     *  3) из существующего XElement:
     *     var workspace = WorkspaceLoader.BuildWorkspaceFromXElement(docRoot);
     *     WorkspaceLoader.BuildWorkspaceFromXElementAsync(docRoot);
     */

    /// <summary>
    /// Помощник загрузки объекта <see cref="IWorkspace"/> из XML-формата.
    /// </summary>
    public sealed class WorkspaceLoader : IDisposable
    {
        /// <summary>
        /// Адаптер фактической загрузки содержимого рабочего пространства.
        /// </summary>
        private AdapterBase _adapter;

        /// <summary>
        /// Полное имя загружаемого файла.
        /// </summary>
        private string _filePath;


        /// <summary>
        /// Асинхронно создать рабочее пространство из файла формата XML и активировать и загрузить.
        /// Удобно пользоваться из UI, поэтому - холдер.
        /// </summary>
        /// <param name="holder">Холдер в который помещается новое рабочее пространство.
        /// В случае если holder == null, то заменяем на новый, созданный на основании параметров.
        /// Если указанный холдер не null но IsWorkspaceLocked, то генерим новый. (Из-за отложенной загрузки)</param>
        /// <param name="filePath">Полное имя файла рабочего пространства - формат XML</param>
        public static async Task<IWorkspace> BuildAndActivateWorkspaceFromXmlFileAsync(
            IWorkspaceHolder holder,
            string filePath)
        {
            // The XML is parsed on a pool thread. The code after this await places the workspace
            // into the UI.
            var workspace = await BuildWorkspaceFromXmlFileAsync(filePath);
            if (workspace == null)
            {
                return null;
            }

            var inf = IoC.Get<IInfrastructureInternal>();
            // A locked holder that already shows a workspace is left alone, and a fresh unlocked
            // holder is made instead. A locked holder that is still empty gets reused.
            if (holder == null || (holder.IsWorkspaceLocked && holder.Workspace != null))
            {
                holder = inf.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
            }
            holder.Workspace = workspace;

            // The tab is activated before the view exists. WaitViewLoadedAsync below relies on
            // that activation to create the view.
            inf.Shell.ActivateTabWorkspaceHolder(holder, false, -1);

            await workspace.WaitViewLoadedAsync();
            
            // Content is activated only after the view has loaded, so whatever it needs from the
            // view is already there.
            workspace.ForceActivateContent(); 

            return workspace;
        }


        /// <summary>
        /// Асинхронно создать рабочее пространство из файла в формате XML.
        /// </summary>
        /// <param name="filePath">Полное имя файла рабочего пространства-формат XML</param>
        public static Task<IWorkspace> BuildWorkspaceFromXmlFileAsync(string filePath)
        {
            // A missing file and a parse error both come back as a faulted task. They do not show
            // up as a null result.
            return Task.Run(() => BuildWorkspaceFromXmlFile(filePath));
        }


        /// <summary>
        /// Создать рабочее пространство из файла в формате XML.
        /// </summary>
        /// <param name="filePath">Полное имя файла рабочего пространства-формат XML</param>
        public static IWorkspace BuildWorkspaceFromXmlFile(string filePath)
        {
            using (var loader = new WorkspaceLoader())
            {
                return loader.BuildWorkspaceFromXmlFileCore(filePath);
            }
        }


        /// <summary>
        /// Асинхронно создать рабочее пространство из строки в формате XML и активировать его.
        /// </summary>
        /// <param name="text">Строка сериализации с данными в формате XML</param>
        /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
        public static async Task<IWorkspace> BuildAndActivateWorkspaceFromXmlStringAsync(
            IWorkspaceHolder holder,
            string text,
            string        displayName            = null,
            bool          isAddNextToActive  = false,
            LoadOptions   options            = LoadOptions.None
            )
        {
            // This follows the same order as the file variant: parse off the UI thread, bind to a
            // holder, open the tab, wait for the view, then activate the content.
            var workspace = await BuildWorkspaceFromXmlStringAsync(text, options);
            if (workspace == null)
            {
                return null;
            }
            
            // A given display name replaces the one loaded from the XML. Setting Identity makes
            // the short name show that name.
            if (!string.IsNullOrEmpty(displayName))
            {
                workspace.DisplayName           = displayName;
                workspace.ShortDisplayNameType = DisplayNameType.Identity;
            }

            var inf = IoC.Get<IInfrastructureInternal>();
            if (holder == null || (holder.IsWorkspaceLocked && holder.Workspace != null))
            {
                holder = inf.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
            }
            holder.Workspace = workspace;

            // isAddNextToActive decides where the tab goes relative to the tab that is active now.
            inf.Shell.ActivateTabWorkspaceHolder(holder, isAddNextToActive, -1);

            await workspace.WaitViewLoadedAsync();
            
            workspace.ForceActivateContent(); 

            return workspace;
        }


        /// <summary>
        /// Создать рабочее пространство на основании сериализованных данных. Асинхронный метод.
        /// </summary>
        /// <param name="text">Строка сериализации с данными в формате XML</param>
        /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
        public static Task<IWorkspace> BuildWorkspaceFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None)
        {
            return Task.Run(() => BuildWorkspaceFromXmlString(text, options));
        }


        /// <summary>
        /// Создать рабочее пространство на основании сериализованных данных.
        /// </summary>
        /// <param name="text">Строка сериализации с данными в формате XML</param>
        /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
        public static IWorkspace BuildWorkspaceFromXmlString(string text, LoadOptions options = LoadOptions.None)
        {
            using (var loader = new WorkspaceLoader())
            {
                return loader.BuildWorkspaceFromXmlStringCore(text, options);
            }
        }


        /// <summary>
        /// Асинхронно создать рабочее пространство из корневого XML-элемента XElement. Асинхронный метод.
        /// </summary>
        /// <param name="workspacePreferences">Параметры развертывания содержимого рабочего пространства при его активации</param>
        public static async Task<IWorkspace> BuildAndActivateWorkspaceFromXElementAsync(
            IWorkspaceHolder holder,
            XElement element,
            WorkspacePreferences workspacePreferences)
        {
            var workspace = await BuildWorkspaceFromXElementAsync(element);
            if (workspace == null)
            {
                return null;
            }

            var inf = IoC.Get<IInfrastructureInternal>();
            // The holder rule is the same as in the other Build-and-Activate methods: a locked
            // holder that already has a workspace is never overwritten.
            if (holder == null || (holder.IsWorkspaceLocked && holder.Workspace != null))
            {
                holder = inf.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
            }
            holder.Workspace = workspace;

            // This is the one variant that activates through ActivateWorkspaceHolder with
            // preferences instead of opening a tab.
            inf.Shell.ActivateWorkspaceHolder(holder, workspacePreferences);

            await workspace.WaitViewLoadedAsync();
            
            workspace.ForceActivateContent(); 

            return workspace;
        }


        /// <summary>
        /// Асинхронно создать рабочее пространство из корневого XML-элемента XElement. Асинхронный метод.
        /// </summary>
        /// <param name="element">Корневой XML-элемент XElement. Как правило docRoot.</param>
        public static Task<IWorkspace> BuildWorkspaceFromXElementAsync(XElement element)
        {
            return Task.Run(() => BuildWorkspaceFromXElement(element));
        }


        /// <summary>
        /// Создать рабочее пространство из корневого XML-элемента XElement.
        /// </summary>
        /// <param name="element">Корневой XML-элемент XElement. Как правило docRoot.</param>
        public static IWorkspace BuildWorkspaceFromXElement(XElement element)
        {
            using (var loader = new WorkspaceLoader())
            {
                return loader.BuildWorkspaceFromXDocumentCore(element);
            }
        }


        /// <summary>
        /// Infr object
        /// </summary>
        internal IInfrastructureInternal Infr { get; }


        /// <summary>
        /// Результирующий объект на основании данных из xml.
        /// </summary>
        public IWorkspace Workspace { get; private set; }


        /// <summary>
        /// Корневой элемент загрузки. Как правило, docRoot
        /// </summary>
        public XElement DocRoot { get; private set; }


        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="workspace">Результирующий объект.</param>
        /// <param name="docRoot">Корневой xml элемент для загрузки.</param>
        internal WorkspaceLoader(IWorkspace workspace, XElement docRoot) : this()
        {
            // This constructor is for adapters or callers that already hold a workspace. Design
            // mode is switched off before the workspace is handed over.
            workspace.IsDesignMode = false;

            Workspace = workspace;
            DocRoot   = docRoot;
        }


        /// <summary>
        /// Конструктор.
        /// </summary>
        private WorkspaceLoader()
        {
            // The container is resolved at construction time. The loader needs IoC to be ready
            // before any Build method is called.
            Infr = IoC.Get<IInfrastructureInternal>();
        }


        /// <summary>
        /// Создать рабочее пространство из файла в формате XML.
        /// </summary>
        /// <param name="filePath">Полное имя файла рабочего пространства-формат XML</param>
        private IWorkspace BuildWorkspaceFromXmlFileCore(string filePath)
        {
            // This check gives a readable message naming the path. A file deleted between the
            // check and Load still throws from XDocument.Load.
            if (!File.Exists(filePath))
            {
                throw new BelbenoException("Не найден файл: " + filePath);
            }

            _filePath = filePath;
            var doc = XDocument.Load(_filePath);
            return BuildWorkspaceFromXDocumentCore(doc.Root);
        }


        /// <summary>
        /// Создать рабочее пространство на основании сериализованных данных.
        /// </summary>
        /// <param name="text">Строка сериализации с данными в формате XML</param>
        /// <param name="options">Опции загрузки, см. свойство <see cref="XDocument.LoadOptions"/></param>
        private IWorkspace BuildWorkspaceFromXmlStringCore(string text, LoadOptions options)
        {
            var doc = XDocument.Parse(text, options);

            return BuildWorkspaceFromXDocumentCore(doc.Root);
        }


        /// <summary>
        /// Создать рабочее пространство из корневого XML-элемента XElement.
        /// </summary>
        /// <param name="docRoot">Корневой XML-элемент XElement. Как правило docRoot.</param>
        private IWorkspace BuildWorkspaceFromXDocumentCore(XElement docRoot)
        {
            // DocRoot is set before the adapter runs, because AdapterBase.Do reads Loader.DocRoot
            // and Loader.Workspace.
            DocRoot = docRoot;

            if (DocRoot == null)
            {
                throw new SystemException("ERROR");
            }

            // A root without a WorkspaceType attribute loads as a Canvas workspace.
            var workspaceType = WorkspaceType.Canvas;
            var workspaceId   = Guid.Empty;

            // На первом этапе все атрибуты рабочего пространства
            foreach (var attribute in DocRoot.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "WorkspaceType":
                        workspaceType = attribute.Value.Parse(WorkspaceType.Canvas);
                        break;
                    case "WorkspaceId":
                        // Guid.Parse throws on a malformed id, so a damaged WorkspaceId fails the
                        // whole load. An unparsable WorkspaceType does not fail; it falls back to
                        // Canvas.
                        workspaceId = Guid.Parse(attribute.Value);
                        break;
                }
            }

            // The type has to be known before the workspace is created, which is why the
            // attributes are read in this first pass.
            Workspace = Infr.CreateWorkspace(workspaceType);

            // Шаблон "Посетитель" (Visitor).
            _adapter = Workspace.CreateLoaderAdapter(this);
            // A workspace type with no adapter is returned with only its defaults. Even the name
            // and description are not loaded in that case.
            _adapter?.Do();

            return Workspace;
        }

        #region IDisposable Члены

        /// <summary>
        /// Освободить объект.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Освободить объект.
        /// </summary>
        ~WorkspaceLoader()
        {
            Dispose(false);
        }


        /// <summary>
        /// Освободить объект.
        /// </summary>
        /// <param name="disposing">Признак того что необходимо освобождать больше чем неуправляемые ресурсы.</param>
        private void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }


        /// <summary>
        /// Освободить неуправляемые ресурсы.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
        }

        #endregion


        /// <summary>
        /// Базовый класс адаптера для фактической загрузки контейнера рабочего пространства.
        /// Адаптер должен обрабатывать атрибуты внутри своего корневого элемента.
        /// </summary>
        public abstract class AdapterBase
        {
            /// <summary>
            /// Компонент загрузки, который внутри себя содержит корневой элемент.
            /// </summary>
            protected readonly WorkspaceLoader Loader;

            /// <summary>
            /// The infr.
            /// </summary>
            protected readonly IInfrastructure Infr;


            /// <summary>
            /// Конструктор.
            /// </summary>
            protected AdapterBase(WorkspaceLoader loader)
            {
                Infr   = IoC.Get<IInfrastructure>();
                Loader = loader;
            }


            /// <summary>
            /// Просмотреть все элементы корневого контейнера.
            /// Сгруппировать по типам.
            /// </summary>
            public virtual void Do()
            {
                // Обрабатываем все атрибуты корневого элемента.
                foreach (var attribute in Loader.DocRoot.Attributes())
                {
                    // Every root attribute reaches the adapter, including WorkspaceType and
                    // WorkspaceId, which the loader has already used.
                    ProceedTopAttribute(attribute);
                }

                // После обработки атрибутов корневого элемента обрабатываем верхние элементы контейнера.
                Loader.DocRoot.Elements().ForEach(element =>
                 {
                     switch (element.Name.LocalName)
                     {
                         case "WorkspaceName":
                             Loader.Workspace.WorkspaceName = element.Value;
                             break;
                         case "Description":
                             Loader.Workspace.Description = element.Value;
                             break;
                         case "DisplayNameType":
                             // An unparsable DisplayNameType value becomes Content.
                             Loader.Workspace.ShortDisplayNameType = element.Value.Parse(DisplayNameType.Content);
                             break;
                         default:
                             ProceedTopElement(element);
                             break;
                     }
                 });
            }


            /// <summary>
            /// Просмотр атрибутов корневого элемента.
            /// </summary>
            public virtual void ProceedTopAttribute(XAttribute attribute)
            {
                
            }


            /// <summary>
            /// Просмотр элементов корневого контейнера.
            /// </summary>
            public virtual void ProceedTopElement(XElement element)
            {

            }
        }
    }
}
