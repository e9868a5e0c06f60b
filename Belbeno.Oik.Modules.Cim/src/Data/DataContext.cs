/*
 * Keeps an in-memory cache of a CIM network model read from the OIK SQL database, keyed by numeric
 * class id and by resource Guid. EnsureCimClassesLoaded must run first: every resource creation
 * looks up its class and quietly skips rows whose class is unknown. LoadEquipmentContainers then
 * reads substations, voltage levels, bays and other containers in that order, so parents exist
 * before children link to them. Conducting equipment loads on demand through a chain of Ensure
 * methods. Each one takes the object from the cache or builds it from its resource, reads its own
 * row once (guarded by IsDataLoaded), and sets references in both directions.
 */
using AppBaseNs.Interfaces;
using Dapper;
using Serilog;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Cim.Data;

// Контекст данных для доступа к данным модели CIM.
internal class DataContext
{
    // Доступ к сервисам платформы.
    private readonly IInfrastructure _infr;

    // Словарь для быстрого поиска информации о классе по его ID.
    private readonly Dictionary<int, CimClassInfo> _cimClassDict = [];

    // Словарь ресурсов CIM, ключом является ID.
    private readonly Dictionary<Guid, CimResource> _cimResourceDict = [];

    // Словарь объектов CIM, ключом является ID.
    private readonly Dictionary<Guid, CimObjectBase> _cimObjectDict = [];

    // Список контейнеров верхнего уровня.
    private readonly List<EquipmentContainerBase> _equipmentContainers = [];

    /// <summary>
    /// Index into the palette of GetColorForNextVoltage. LoadEquipmentContainers resets it to 0, so
    /// base voltages loaded for the first time in that pass take colors in the order they are met.
    /// </summary>
    private int _nextVoltageColorIndex;

    // Функция сохраняет доступ к сервисам платформы.
    public DataContext (IInfrastructure infr)
    {
        _infr = infr;
    }

    // Функция очищает контейнеры данных.
    public void Clear ()
    {
        // Emptying _cimClassDict makes the next EnsureCimClassesLoaded read the classes again.
        // Until then every class lookup fails and all loads skip their rows.
        _cimClassDict.Clear ();
        _cimResourceDict.Clear ();
        _cimObjectDict.Clear ();
        _equipmentContainers.Clear ();
    }

    // Функция добавляет класс CIM в коллекцию.
    private void AddCimClass (CimClassInfo item)
    {
        // A duplicate id is ignored and the first instance stays, so references already handed out
        // keep pointing at the cached object.
        if (_cimClassDict.ContainsKey (item.Id)) return;
        _cimClassDict.Add (item.Id, item);
    }

    // Функция добавляет ресурс CIM.
    private void AddCimResource (CimResource item)
    {
        if (_cimResourceDict.ContainsKey (item.Id)) return;
        _cimResourceDict.Add (item.Id, item);
    }

    // Функция добавляет объект CIM.
    private void AddCimObject (CimObjectBase item)
    {
        // Objects are keyed by their resource's Guid, so the object and resource dictionaries
        // share one id space.
        if (_cimObjectDict.ContainsKey (item.Resource.Id)) return;
        _cimObjectDict.Add (item.Resource.Id, item);
    }

    // Функция добавляет контейнер оборудования.
    private void AddEquipmentContainer (EquipmentContainerBase item)
    {
        // The guard checks the object dictionary, not the container list. An id already cached as
        // any object is therefore neither added again nor listed as a top-level container.
        if (_cimObjectDict.ContainsKey (item.Resource.Id)) return;
        AddCimObject (item);
        _equipmentContainers.Add (item);
    }

    // Функция возвращает информацию о классе по его ID.
    public CimClassInfo? FindCimClass (int classId)
    {
        if (_cimClassDict.TryGetValue (classId, out var item) == false)
            return null;
        return item;
    }

    // Функция возвращает ресурс CIM по его ID.
    // Если ресурс не найден, то возвращается null.
    public CimResource? FindCimResource (Guid id)
    {
        if (_cimResourceDict.TryGetValue (id, out var resource) == false)
            return null;
        return resource;
    }

    // Функция возвращает объект CIM по его ID.
    // Если ресурс не найден, то возвращается null.
    public CimObjectBase? FindCimObject (Guid id)
    {
        if (_cimObjectDict.TryGetValue (id, out var cimObject) == false)
            return null;
        return cimObject;
    }

    // Функция возвращает контейнер верхнего уровня по его ID.
    public EquipmentContainerBase? FindEquipmentContainer (Guid id)
    {
        // Returns null both when the id is unknown and when the cached object is not a container,
        // such as a terminal or a base voltage.
        if (_cimObjectDict.TryGetValue (id, out var cimObject))
        {
            if (cimObject is EquipmentContainerBase item)
                return item;
        }
        return null;
    }

    // Метод загружает информацию о классах CIM, если она еще не загружена.
    // Считывает данные из БД.
    // Добавляет в контейнер _cimClassDict считанные значения.
    public async Task EnsureCimClassesLoaded ()
    {
        // Any non-empty dictionary counts as loaded, so the table is read once per fill; after
        // Clear it is read again.
        if (_cimClassDict.Count != 0) return;
        using var connection = _infr.CreateOikSqlConnection ();
        await connection.OpenAsync ();
        // The continuation context follows the module-wide InitialModule.DataConfigureAwait
        // setting, as do the other container queries.
        var dtoClasses = await connection.DbConnection.QueryAsync<CimClassDto> ("select * from cim_class").ConfigureAwait (InitialModule.DataConfigureAwait);
        foreach (var dto in dtoClasses)
        {
            var cimClassInfo = new CimClassInfo (dto);
            AddCimClass (cimClassInfo);
        }
    }

    // Метод класса DataContext.
    // Выполняет загрузку базового набора контейнеров: подстанции, уровни напряжения и присоединения.
    // В рамках этого метода выполняются запросы к базе данных для чтения данных о контейнерах.
    // Считанные объекты помещаются в контейнеры _cimObjectDict и _cimResourceDict.
    // При наличии в контейнере объекта, все связи с родительскими объектами также устанавливаются.
    public async Task LoadEquipmentContainers ()
    {
        // Base voltages already loaded return early from EnsureBaseVoltage and keep their color.
        // Only newly loaded ones take palette entries, starting again from index 0.
        _nextVoltageColorIndex = 0;
        // One connection serves all four container queries. Base voltages met along the way open
        // connections of their own.
        using var connection = _infr.CreateOikSqlConnection ();
        await connection.OpenAsync ();
        var sqlSubstations = "select t1.id, t1.class_id, t1.name from cim_resource t1 inner join cim_substation t2 on t2.id = t1.id";
        var substationDtos = await connection.DbConnection.QueryAsync<SubstationDto> (sqlSubstations).ConfigureAwait (InitialModule.DataConfigureAwait);
        foreach (var dto in substationDtos)
        {
            // Ids already cached are skipped, so a repeated call creates no second instance. Rows
            // whose class is missing from _cimClassDict are dropped.
            if (_cimObjectDict.ContainsKey (dto.Id)) continue;
            var cimClass = FindCimClass (dto.ClassId);
            if (cimClass == null) continue;
            // A resource created earlier, for example by EnsureCimResource, is reused so the
            // object and the resource stay one pair.
            if (_cimResourceDict.TryGetValue (dto.Id, out var resource) == false)
            {
                resource = new CimResource (dto.Id, cimClass, dto.Name);
                AddCimResource (resource);
            }
            // CreateTypedObject chooses the concrete type from the class; a row whose class does
            // not yield a Substation is skipped.
            var cimObject = resource.CreateTypedObject () as Substation;
            if (cimObject == null) continue;
            AddEquipmentContainer (cimObject);
        }

        // Voltage levels are read after substations so that FindEquipmentContainer can resolve
        // substation_id to an object already in the cache.
        var sqlVoltageLevels = "select t1.id, t1.class_id, t1.name, t2.substation_id, t2.basevoltage_id, t2.voltage_in_volts from cim_resource t1 inner join cim_voltagelevel t2 on t2.id = t1.id";
        var vlevelDtos = await connection.DbConnection.QueryAsync<VoltageLevelDto> (sqlVoltageLevels).ConfigureAwait (InitialModule.DataConfigureAwait);
        foreach (var dto in vlevelDtos)
        {
            if (_cimObjectDict.ContainsKey (dto.Id)) continue;
            var cimClass = FindCimClass (dto.ClassId);
            if (cimClass == null) continue;
            if (_cimResourceDict.TryGetValue (dto.Id, out var resource) == false)
            {
                resource = new CimResource (dto.Id, cimClass, dto.Name);
                AddCimResource (resource);
            }
            var cimObject = resource.CreateTypedObject ();
            if (cimObject is not VoltageLevel voltageLevel) continue;
            AddEquipmentContainer (voltageLevel);
            if (dto.SubstationId.HasValue)
            {
                // An id that is unknown or not a Substation leaves Substation null and adds no
                // back-link.
                voltageLevel.Substation = FindEquipmentContainer (dto.SubstationId.Value) as Substation;
                voltageLevel.Substation?.VoltageLevels.Add (voltageLevel);
            }
            if (dto.BaseVoltageId.HasValue)
            {
                // The base voltage supplies both the voltage and the display color. A level
                // without a resolvable base voltage keeps its default Color.
                var bv = await EnsureBaseVoltage (dto.BaseVoltageId.Value);
                voltageLevel.BaseVoltage = bv;
                if (bv != null)
                {
                    voltageLevel.VoltageInVolts = bv.VoltageInVolts;
                    voltageLevel.Color = bv.Color;
                }
            }
            // Fallback to the row's own column: a base voltage of 110000 wins, but when it is
            // missing or gives 0 or less, voltage_in_volts is used, and a null column gives the
            // default 0.
            if (voltageLevel.VoltageInVolts <= 0) voltageLevel.VoltageInVolts = dto.VoltageInVolts ?? default;
        }

        // Bays come last among the typed groups, so both their voltage level and their substation
        // can already be found.
        var sqlBays = "select t1.id, t1.class_id, t1.name, t2.substation_id, t2.voltagelevel_id from cim_resource t1 inner join cim_bay t2 on t2.id = t1.id";
        var bayDtos = await connection.DbConnection.QueryAsync<BayDto> (sqlBays).ConfigureAwait (InitialModule.DataConfigureAwait);
        foreach (var dto in bayDtos)
        {
            if (_cimObjectDict.ContainsKey (dto.Id)) continue;
            var cimClass = FindCimClass (dto.ClassId);
            if (cimClass == null) continue;
            if (_cimResourceDict.TryGetValue (dto.Id, out var resource) == false)
            {
                resource = new CimResource (dto.Id, cimClass, dto.Name);
                AddCimResource (resource);
            }
            var cimObject = resource.CreateTypedObject () as Bay;
            if (cimObject == null) continue;
            AddEquipmentContainer (cimObject);

            // A bay is listed under its voltage level when that resolves, and under its
            // substation's Bays only otherwise. Each bay thus sits in at most one parent list,
            // while its Substation reference is set either way.
            bool hasVoltageLevel = false;
            if (dto.VoltageLevelId.HasValue)
            {
                cimObject.VoltageLevel = FindEquipmentContainer (dto.VoltageLevelId.Value) as VoltageLevel;
                if (cimObject.VoltageLevel != null)
                {
                    cimObject.VoltageLevel.Bays.Add (cimObject);
                    hasVoltageLevel = true;
                }
            }
            if (dto.SubstationId.HasValue)
            {
                cimObject.Substation = FindEquipmentContainer (dto.SubstationId.Value) as Substation;
                if (hasVoltageLevel == false)
                    cimObject.Substation?.Bays.Add (cimObject);
            }
        }

        // считывание всех объектов, которые наследуются от EquipmentContainer,
        // но не является подстанциями, уровнями напряжения или присоединениями.
        var sqlOther = "select t1.id, t1.class_id, t1.name from cim_resource t1 " +
            "where t1.class_id NOT IN (1,2,3) " +
            "and exists(select * from cim_class where id = t1.class_id and category=10)";
        // The class ids and category in this query are taken as they stand. Any row also returned
        // by the three typed queries is skipped by the cache check below.
        var otherDtos = await connection.DbConnection.QueryAsync<CimResourceDto> (sqlOther).ConfigureAwait (InitialModule.DataConfigureAwait);
        foreach (var dto in otherDtos)
        {
            if (_cimObjectDict.ContainsKey (dto.Id)) continue;
            var cimClass = FindCimClass (dto.ClassId);
            if (cimClass == null) continue;
            if (_cimResourceDict.TryGetValue (dto.Id, out var resource) == false)
            {
                resource = new CimResource (dto.Id, cimClass, dto.Name);
                AddCimResource (resource);
            }
            // Only objects whose class yields an EquipmentContainerBase are kept; any other type
            // is dropped.
            var cimObject = resource.CreateTypedObject () as EquipmentContainerBase;
            if (cimObject == null) continue;
            AddEquipmentContainer (cimObject);
        }
    }

    // Ассинхроннвя функция
    // - выполняет считывание проводящего элемента и его соседей;
    // - устанавливает связи между считанными объектами;
    // - формирует списки точек подключения объекта.
    public async Task<ConductingEquipment?> EnsureConductingEquipmentWithLinks (Guid conductingEquipmentId)
    {
        // Level 0 loads the equipment itself plus one ring of neighbors reached through its
        // connectivity nodes.
        return await EnsureConductingEquipmentWithLinks (conductingEquipmentId, 0);
    }

    // Ассинхроннвя функция
    // - выполняет считывание списка проводящих элементов и списка связей с соседями;
    // - устанавливает связи между считанными объектами;
    // - формирует списки точек подключения объекта.
    // currentLevel - показывает, сколько группы связей соседей уже считано.
    private async Task<ConductingEquipment?> EnsureConductingEquipmentWithLinks (Guid conductingEquipmentId, int currentLevel)
    {
        // At level 0 the equipment's row, terminals and nodes are read, its neighbors are
        // collected, and each neighbor is visited at level 1. A level-1 visit reads that
        // neighbor's data and stores its own neighbor ids without going deeper. Example: breaker A
        // on node N with disconnector B, where the first call for A loads A, N and B's data. A
        // later call for B then uses B's stored NextLevelIds instead of querying again.
        if (await EnsureCimObject (conductingEquipmentId) is not ConductingEquipment conductingEquipment) return null;

        // IsNextLevelLoaded is set only at the end of a level-0 pass, so an equipment whose ring
        // is complete returns at once.
        if (conductingEquipment.IsNextLevelLoaded == true) return conductingEquipment;
        // Starts from ids recorded by an earlier level-1 visit; they are replaced below when the
        // row still has to be read.
        var linkedIds = conductingEquipment.NextLevelIds;
        if (conductingEquipment.IsDataLoaded == false)
        {
            var neighborIds = new HashSet<Guid> ();
            using var connection = _infr.CreateOikSqlConnection ();
            await connection.OpenAsync ();
            // Dapper binds @Id from the Id property of the Resource object.
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<EquipmentDto> ("select * from cim_equipment where id = @Id", conductingEquipment.Resource);
            if (data == null)
            {
                // The missing row is marked loaded so it is not queried again. A later call skips
                // the query and goes on with NextLevelIds.
                conductingEquipment.IsDataLoaded = true;
                return null;
            }
            conductingEquipment.ApplyData (data);
            if (data.ContainerId.HasValue)
                conductingEquipment.EquipmentContainer = FindEquipmentContainer (data.ContainerId.Value);
            if (data.SubstationId.HasValue)
                conductingEquipment.Substation = FindEquipmentContainer (data.SubstationId.Value) as Substation;
            if (data.VoltageLevelId.HasValue)
                conductingEquipment.VoltageLevel = FindEquipmentContainer (data.VoltageLevelId.Value) as VoltageLevel;
            if (data.BayId.HasValue)
                conductingEquipment.Bay = FindEquipmentContainer (data.BayId.Value) as Bay;
            if (data.BaseVoltageId.HasValue)
                conductingEquipment.BaseVoltage = await EnsureBaseVoltage (data.BaseVoltageId.Value);
            if (data.Terminals != null)
            {
                // Nodes are gathered first and scanned only after every terminal is loaded, so
                // each node's terminal list is complete when it is read.
                var cnList = new List<ConnectivityNode> ();
                foreach (var terminalId in data.Terminals)
                {
                    var t = await EnsureTerminal (conductingEquipment, terminalId);
                    if (t?.ConnectivityNode != null)
                        cnList.Add (t.ConnectivityNode);
                }
                foreach (var cn in cnList)
                {
                    if (cn.CountOfTerminals == 0) continue;
                    foreach (var terminal in cn.Terminals)
                    {
                        if (terminal.ConductingEquipment == null) continue;
                        var id = terminal.ConductingEquipment.Resource.Id;
                        // Several terminals can share a node or equipment, and the set keeps each
                        // neighbor id once.
                        if (neighborIds.Contains (id)) continue;
                        neighborIds.Add (id);
                    }
                }
            }
            // Even when the row lists no terminals this gives an empty array, so a later call does
            // not treat the links as unknown.
            linkedIds = neighborIds.ToArray ();
            conductingEquipment.IsDataLoaded = true;
        }
        // A level-1 visit stops here after recording its ids. IsNextLevelLoaded stays false, so a
        // later public call for that neighbor expands its own ring.
        if (currentLevel > 0)
        {
            conductingEquipment.NextLevelIds = linkedIds;
            return conductingEquipment;
        }
        if (linkedIds != null)
        {
            foreach (var linkedId in linkedIds)
            {
                // Neighbors load one after another, each on its own connections; results come back
                // through the cache rather than the return value.
                await EnsureConductingEquipmentWithLinks (linkedId, currentLevel + 1);
            }
        }
        conductingEquipment.IsNextLevelLoaded = true;
        return conductingEquipment;
    }

    /// <summary>
    /// Reads a terminal from the equipment side. The node-side overload never sets IsDataLoaded, so
    /// a terminal first reached from a node is still attached here when its equipment loads.
    /// </summary>
    private async Task<Terminal?> EnsureTerminal (ConductingEquipment conductingEquipment, Guid terminalId)
    {
        if (await EnsureCimObject (terminalId) is not Terminal terminal) return null;
        if (terminal.IsDataLoaded) return terminal;
        // The owner is set before the node is loaded. When the node walks its terminals, the
        // node-side EnsureTerminal then sees this one already owned and skips a second query.
        terminal.ConductingEquipment = conductingEquipment;
        conductingEquipment.EnsureTerminals ().Add (terminal);
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<TerminalDto> ("select * from cim_terminal where id = @Id", terminal.Resource);
            if (data == null)
            {
                terminal.IsDataLoaded = true;
                return null;
            }
            terminal.ApplyData (data);
            if (data.CnId.HasValue)
                await EnsureConnectivityNode (data.CnId.Value);
            if (data.TransformerEnd.HasValue)
                await EnsureTransformerEnd (terminal, data.TransformerEnd.Value);
            if (data.AuxEquipments != null)
            {
                foreach (var auxId in data.AuxEquipments)
                    await EnsureAuxiliaryEquipment (terminal, auxId);
            }
        }
        terminal.IsDataLoaded = true;
        return terminal;
    }

    /// <summary>
    /// Reads a terminal from the node side only to find its equipment. That equipment is created
    /// through EnsureCimObject but its own row is not read here.
    /// </summary>
    private async Task<Terminal?> EnsureTerminal (ConnectivityNode connectivityNode, Guid terminalId)
    {
        if (await EnsureCimObject (terminalId) is not Terminal terminal) return null;
        if (terminal.IsDataLoaded) return terminal;
        // A terminal already claimed by its equipment needs no query; this is the case for the
        // terminal whose equipment is loading now.
        if (terminal.ConductingEquipment != null) return terminal;
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<TerminalDto> ("select * from cim_terminal where id = @Id", terminal.Resource);
            // Unlike the other loaders, a missing row returns null without marking the terminal
            // loaded.
            if (data == null) return null;
            terminal.ApplyData (data);
            if (data.EquipmentId.HasValue)
            {
                if (await EnsureCimObject (data.EquipmentId.Value) is ConductingEquipment conductingEquipment)
                    terminal.ConductingEquipment = conductingEquipment;
            }
        }
        return terminal;
    }

    // Асинхронная функция
    // - выполняет чтение данных об AuxiliaryEquipment из БД
    // - добавляет объект в кэш (в словарь _cimObjectDict)
    // - добавляет объект в список терминала
    // - устанавливает ссылки между связанными объектами CIM
    // параметры:
    // terminal - терминал, к которому относятся добавляемые элементы
    // equipmentId - id объекта, которого требуется добавить
    private async Task<AuxiliaryEquipment?> EnsureAuxiliaryEquipment (Terminal terminal, Guid equipmentId)
    {
        if (await EnsureCimObject (equipmentId) is not AuxiliaryEquipment auxiliaryEquipment) return null;
        if (auxiliaryEquipment.IsDataLoaded) return auxiliaryEquipment;
        // The link to the terminal is made before the query, so it stays even when no equipment
        // row is found.
        auxiliaryEquipment.Terminal = terminal;
        terminal.EnsureAuxiliaryEquipments ().Add (auxiliaryEquipment);
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<EquipmentDto> ("select * from cim_equipment where id = @Id", auxiliaryEquipment.Resource);
            if (data == null)
            {
                auxiliaryEquipment.IsDataLoaded = true;
                return null;
            }
            auxiliaryEquipment.ApplyData (data);
        }
        auxiliaryEquipment.IsDataLoaded = true;
        return auxiliaryEquipment;
    }

    /// <summary>
    /// Reads a node and attaches each of its terminals. The IsDataLoaded guard keeps the terminals
    /// from being added to the node twice.
    /// </summary>
    private async Task<ConnectivityNode?> EnsureConnectivityNode (Guid id)
    {
        if (await EnsureCimObject (id) is not ConnectivityNode connectivityNode) return null;
        if (connectivityNode.IsDataLoaded) return connectivityNode;
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<ConnectivityNodeDto> ("select * from cim_cn where id = @Id", connectivityNode.Resource);
            if (data == null)
            {
                connectivityNode.IsDataLoaded = true;
                return null;
            }
            if (data.Terminals != null)
            {
                foreach (var terminalId in data.Terminals)
                {
                    var terminal = await EnsureTerminal (connectivityNode, terminalId);
                    if (terminal != null)
                    {
                        // The back-link is set here, after the terminal is resolved, because the
                        // node-side EnsureTerminal does not touch ConnectivityNode.
                        terminal.ConnectivityNode = connectivityNode;
                        connectivityNode.EnsureTerminals ().Add (terminal);
                    }
                }
            }
        }
        connectivityNode.IsDataLoaded = true;
        return connectivityNode;
    }

    /// <summary>
    /// Reads from cim_basevoltage_edit. A color is taken even when no row is found, so every base
    /// voltage gets exactly one color on first load.
    /// </summary>
    private async Task<BaseVoltage?> EnsureBaseVoltage (Guid baseVoltageId)
    {
        if (await EnsureCimObject (baseVoltageId) is not BaseVoltage baseVoltage) return null;
        if (baseVoltage.IsDataLoaded) return baseVoltage;
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var data = await connection.DbConnection.QueryFirstOrDefaultAsync<BaseVoltageDto> ("select * from cim_basevoltage_edit where id = @Id", baseVoltage.Resource);
            if (data != null)
                baseVoltage.ApplyData (data);
        }
        baseVoltage.Color = GetColorForNextVoltage ();
        baseVoltage.IsDataLoaded = true;
        return baseVoltage;
    }

    /// <summary>
    /// Gives palette entries in order: index 0 is Blue and 9 is RGB 16,128,16. From index 10 on,
    /// every base voltage gets the same RGB 32,32,32, so the eleventh and twelfth look alike.
    /// </summary>
    private Color GetColorForNextVoltage ()
    {
        var index = _nextVoltageColorIndex++;
        return index switch
        {
            0 => Colors.Blue,
            1 => Colors.Green,
            2 => Colors.Red,
            3 => Colors.Yellow,
            4 => Colors.DarkGreen,
            5 => Colors.DarkBlue,
            6 => Colors.DodgerBlue,
            7 => Colors.LightBlue,
            8 => Colors.LightGreen,
            9 => Color.FromRgb (16, 128, 16),
            _ => Color.FromRgb (32, 32, 32),
        };
    }

    /// <summary>
    /// The transformer is created through EnsureCimObject without reading its own row. The links
    /// between terminal and end are set only when the end's row exists.
    /// </summary>
    private async Task<TransformerEnd?> EnsureTransformerEnd (Terminal terminal, Guid transformerEndId)
    {
        if (await EnsureCimObject (transformerEndId) is not TransformerEnd transformerEnd) return null;
        if (transformerEnd.IsDataLoaded) return transformerEnd;
        using (var connection = _infr.CreateOikSqlConnection ())
        {
            await connection.OpenAsync ();
            var dto = await connection.DbConnection.QueryFirstOrDefaultAsync<TransformerEndDto> ("select * from cim_transformer_end where id = @Id", transformerEnd.Resource);
            if (dto == null)
            {
                transformerEnd.IsDataLoaded = true;
                return null;
            }
            if (dto.TransformerId.HasValue)
                transformerEnd.Transformer = await EnsureCimObject (dto.TransformerId.Value) as ConductingEquipment;
            transformerEnd.Terminal = terminal;
            terminal.TransformerEnd = transformerEnd;
            if (dto.BaseVoltageId.HasValue)
                transformerEnd.BaseVoltage = await EnsureBaseVoltage (dto.BaseVoltageId.Value);
        }
        transformerEnd.IsDataLoaded = true;
        return transformerEnd;
    }

    /// <summary>
    /// Resolves cache first, then the resource (cached or queried), then the typed object. It
    /// returns null when the resource row is missing or its class is unknown. Objects created here
    /// are empty shells whose rows the callers read.
    /// </summary>
    private async Task<CimObjectBase?> EnsureCimObject (Guid id)
    {
        var cimObject = FindCimObject (id);
        if (cimObject != null) return cimObject;
        var resource = await EnsureCimResource (id);
        if (resource == null) return null;
        cimObject = resource.CreateTypedObject ();
        AddCimObject (cimObject);
        return cimObject;
    }

    private async Task<CimResource?> EnsureCimResource (Guid id)
    {
        if (_cimResourceDict.TryGetValue (id, out var resource)) return resource;
        using var connection = _infr.CreateOikSqlConnection ();
        await connection.OpenAsync ();
        var item = await connection.DbConnection.QueryFirstOrDefaultAsync<CimResourceDto> ("select * from cim_resource where id=@Id", new { Id = id });
        if (item == null) return null;
        if (FindCimClass (item.ClassId) is not CimClassInfo cimClass) return null;
        resource = new CimResource (item.Id, cimClass, item.Name);
        AddCimResource (resource);
        return resource;
    }

    /// <summary>
    /// May return an object whose own data has not been read yet, since only the cache lookup and
    /// creation run.
    /// </summary>
    public async Task<CimObjectBase?> GetCimObjectInfo (Guid id)
    {
        return await EnsureCimObject (id);
    }

    /// <summary>
    /// Filled only by AddEquipmentContainer during LoadEquipmentContainers and emptied by Clear.
    /// </summary>
    public IReadOnlyCollection<EquipmentContainerBase> EquipmentContainers => _equipmentContainers;
}
