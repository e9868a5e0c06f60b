using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Documents.Data
{
    /// <summary>
    /// Контекст данных для менеджера документов
    /// </summary>
    internal class DataContext
    {
        /// <summary>
        /// Глобальный контекст приложения
        /// </summary>
        private readonly IInfrastructure _infr;

        /// <summary>
        /// Найденные документы для текущих условий поиска
        /// </summary>
        private readonly List<Doc> _documents = [];
        /// <summary>
        /// Read-only view over the cached list. It changes only through LoadData, Clear and the tag
        /// methods below.
        /// </summary>
        public IReadOnlyCollection<Doc> Documents => _documents;

        /// <summary>
        /// Найденные тэги для текущих условий поиска
        /// </summary>
        private readonly List<CustomTag> _tags = [];
        public IReadOnlyCollection<CustomTag> Tags => _tags;

        /// <summary>
        /// Конструктор
        /// </summary>
        public DataContext(IInfrastructure infr)
        {
            _infr = infr;
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void Clear()
        {
            // Only the in-memory cache is cleared; the database is untouched.
            _documents.Clear();
            _tags.Clear();
        }

        /// <summary>
        /// Найти документ в текущем списке по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Документ, или нул, если не найден</returns>
        public Doc? FindDoc(Guid id) => _documents.Find(it => it.Id == id);

        /// <summary>
        /// Найти тэг в текущем списке по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Тэг, или нул, если не найден</returns>
        public CustomTag? FindTag(Guid id) => _tags.Find(it => it.Id == id);

        /// <summary>
        /// Загрузить данные из общей таблицы документов
        /// </summary>
        public async Task LoadData()
        {
            // Clearing first makes a reload replace the cache rather than append to it. If a query
            // throws, the lists keep what was loaded up to that point.
            Clear();
            // One connection serves all three queries and is disposed when the method returns.
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            // Sorted by name, so Documents keeps name order.
            var docs = connection.DbConnection.QueryAsync<DocumentDto>(
                "SELECT id, doc_type, name, user_id, group_id FROM oik_doc ORDER BY name")
                .ConfigureAwait(false);
            foreach (var doc in await docs)
            {
                _documents.Add(new Doc(doc));
            }
            var tags = connection.DbConnection.QueryAsync<TagDto>(
                "SELECT id, name, istop FROM oik_doctag ORDER BY name")
                .ConfigureAwait(false);
            foreach (var tag in await tags)
            {
                _tags.Add(new CustomTag(tag));
            }
            // Links are read last because they are resolved against the documents and tags loaded
            // just above.
            var tagDocLink = connection.DbConnection.QueryAsync<TagDocDto>(
                "SELECT tag_id, doc_id FROM oik_doctag_doc")
                .ConfigureAwait(false);
            foreach (var it in await tagDocLink)
            {
                // A link whose tag or document is not in the loaded lists is skipped without
                // error.
                var tag = FindTag(it.TagId);
                if (tag == null) continue;
                var doc = FindDoc(it.DocId);
                // EnsureTags().Add does not check for duplicates, so a repeated link row attaches
                // the same tag twice.
                doc?.EnsureTags().Add(tag);
            }
        }

        /// <summary>
        /// Добавить пользовательский тэг
        /// </summary>
        /// <param name="name">Имя тэга</param>
        /// <param name="isTop">Закреплен</param>
        /// <returns>Тэг, или нул при ошибке</returns>
        public async Task<CustomTag?> AddTag(string name, bool isTop)
        {
            // The Guid is created here on the client, not by the database.
            var dto = new TagDto
            {
                Id = Guid.NewGuid(),
                Name = name,
                IsTop = isTop,
            };
            return await AddTag(dto);
        }

        /// <summary>
        /// Добавить пользовательский тэг
        /// </summary>
        /// <param name="dto">Данные</param>
        /// <returns>Тэг, или нул при ошибке</returns>
        public async Task<CustomTag?> AddTag(TagDto dto)
        {
            // Database first: the tag reaches Tags only if the insert did not throw.
            var tag = await DbInsertTagEx(dto);
            _tags.Add(tag);
            return tag;
        }

        /// <summary>
        /// Удалить пользовательский тэг
        /// </summary>
        /// <param name="id">Идентификатор тэга</param>
        public async Task RemoveTag(Guid id)
        {
            // Database first: if the delete throws, the cache stays unchanged.
            await DbDeleteTag(id);
            var orgTag = FindTag(id);
            // A tag missing from the cache needs no further work after the database delete.
            if (orgTag == null) return;
            _tags.Remove(orgTag);
            foreach (var doc in _documents)
            {
                // Documents that never had tags have a null Tags list and are skipped.
                doc.Tags?.RemoveAll(it => it.Id == id);
            }
        }

        /// <summary>
        /// Присоединить документ к пользовательскому тэгу
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <param name="tag">Тэг</param>
        public async Task AddTagToDocument(Doc doc, CustomTag tag)
        {
            var dto = new TagDocDto
            {
                DocId = doc.Id,
                TagId = tag.Id
            };
            // Database first, then cache. The cached list is appended without a duplicate check.
            await DbInsertTagToDocument(dto);
            doc.EnsureTags().Add(tag);
        }

        /// <summary>
        /// Отключить документ от пользовательского тэга
        /// </summary>
        /// <param name="docId">Идентификатор документа</param>
        /// <param name="tagId">Идентификатор тэга</param>
        public async Task RemoveTagFromDocument(Guid docId, Guid tagId)
        {
            // If the document is not cached, only the database row changes.
            await DbDeleteTagFromDocument(docId, tagId);
            var doc = FindDoc(docId);
            doc?.Tags?.RemoveAll(it => it.Id == tagId);
        }

        /// <summary>
        /// Сохранить пользовательский тэг
        /// </summary>
        /// <param name="name">Имя тэга</param>
        /// <param name="isTop">Закреплен</param>
        public async Task<CustomTag?> DbInsertTagEx(string name, bool isTop)
        {
            // Same as AddTag(name, isTop), except the new tag is not added to Tags.
            var dto = new TagDto
            {
                Id = Guid.NewGuid(),
                Name = name,
                IsTop = isTop,
            };
            return await DbInsertTagEx(dto);
        }

        /// <summary>
        /// Сохранить пользовательский тэг
        /// </summary>
        /// <param name="dto">Данные</param>
        public async Task<CustomTag?> DbInsertTagEx(TagDto dto)
        {
            // The returned tag is built from dto and is not put into the cache.
            await DbInsertTag(dto);
            return new CustomTag(dto);
        }

        /// <summary>
        /// Сохранить пользовательский тэг
        /// </summary>
        /// <param name="dto">Данные</param>
        public async Task DbInsertTag(TagDto dto)
        {
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            await connection.DbConnection.ExecuteAsync(
                    "INSERT INTO oik_doctag(id, name, istop) " +
                    "VALUES(@Id, @Name, @IsTop)",
                    dto);
        }

        /// <summary>
        /// Обновить пользовательский тэг в БД
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="name">Имя тэга</param>
        /// <param name="isTop">Закреплен</param>
        public async Task DbUpdateTag(Guid id, string name, bool isTop)
        {
            // Writes both name and istop. The cached CustomTag is not changed here.
            var dto = new TagDto
            {
                Id = id,
                Name = name,
                IsTop = isTop,
            };
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            await connection.DbConnection.ExecuteAsync(
                    "UPDATE oik_doctag SET name = @Name, istop = @IsTop WHERE id = @Id",
                    dto)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Обновить пользовательский тэг в БД
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="name">Имя тэга</param>
        public async Task DbUpdateTag(Guid id, string name)
        {
            // Only name is written. The unset IsTop in dto is not used by this statement.
            var dto = new TagDto
            {
                Id = id,
                Name = name,
            };
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            await connection.DbConnection.ExecuteAsync(
                    "UPDATE oik_doctag SET name = @Name WHERE id = @Id",
                    dto)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Обновить пользовательский тэг в БД
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="isTop">Закреплен</param>
        public async Task DbUpdateTag(Guid id, bool isTop)
        {
            // Only istop is written. The unset Name in dto is not used by this statement.
            var dto = new TagDto
            {
                Id = id,
                IsTop = isTop,
            };
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            await connection.DbConnection.ExecuteAsync(
                    "UPDATE oik_doctag SET istop = @IsTop WHERE id = @Id",
                    dto)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Удалить пользовательский тэг из БД
        /// </summary>
        /// <param name="id">Идентификатор</param>
        public async Task DbDeleteTag(Guid id)
        {
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            // Anonymous object supplies @Id to Dapper.
            var args = new { Id = id };
            await connection.DbConnection.ExecuteAsync(
                    "DELETE FROM oik_doctag WHERE id=@Id",
                    args)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Присоединить документ к пользовательскому тэгу
        /// </summary>
        /// <param name="dto">Данные</param>
        public async Task DbInsertTagToDocument(TagDocDto dto)
        {
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            await connection.DbConnection.ExecuteAsync(
                    "INSERT INTO oik_doctag_doc(tag_id, doc_id) VALUES(@TagId, @DocId)",
                    dto)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Отключить документ от пользовательского тэга
        /// </summary>
        /// <param name="docId">Идентификатор документа</param>
        /// <param name="tagId">Идентификатор тэга</param>
        public async Task DbDeleteTagFromDocument(Guid docId, Guid tagId)
        {
            using var connection = _infr.CreateOikSqlConnection();
            await connection.OpenAsync().ConfigureAwait(false);
            // If the pair is not linked, the statement affects zero rows and does not throw.
            await connection.DbConnection.ExecuteAsync(
                    "DELETE FROM oik_doctag_doc " +
                    "WHERE tag_id=@TagId AND doc_id=@DocId",
                    new { TagId = tagId, DocId = docId })
                .ConfigureAwait(false);
        }
    }
}
