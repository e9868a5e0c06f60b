/*
 * Numbers each CIM object class as stored in the database: containers 1 to 8, topology 10 to 13,
 * and equipment from 101 to 124.
 */
namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Класс объекта модели CIM (столбец class_id таблиц oik_cim_*).
    /// </summary>
    public enum CimClassId
    {
        /// <summary>
        /// The enum's default value, so a zero class_id maps here.
        /// </summary>
        Unknown = 0,

        // Контейнеры и справочные объекты
        Substation = 1,
        VoltageLevel = 2,
        Bay = 3,
        BaseVoltage = 4,
        OtherEquipmentContainer = 5,
        CimSubstationContainer = 6,
        Line = 7,
        CouplingDevice = 8,

        // Топология
        ConnectivityNode = 10,
        /// <summary>
        /// An alias of ConnectivityNode with the same value, 10. Converting 10 to text may give
        /// either name, and the two always compare equal.
        /// </summary>
        CnClass = ConnectivityNode,
        Terminal = 11,
        TransformerEnd = 12,
        TransformerWinding = 13,

        // Оборудование
        CimBreaker = 101,
        CimDrawoutBreaker = 102,
        CimDisconnector = 103,
        CimDrawoutDisconnector = 104,
        CimGroundDisconnector = 105,
        CimFuse = 106,
        CimBusBar = 107,
        CimLine = 108,
        CimLineEndConsumer = 109,
        CimLineEndSource = 110,
        CimConnector = 111,
        CimJumper = 112,
        CimJunction = 113,
        CimSjunc = 114,
        CimCapacitor = 115,
        CimReactor = 116,
        CimFilter = 117,
        CimPetersenCoil = 118,
        CimGroundingImpedance = 119,
        CimCurrentTransformer = 120,
        CimPotentialTransformer = 121,
        Transformator3 = 122,
        VoltageTransformator = 123,
        CimText = 124,
    }
}
