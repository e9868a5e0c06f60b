using System.Text;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// The client's cache of what it reads from the database once per login: the user's and the
    /// application's settings, the presentation (name and glyph) of the widget groups, the user's
    /// pages (bookmarks), bar templates and saved UI settings, the event tags, the TM status and
    /// analog classes, the placard types and the CIM model. Assigning settings, and every change made through the update
    /// APIs, stores them in the database too.
    /// </summary>
    public partial class DataContext
    {
        private readonly Infrastructure _infr;
        private readonly Dictionary<uint, PresentationItem> _presentationItems = new();
        private readonly Dictionary<Guid, PageDto> _ownPages = new();
        private readonly Dictionary<Guid, PageDto> _foreignPages = new();
        private readonly Dictionary<Guid, BarsTemplateDto> _barsTemplates = new();
        private readonly Dictionary<string, DbUiItemDto> _uiItems = new();
        private readonly Dictionary<Guid, TmEventTag> _eventTags = new();
        private readonly Dictionary<int, TmClassStatus> _tmStatusesClasses = new();
        private readonly Dictionary<int, TmClassAnalog> _tmAnalogsClasses = new();
        private readonly Dictionary<int, PlacardType> _placardTypes = new();
        private UserSettingsDto _userSettings;
        private AppSettingsDto _appSettings;

        public DataContext(Infrastructure infr)
        {
            _infr = infr;
            PageUpdateApi = new PageApi(this);
            BarsTemplateUpdateApi = new BarsTemplateApi(this);
            UiSettingsUpdateApi = new UiSettingsApi(this);
        }

        public IReadOnlyDictionary<uint, PresentationItem> PresentationItems => _presentationItems;

        /// <summary>The user's own pages, by id.</summary>
        public IReadOnlyDictionary<Guid, PageDto> OwnPageCollection => _ownPages;

        /// <summary>The pages other users made public, by id (their order is the user's own).</summary>
        public IReadOnlyDictionary<Guid, PageDto> ForeignPageCollection => _foreignPages;

        public PageApi PageUpdateApi { get; }

        public IReadOnlyDictionary<Guid, BarsTemplateDto> BarsTemplateCollection => _barsTemplates;

        public BarsTemplateApi BarsTemplateUpdateApi { get; }

        /// <summary>The user's saved UI settings (grid layouts), by their id.</summary>
        public IReadOnlyDictionary<string, DbUiItemDto> UiItemCollection => _uiItems;

        public UiSettingsApi UiSettingsUpdateApi { get; }

        public IReadOnlyDictionary<Guid, TmEventTag> EventTags => _eventTags;

        public IReadOnlyDictionary<int, TmClassStatus> TmStatusesClasses => _tmStatusesClasses;

        public IReadOnlyDictionary<int, TmClassAnalog> TmAnalogsClasses => _tmAnalogsClasses;

        /// <summary>The placard types as read at login (their changes take effect at the next login).</summary>
        public IReadOnlyDictionary<int, PlacardType> PlacardTypes => _placardTypes;

        /// <summary>The CIM model as read at login.</summary>
        public CimModelSnapshot CimModel { get; private set; }

        /// <summary>Reads the settings of the logged-in user and of the application, and the collections.</summary>
        public Task LoadData() => Task.Run(async () =>
        {
            var db = _infr.DbService;
            db.DbReadUserSettings(out var userSettings);
            db.DbReadAppSettings(out var appSettings);
            _userSettings = userSettings;
            _appSettings = appSettings;

            _ownPages.Clear();
            _foreignPages.Clear();
            foreach (var page in db.DbReadPages())
                (page.IsMy ? _ownPages : _foreignPages)[page.Id] = page;

            _barsTemplates.Clear();
            foreach (var item in db.ReadEventsFilterTemplates(DbService.ItemContentIsBarsTemplate))
                _barsTemplates[item.Id] = new BarsTemplateDto
                {
                    Id = item.Id, Name = item.Name, OwnerId = item.OwnerId, OrderIx = item.OrderIx,
                    IsLocked = item.IsLocked, XmlContent = item.XmlContent,
                };

            _uiItems.Clear();
            foreach (var item in db.DbReadUiItems())
                _uiItems[item.Id] = item;

            // The tags come in their stored order; their order numbers follow it, from 1.
            _eventTags.Clear();
            var orderIx = 1;
            foreach (var tag in await db.GetEventsTags())
            {
                tag.OrderIx = orderIx++;
                _eventTags[tag.Id] = tag;
            }

            _tmStatusesClasses.Clear();
            foreach (var statusClass in await _infr.OikDataApi.GetStatusesClasses())
                _tmStatusesClasses[statusClass.Id] = statusClass;
            _tmAnalogsClasses.Clear();
            foreach (var analogClass in await _infr.OikDataApi.GetAnalogsClasses())
                _tmAnalogsClasses[analogClass.Id] = analogClass;

            _placardTypes.Clear();
            foreach (var placardType in await db.GetPlacardTypes())
                _placardTypes[placardType.Id] = placardType;

            CimModel = await db.DbReadCimModel();
        });

        public UserSettingsDto GetUserSettings() => _userSettings ??= new UserSettingsDto();

        public AppSettingsDto GetAppSettings() => _appSettings ??= new AppSettingsDto();

        public void AssignUserSettings(UserSettingsDto dto)
        {
            _userSettings = dto;
            _infr.DbService.DbUpdateUserSettings(dto);
        }

        public void AssignAppSettings(AppSettingsDto dto)
        {
            _appSettings = dto;
            _infr.DbService.DbUpdateAppSettings(dto);
        }

        /// <summary>Sets the name and glyph a widget group shows (no glyph: default).</summary>
        public void ReplacePresentationItem(uint id, string displayName, char glyph = default)
        {
            _presentationItems[id] = new PresentationItem { DisplayName = displayName, Glyph = glyph };
        }

        #region Event tags

        /// <summary>Stores a new tag after the others.</summary>
        public Task AddEventTag(TmEventTag tag) => Task.Run(() =>
        {
            tag.OrderIx = _eventTags.Count == 0 ? 1 : _eventTags.Values.Max(it => it.OrderIx) + 1;
            _infr.DbService.DbInsertEventTag(tag);
            _eventTags[tag.Id] = tag;
        });

        public Task UpdateEventTagName(TmEventTag tag, string newName) => Task.Run(() =>
        {
            _infr.DbService.DbUpdateEventTagName(tag.Id, newName);
            tag.Name = newName;
            if (_eventTags.TryGetValue(tag.Id, out var stored))
                stored.Name = newName;
        });

        public Task DeleteEventTag(TmEventTag tag) => Task.Run(() =>
        {
            _infr.DbService.DbDeleteEventTag(tag.Id);
            _eventTags.Remove(tag.Id);
        });

        /// <summary>Stores the tags' new order numbers.</summary>
        public void ReorderEventTags(List<TmEventTag> tags)
        {
            _infr.DbService.DbUpdateEventTagsOrder(tags);
            foreach (var tag in tags)
                if (_eventTags.TryGetValue(tag.Id, out var stored))
                    stored.OrderIx = tag.OrderIx;
        }

        #endregion

        /// <summary>Changes to the user's pages (bookmarks): stored, and kept in the collections.</summary>
        public sealed class PageApi
        {
            private readonly DataContext _owner;

            internal PageApi(DataContext owner) => _owner = owner;

            private DbService Db => _owner._infr.DbService;

            /// <summary>A new own page of the workspace as it is now.</summary>
            public PageDto Add(IWorkspace workspace, string name)
            {
                var dto = new PageDto
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    OwnerId = _owner._infr.UserService.GetUserId(),
                    ContentInfo = workspace.FullDisplayName,
                    XmlContent = Serialize(workspace),
                    IsMy = true,
                };
                Db.DbInsertPage(dto);
                _owner._ownPages[dto.Id] = dto;
                return dto;
            }

            /// <summary>Replaces the page's content by the workspace as it is now (and its name, when given).</summary>
            public void Update(Guid id, IWorkspace workspace, string name = null)
            {
                var contentInfo = workspace.FullDisplayName;
                var xmlContent = Serialize(workspace);
                Db.DbUpdatePageContent(id, contentInfo, xmlContent);
                if (!_owner._ownPages.TryGetValue(id, out var dto)) return;
                dto.ContentInfo = contentInfo;
                dto.XmlContent = xmlContent;
                if (name == null) return;
                dto.Name = name;
                Db.DbUpdatePageEditableData(dto);
            }

            public void Remove(Guid id)
            {
                Db.DbDeletePage(id);
                _owner._ownPages.Remove(id);
            }

            /// <summary>Stores what the user edits of a page: name, order and public access.</summary>
            public void UpdateEditableData(PageDto dto)
            {
                Db.DbUpdatePageEditableData(dto);
                if (!_owner._ownPages.TryGetValue(dto.Id, out var stored)) return;
                stored.Name = dto.Name;
                stored.OrderIx = dto.OrderIx;
                stored.IsPublic = dto.IsPublic;
            }

            public void UpdateOrderIxForOwn(Guid id, int orderIx)
            {
                Db.DbUpdatePageOrderIx(id, orderIx);
                if (_owner._ownPages.TryGetValue(id, out var dto)) dto.OrderIx = orderIx;
            }

            public void UpdateOrderIxForForeign(Guid id, int orderIx)
            {
                Db.DbUpdateForeignPageOrderIx(id, orderIx);
                if (_owner._foreignPages.TryGetValue(id, out var dto)) dto.OrderIx = orderIx;
            }

            private static string Serialize(IWorkspace workspace)
            {
                var sb = new StringBuilder();
                workspace.SerializeToString(sb, "workspace");
                return sb.ToString();
            }
        }

        /// <summary>Changes to the bar templates: stored (as named items), and kept in the collection.</summary>
        public sealed class BarsTemplateApi
        {
            private readonly DataContext _owner;

            internal BarsTemplateApi(DataContext owner) => _owner = owner;

            /// <summary>A new template of the bars as they are now, after the other unlocked templates.</summary>
            public BarsTemplateDto Add(IGridBar[] bars, string name)
            {
                var sb = new StringBuilder();
                new BarsSerializer().SerializeToString(bars, sb);
                var templates = _owner._barsTemplates.Values;
                var item = new DbNamedItemDto
                {
                    Id = Guid.NewGuid(),
                    ContentType = DbService.ItemContentIsBarsTemplate,
                    Name = name,
                    OwnerId = _owner._infr.UserService.GetUserId(),
                    OrderIx = templates.Where(it => !it.IsLocked).Select(it => it.OrderIx).DefaultIfEmpty(500).Max() + 10,
                    XmlContent = sb.ToString(),
                };
                _owner._infr.DbService.AddNamedItem(item);
                var dto = new BarsTemplateDto
                {
                    Id = item.Id, Name = item.Name, OwnerId = item.OwnerId, OrderIx = item.OrderIx, XmlContent = item.XmlContent,
                };
                _owner._barsTemplates[dto.Id] = dto;
                return dto;
            }

            public void Remove(Guid id)
            {
                _owner._infr.DbService.RemoveNamedItem(id);
                _owner._barsTemplates.Remove(id);
            }

            public void UpdateOrderIx(Guid id, int orderIx)
            {
                if (!_owner._barsTemplates.TryGetValue(id, out var dto)) return;
                _owner._infr.DbService.UpdateNamedItem(id, dto.Name, orderIx);
                dto.OrderIx = orderIx;
            }
        }

        /// <summary>Changes to the user's saved UI settings: stored, and kept in the collection.</summary>
        public sealed class UiSettingsApi
        {
            private readonly DataContext _owner;

            internal UiSettingsApi(DataContext owner) => _owner = owner;

            public DbUiItemDto Save(string id, string xml)
            {
                var dto = new DbUiItemDto { Id = id, Xml1 = xml };
                _owner._infr.DbService.DbSaveUiItem(dto);
                _owner._uiItems[id] = dto;
                return dto;
            }

            public void Remove(string id)
            {
                _owner._infr.DbService.DbDeleteUiItem(id);
                _owner._uiItems.Remove(id);
            }
        }
    }
}
