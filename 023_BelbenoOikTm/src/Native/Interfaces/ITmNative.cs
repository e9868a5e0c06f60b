namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// The native client calls of the TM server as the library and the tasks make them.
/// </summary>
public interface ITmNative
{
    bool TmcSetTimedValuesUnion(int cid, uint count, TmNativeDefs.TTimedValueAndFlagsUnion[] values);
    void TmcUpdateConnection(int cid);
    bool TmcSystemTime(int cid, ref byte[] time, IntPtr tmStruct);
    uint TmcReconnectCount(int cid);
    int TmcGetServerFeature(int cid, uint feature);
    IntPtr TmcGetCfsHandle(int cid);
    bool CfsGetComputerInfo(IntPtr cfsHandle, ref TmNativeDefs.ComputerInfoS info, out uint errCode, ref byte[] errBuf, uint maxErrs);
    long UxGmTime2UxTime(long uxGmTime);
    bool PlatformSetEvent(IntPtr handle);
}
