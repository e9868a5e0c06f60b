using System;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// Фабрика документов
    /// </summary>
    public interface IDocFactory
    {
        /// <summary>
        /// Ид фабрики (!может быть любым. применяется для поиска)
        /// </summary>
        VarKey            FactoryId { get; }
        /// <summary>
        /// Псевдоним фабрики
        /// </summary>
        string            FactoryName { get; }
        /// <summary>
        /// Роли документа
        /// </summary>
        DocumentRoles     DocumentRoles { get; }
        /// <summary>
        /// Есть роль
        /// </summary>
        bool              HasRole(DocumentRole role);
        /// <summary>
        /// Документ д.б. виден в списках
        /// </summary>
        bool              IsShowInLists      { get; }
        /// <summary>
        /// Ид группы фабрик (для группировки групповых списков)
        /// </summary>
        uint              GroupId            { get; set; }
        /// <summary>
        /// Порядковый ид фабрики ( для выстраивоания последовательности в списках)
        /// </summary>
        int               OrderIx            { get; set; }
        /// <summary>
        /// Ид иконки
        /// </summary>
        Uri               IconUri            { get; set; }
        /// <summary>
        /// Правельный глиф для документа
        /// </summary>
        char              Glyph              { get; set; }
        /// <summary>
        /// Модель содержит пустое представление (нет документа)
        /// </summary>
        bool              IsEmptyClass       { get; set; }
        /// <summary>
        /// Хранилище оверлеев
        /// </summary>
        IOverlaysDef      OverlaysDef        { get; }
        /// <summary>
        /// This property is read-write, unlike OverlaysDef and ShowDocConf, which are get-only.
        /// Implementations must accept a replacement after construction.
        /// </summary>
        CustomDef         CustomDef          { get; set; }
        /// <summary>
        /// Конфигурация док-фабрики для документа, который показывается
        /// </summary>
        IShowDocConf      ShowDocConf        { get; }
        /// <summary>
        /// Настройка псевдонимов
        /// </summary>
        void              ConfigureShow(ISingletonService singletonService, string singletonId);
        /// <summary>
        /// Настройка псевдонимов для документов в боковых панелях сплита
        /// </summary>
        void              ConfigureShowForSplit(ISingletonService singletonService, string singletonId, Sides side, double bandWidth);
        /// <summary>
        /// Returns the configuration as IDocFactoryConf. Its SetDocId returns the same interface
        /// type, so settings can be chained starting from this call.
        /// </summary>
        IDocFactoryConf   GetConfUnsafe();
        /// <summary>
        /// Версия кэша оверлеев (при создании установить 0. сделать перезагрузку = 1)
        /// </summary>
        int               OverlaysVersion { get; }
        /// <summary>
        /// Сохранить данные по оверлеям
        /// </summary>
        void              WriteOverlays(string xmlContent);
        /// <summary>
        /// Очистка всех кэшей фабрики (документ не пересоздается)
        /// </summary>
        void              ClearCache();
        /// <summary>
        /// Создать документ (нет возвращаемого значения).
        /// </summary>
        IDocumentBase                       MakeDocument(VarKey docId = null, object documentContext = null, bool waitContent = false, Action<IDocumentBase> customSetup = null);
        /// <summary>
        /// Создать документ (с возвращаемым значением).
        /// </summary>
        TResult                             MakeDocument<TResult>(VarKey docId = null, object documentContext = null, bool waitContent = false, bool inLoading = false, Action<TResult> customSetup = null) where TResult : class, IDocumentBase;
    }

    public interface IDocFactoryConf
    {
        /// <summary>
        /// Returns IDocFactoryConf, so calls can be chained. The contract does not say whether the
        /// same instance is returned, so callers should continue from the returned value.
        /// </summary>
        IDocFactoryConf SetDocId(VarKey docId);
    }
}
