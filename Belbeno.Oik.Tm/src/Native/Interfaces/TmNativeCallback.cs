namespace Belbeno.Oik.Tm.Native.Interfaces;

/// <summary>
/// Callback of a TM server connection: a datagram of size bytes at buf, valid only during the call.
/// </summary>
public delegate void TmNativeCallback(int size, IntPtr buf, IntPtr param);
