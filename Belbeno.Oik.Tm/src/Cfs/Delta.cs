/*
 * Enumerations of Delta server item kinds, numbered from 1, and of Delta trace message kinds,
 * numbered from 0.
 */
namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>Типы элементов сервера Дельта.</summary>
    public enum DeltaItemTypes
    {
        TelemetryStatus = 1,
        TelemetryAnalog = 2,
        TelemetryAnalogValue = 3,
        TelemetryAccum = 4,
        ClientAccum = 5,
        TeleControl = 6,
        String = 7,
    }

    /// <summary>Тип сообщения трассировки Дельты (первый байт сообщения '0'..'6').</summary>
    public enum DeltaTraceMessageTypes
    {
        /// <summary>
        /// A trace byte minus '0' gives the value; for example, '3' gives 3,
        /// DebugInformationScreen.
        /// </summary>
        Entry = 0,
        ExecScreen = 1,
        DebugScreen = 2,
        DebugInformationScreen = 3,
        Out = 4,
        PowerFlowMessage = 5,
        AdditionalTraceInformation = 6,
    }
}
