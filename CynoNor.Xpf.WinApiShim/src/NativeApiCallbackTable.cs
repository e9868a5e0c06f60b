using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CynoNor.Xpf.WinApiShim
{
    /// <summary>
    /// Holds one public function-pointer field per API. Each field is null until something assigns
    /// it, and C# does not check a null unmanaged function pointer before calling through it, so no
    /// field may be invoked before it is set. Because this is a struct, a copy carries its own set
    /// of pointers, and an assignment made to one copy does not reach the others. The unsafe
    /// modifier is needed for the function-pointer field types and for the raw pointer parameters
    /// used throughout.
    /// </summary>
    internal unsafe struct NativeApiCallbackTable
    {
        /// <summary>
        /// The library name has no extension; when the runtime probes for the library it adds the
        /// platform suffix, ".dll" on Windows. Every extern below uses this constant, so renaming
        /// the native binary needs a change only here, but the binary's exports must keep the
        /// entry-point names the externs list.
        /// </summary>
        private const string ShimLibrary = "CynoNor.Xpf.WinApiShim.Native";

        /// <summary>
        /// In a delegate* type the last type argument is the return type, so &lt;nint, nint&gt;
        /// takes one handle and returns one. The [Stdcall] convention changes generated code only
        /// on 32-bit x86, where the callee pops its own arguments; there, a pointer called with a
        /// different convention would unbalance the stack. On x64 a single convention applies
        /// either way.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint> pGetDC;
        /// <summary>
        /// Returns a Win32 COLORREF packed into an int as 0x00BBGGRR. Pure red is 0x000000FF, which
        /// is 255, and pure blue is 0x00FF0000, which is 16711680.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int> pGetSysColor;
        /// <summary>
        /// pvParam is untyped because its meaning depends on uiAction: for some actions it is read,
        /// for others it is written. uiParam is also interpreted per action, and fWinIni carries
        /// the Win32 update flags.
        /// </summary>
        public delegate* unmanaged[Stdcall]<uint, uint, void*, uint, int> pSystemParametersInfo;
        /// <summary>
        /// Has the same signature as the unsuffixed entry. In the W form, any string data an action
        /// carries is UTF-16. As a separate field it can point somewhere other than
        /// pSystemParametersInfo.
        /// </summary>
        public delegate* unmanaged[Stdcall]<uint, uint, void*, uint, int> pSystemParametersInfoW;
        public delegate* unmanaged[Stdcall]<uint> pGetDoubleClickTime;
        /// <summary>
        /// The placement argument is a bare nint address, not a typed pointer, so nothing here
        /// checks its layout. Under the Win32 contract the structure's length member must already
        /// hold the structure size.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int> pGetWindowPlacement;
        /// <summary>
        /// Uses the same raw-address form as the getter. Setting a placement also requires the
        /// length member to be filled in before the call.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int> pSetWindowPlacement;
        /// <summary>
        /// The RECT is a buffer owned by the caller and filled by the callee. The pointer is passed
        /// straight through, so that memory must stay valid for the whole call.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, RECT*, int> pGetWindowRect;
        /// <summary>
        /// Returns a Win32 BOOL as an int: zero is false and any nonzero value is true. Callers
        /// should test against zero rather than compare with 1.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pIsWindowEnabled;
        public delegate* unmanaged[Stdcall]<nint, int> pIsWindowVisible;
        /// <summary>
        /// GDI rectangles exclude their right and bottom edges, so (0, 0, 100, 50) describes a
        /// region 100 pixels wide and 50 pixels high. Under the Win32 contract a returned handle of
        /// zero means failure.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int, int, int, nint> pCreateRectRgn;
        /// <summary>
        /// Takes any GDI object handle, such as a region, pen or brush, and returns nonzero when
        /// the object was freed.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pDeleteObject;
        /// <summary>
        /// bRedraw is a BOOL carried as an int. Under the Win32 contract, a successful call hands
        /// ownership of hRgn to the window, so the caller must not then pass the same handle to
        /// pDeleteObject.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int, int> pSetWindowRgn;
        /// <summary>
        /// nIndex selects one capability of the device context. For example, LOGPIXELSX, whose
        /// Win32 value is 88, asks for horizontal pixels per logical inch, which is 96 at 100%
        /// scaling.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int> pGetDeviceCaps;
        /// <summary>
        /// Pairs with pGetDC: a DC obtained for a window is handed back here with the same window
        /// handle. A result of 1 means the DC was released and 0 means it was not.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int> pReleaseDC;
        /// <summary>
        /// Returns an NTSTATUS in an int, where zero means success; this differs from the
        /// BOOL-returning entries around it. Under the Win32 contract the caller must set
        /// dwOSVersionInfoSize in the structure before the call.
        /// </summary>
        public delegate* unmanaged[Stdcall]<RTL_OSVERSIONINFOW*, int> pRtlGetVersion;
        /// <summary>
        /// The four version numbers are passed by value, and the product type comes back through
        /// the int pointer. The int return value is a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int, int, int, int*, int> pGetProductInfo;
        /// <summary>
        /// Returns only 32 bits. In a 64-bit process, a pointer-sized window value read through
        /// this entry is truncated, so pointer values belong to the LongPtr entries.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int> pGetWindowLong;
        /// <summary>
        /// Returns the previous 32-bit value. Under the Win32 contract, a previous value of zero
        /// cannot be told apart from failure unless the caller clears the last error first.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, int> pSetWindowLong;
        /// <summary>
        /// The pointer-sized counterpart of pGetWindowLong. In a 64-bit process the full nint comes
        /// back, so values such as a stored window-procedure address arrive intact.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint> pGetWindowLongPtr;
        /// <summary>
        /// Has the same signature as pGetWindowLongPtr. As a separate field it can be aimed at a
        /// different target for callers that import the W name.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint> pGetWindowLongPtrW;
        /// <summary>
        /// Under the Win32 contract, nNumWindows is only an initial capacity hint. The handle
        /// returned here is the one pEndDeferWindowPos later consumes.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, nint> pBeginDeferWindowPos;
        /// <summary>
        /// Applies and frees the batch started by pBeginDeferWindowPos. After this call, that
        /// handle must not be used again.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pEndDeferWindowPos;
        /// <summary>
        /// Returns the previous pointer-sized value at nIndex, so a caller that replaces a stored
        /// value can restore it later.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint, nint> pSetWindowLongPtr;
        /// <summary>
        /// bRevert is a BOOL. A nonzero value resets the window menu to the default copy, and under
        /// the Win32 contract the call then returns zero.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint> pGetSystemMenu;
        /// <summary>
        /// hWndInsertAfter may carry a Win32 sentinel instead of a real window, such as
        /// HWND_TOPMOST (-1) or HWND_BOTTOM (1). uFlags is a bit set; for example, SWP_NOSIZE (1) |
        /// SWP_NOMOVE (2) = 3 when only the z-order changes.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int, int, int, int, int, int> pSetWindowPos;
        public delegate* unmanaged[Stdcall]<nint, int*, int> pSetWindowDisplayAffinity;
        /// <summary>
        /// Tests whether the handle names an existing window and returns a BOOL in an int.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pIsWindow;
        /// <summary>
        /// The path is a char pointer, and a C# char is a 16-bit UTF-16 unit, so this unsuffixed
        /// entry reads a wide string just as pLoadLibraryW does.
        /// </summary>
        public delegate* unmanaged[Stdcall]<char*, nint> pLoadLibrary;
        /// <summary>
        /// Takes a byte* because the A form reads an 8-bit, NUL-terminated path. A UTF-16 buffer
        /// passed here would be misread: the string "ab" is the bytes 0x61 0x00 0x62 0x00, which an
        /// 8-bit reader sees as the one-character string "a".
        /// </summary>
        public delegate* unmanaged[Stdcall]<byte*, nint> pLoadLibraryA;
        public delegate* unmanaged[Stdcall]<char*, nint> pLoadLibraryW;
        /// <summary>
        /// Under the Win32 contract, hFile is reserved and must be zero. flags holds LOAD_LIBRARY_*
        /// bits, such as LOAD_LIBRARY_AS_DATAFILE (2).
        /// </summary>
        public delegate* unmanaged[Stdcall]<char*, nint, int, nint> pLoadLibraryEx;
        /// <summary>
        /// The 8-bit-path form of pLoadLibraryEx; the same flag bits apply.
        /// </summary>
        public delegate* unmanaged[Stdcall]<byte*, nint, int, nint> pLoadLibraryExA;
        public delegate* unmanaged[Stdcall]<char*, nint, int, nint> pLoadLibraryExW;
        /// <summary>
        /// lpBuffer is untyped because its character width depends on which entry the caller used.
        /// cchBufferMax counts characters, not bytes.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, void*, int, int> pLoadString;
        /// <summary>
        /// Under the Win32 contract for the W form, a cchBufferMax of zero makes lpBuffer receive a
        /// read-only pointer into the resource itself instead of a copy. The result is then the
        /// string length without a terminator.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, void*, int, int> pLoadStringW;
        /// <summary>
        /// Takes no arguments. The BOOL result says whether releasing capture succeeded.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pReleaseCapture;
        /// <summary>
        /// Synchronous: the nint result is whatever the target's window procedure returned, so its
        /// meaning depends on uMsg. The message id is typed int here but uint in the DefWindowProc
        /// entries.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint, nint, nint> pSendMessage;
        /// <summary>
        /// The asynchronous counterpart of pSendMessage. The int result is only a BOOL saying
        /// whether the message was queued, not a reply from the target.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, nint, nint, int> pPostMessage;
        /// <summary>
        /// Returns an HRESULT in an int, where zero is success, and writes the BOOL answer through
        /// the pointer. The answer is meaningful only when the HRESULT is zero.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int*, int> pDwmIsCompositionEnabled;
        /// <summary>
        /// MARGINS holds four ints. Under the DWM contract, a value of -1 in every margin extends
        /// the frame over the whole client area.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, MARGINS*, int> pDwmExtendFrameIntoClientArea;
        /// <summary>
        /// A Win32 class atom is a 16-bit WORD, held here in a signed short. Registered class atoms
        /// lie in 0xC000–0xFFFF, so they read as negative: 0xC01A is 49178 as a WORD but -16358 as
        /// a short. Zero means failure.
        /// </summary>
        public delegate* unmanaged[Stdcall]<void*, short> pRegisterClass;
        /// <summary>
        /// Takes twelve parameters in Win32 order, followed by the return type: extended style,
        /// class, title, style, x, y, width, height, parent, menu, instance and creation parameter.
        /// lpClassName may hold a class atom in its low word instead of an address, so callers
        /// cannot assume it points at text.
        /// </summary>
        public delegate* unmanaged[Stdcall]<uint, void*, void*, uint, int, int, int, int, nint, nint, nint, nint, nint> pCreateWindowEx;
        /// <summary>
        /// Has the same twelve-parameter shape as pCreateWindowEx. In the W form, the text pointers
        /// are read as UTF-16.
        /// </summary>
        public delegate* unmanaged[Stdcall]<uint, void*, void*, uint, int, int, int, int, nint, nint, nint, nint, nint> pCreateWindowExW;
        /// <summary>
        /// Creates a memory DC that matches hdc. Under the Win32 contract, passing zero as hdc
        /// makes the new DC compatible with the screen.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint> pCreateCompatibleDC;
        /// <summary>
        /// Frees DCs made by pCreateCompatibleDC. DCs obtained from pGetDC go back through
        /// pReleaseDC instead.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pDeleteDC;
        /// <summary>
        /// Returns the active window attached to the calling thread's message queue, or zero when
        /// there is none.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint> pGetActiveWindow;
        /// <summary>
        /// index selects a metric. For example, SM_CXSCREEN (0) and SM_CYSCREEN (1) give the
        /// primary display's width and height in pixels.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int> pGetSystemMetrics;
        /// <summary>
        /// The awareness level comes back through the int pointer. The int return value is an
        /// HRESULT.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int*, int> pGetProcessDpiAwareness;
        public delegate* unmanaged[Stdcall]<nint, int> pSetForegroundWindow;
        public delegate* unmanaged[Stdcall]<nint, nint> pGetTopWindow;
        /// <summary>
        /// nSize counts characters, not bytes, so a 260-character buffer is 520 bytes. Under the
        /// Win32 contract the result is the number of characters copied without the terminator, and
        /// it equals nSize when the path was cut short.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, char*, int, int> pGetModuleFileName;
        /// <summary>
        /// phiconLarge and phiconSmall point to arrays of nIcons icon handles. Under the Win32
        /// contract, an nIconIndex of -1 with both arrays null returns the number of icons in the
        /// file instead of extracting any.
        /// </summary>
        public delegate* unmanaged[Stdcall]<void*, int, void*, void*, int, int> pExtractIconEx;
        public delegate* unmanaged[Stdcall]<void*, int, void*, void*, int, int> pExtractIconExW;
        /// <summary>
        /// Fills the POINT with screen coordinates and returns a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<POINT*, int> pGetCursorPos;
        /// <summary>
        /// uCmd is a GW_* relation, such as GW_OWNER (4) or GW_CHILD (5). Zero comes back when no
        /// such window exists.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, nint> pGetWindow;
        /// <summary>
        /// uIDEnableItem is read as a command id or as a position, depending on uEnable's
        /// MF_BYCOMMAND or MF_BYPOSITION (0x400) bit. The return value is the item's previous
        /// state, or -1 if the item does not exist.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, int> pEnableMenuItem;
        /// <summary>
        /// The Win32 POINT is passed by value, packed into one long with x in the low 32 bits and y
        /// in the high 32 bits. The point (10, 20) arrives as 20 × 2^32 + 10 = 85899345930, and
        /// (-1, 0) arrives as 4294967295.
        /// </summary>
        public delegate* unmanaged[Stdcall]<long, uint, nint> pMonitorFromPoint;
        /// <summary>
        /// lprc is the raw address of a RECT. dwFlags picks the fallback monitor, such as
        /// MONITOR_DEFAULTTONEAREST (2) when the rectangle touches no monitor.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, nint> pMonitorFromRect;
        /// <summary>
        /// Uses the same flags as pMonitorFromRect. With MONITOR_DEFAULTTONULL (0), a window that
        /// is on no monitor yields zero.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, nint> pMonitorFromWindow;
        /// <summary>
        /// lpmi is a raw address. Under the Win32 contract, its cbSize member decides whether a
        /// MONITORINFO or the larger MONITORINFOEX is filled.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int> pGetMonitorInfo;
        /// <summary>
        /// lpfnEnum is the native address of the caller's callback, and data is handed back to that
        /// callback unchanged for each monitor. Both are forwarded untouched, so the callback must
        /// stay callable for the whole enumeration.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, nint, nint, int> pEnumDisplayMonitors;
        /// <summary>
        /// Packs the last message's screen position into one int, with x in the low 16 bits and y
        /// in the high 16 bits, each signed. The position (100, 200) is 200 × 65536 + 100 =
        /// 13107300.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pGetMessagePos;
        /// <summary>
        /// Returns the window that holds mouse capture on this thread, or zero.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint> pGetCapture;
        /// <summary>
        /// In the returned short, the sign bit marks the key as down and the lowest bit marks it as
        /// toggled. A pressed, toggled key reads 0x8001, which as a short is -32767.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, short> pGetKeyState;
        /// <summary>
        /// pvAttribute is typed uint*, but cbAttribute gives the real size in bytes, 4 for a DWORD
        /// value. The uint result is an HRESULT: zero on success, with the top bit set on failure,
        /// as in E_INVALIDARG, 0x80070057 = 2147942487.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, uint*, uint, uint> pDwmGetWindowAttribute;
        /// <summary>
        /// Has the same shape as the getter; the value is read from pvAttribute for cbAttribute
        /// bytes.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, uint*, uint, uint> pDwmSetWindowAttribute;
        /// <summary>
        /// wtype selects the attribute kind, and size is the byte size of the WTA_OPTIONS block.
        /// The int result is an HRESULT.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, WTA_OPTIONS*, uint, int> pSetWindowThemeAttribute;
        /// <summary>
        /// lpfn is the address of a native hook procedure and is carried as a plain nint. Under the
        /// Win32 contract, a dwThreadId of zero asks for a hook on all threads of the desktop.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, nint, nint, uint, nint> pSetWindowsHookEx;
        /// <summary>
        /// The char* name is read as UTF-16. Under the Win32 contract, a null name returns the
        /// handle of the process's executable, and the returned handle is not reference-counted, so
        /// it is never freed.
        /// </summary>
        public delegate* unmanaged[Stdcall]<char*, nint> pGetModuleHandle;
        public delegate* unmanaged[Stdcall]<char*, nint> pGetModuleHandleW;
        /// <summary>
        /// lprc is a raw RECT address, and the rectangle is moved in place: offsetting (10, 10, 50,
        /// 50) by (5, -3) gives (15, 7, 55, 47). The result is a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, int> pOffsetRect;
        /// <summary>
        /// dpiType picks effective, angular or raw DPI, and both axes come back through the
        /// pointers. A value of 96 corresponds to 100% scaling, so 144 means 150%. The int result
        /// is an HRESULT.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, uint*, uint*, int> pGetDpiForMonitor;
        /// <summary>
        /// Returns the window's DPI directly, which is 96 at 100% scaling. Under the Win32
        /// contract, zero signals an invalid handle.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pGetDpiForWindow;
        /// <summary>
        /// cx and cy are the width and height of the corner ellipse, not its radii. So (0, 0, 100,
        /// 100, 20, 20) rounds each corner with a 10-pixel radius.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int, int, int, int, int, nint> pCreateRoundRectRgn;
        /// <summary>
        /// Takes the rectangle by pointer and otherwise gives the same kind of region handle as
        /// pCreateRectRgn.
        /// </summary>
        public delegate* unmanaged[Stdcall]<RECT*, nint> pCreateRectRgnIndirect;
        /// <summary>
        /// Map modes are GDI constants, such as MM_TEXT (1), in which one logical unit is one
        /// pixel.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pGetMapMode;
        /// <summary>
        /// Returns the previous map mode so that a caller can restore it, or zero on failure.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int> pSetMapMode;
        /// <summary>
        /// Window and viewport extents take effect only in MM_ISOTROPIC (7) and MM_ANISOTROPIC (8).
        /// The SIZE pointer, when it is not null, receives the previous extent.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, SIZE*, int> pSetWindowExtEx;
        /// <summary>
        /// With a window extent of (1000, 1000) and a viewport extent of (100, 100), ten logical
        /// units map to one device unit.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, SIZE*, int> pSetViewportExtEx;
        /// <summary>
        /// The maximum size is split into two uints, so 5 GiB becomes high 1 and low 1073741824.
        /// Under the Win32 contract, an hFile of INVALID_HANDLE_VALUE (-1) backs the mapping with
        /// the page file, and lpName, when it is not null, is a UTF-16 object name.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, uint, uint, uint, char*, nint> pCreateFileMapping;
        /// <summary>
        /// The file offset is split the same way, high part first. Under the Win32 contract the
        /// offset must be a multiple of the allocation granularity, and a dwNumberOfBytesToMap of
        /// zero maps up to the end of the mapping.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, uint, uint, nint, nint> pMapViewOfFile;
        /// <summary>
        /// The only field here with a void return. It copies length bytes from source to
        /// destination and permits the two ranges to overlap.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, uint, void> pRtlMoveMemory;
        /// <summary>
        /// Takes the base address returned by pMapViewOfFile, not the mapping handle.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pUnmapViewOfFile;
        /// <summary>
        /// Closes kernel handles such as the one from pCreateFileMapping. Under the Win32 contract,
        /// closing the mapping handle while a view is still mapped leaves that view valid.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pCloseHandle;
        /// <summary>
        /// i picks one shared system object, such as WHITE_BRUSH (0) or NULL_BRUSH (5).
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, nint> pGetStockObject;
        /// <summary>
        /// The caller must set cbSize in the WNDCLASSEX. The return value is the same signed-short
        /// atom as pRegisterClass returns.
        /// </summary>
        public delegate* unmanaged[Stdcall]<WNDCLASSEX*, short> pRegisterClassExW;
        /// <summary>
        /// Takes no arguments and returns a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pIsThemeActive;
        /// <summary>
        /// A Win32 thread id is a DWORD, held here as an int, so ids above 2147483647 would read as
        /// negative.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pGetCurrentThreadId;
        /// <summary>
        /// lpfn and lParam pass through in the same way as in the other enumeration entries. Under
        /// the Win32 contract, enumeration stops when the callback returns zero.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, nint, nint, int> pEnumThreadWindows;
        public delegate* unmanaged[Stdcall]<nint> pGetFocus;
        /// <summary>
        /// Takes no arguments and returns the desktop window handle.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint> pGetDesktopWindow;
        /// <summary>
        /// Uses the same packed-POINT long as pMonitorFromPoint, with x in the low half and y in
        /// the high half.
        /// </summary>
        public delegate* unmanaged[Stdcall]<long, nint> pWindowFromPoint;
        /// <summary>
        /// Returns the blink interval in milliseconds. Under the Win32 contract, INFINITE
        /// (0xFFFFFFFF) means the caret does not blink.
        /// </summary>
        public delegate* unmanaged[Stdcall]<uint> pGetCaretBlinkTime;
        /// <summary>
        /// Under the Win32 contract, the WINDOWINFO's cbSize must be set before the call.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, WINDOWINFO*, int> pGetWindowInfo;
        /// <summary>
        /// msg is a uint here, while pSendMessage uses an int, so the same message id is declared
        /// with different signedness in different entries.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, nint, nint, nint> pDefWindowProc;
        /// <summary>
        /// The W counterpart of pDefWindowProc, with an identical signature.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, nint, nint, nint> pDefWindowProcW;
        /// <summary>
        /// hIMC comes from pImmGetContext. Both the conversion mode and the sentence mode come back
        /// through the pointers.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int*, int*, int> pImmGetConversionStatus;
        /// <summary>
        /// Sets both mode words at once, so changing one means passing the current value of the
        /// other, as read through pImmGetConversionStatus.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, int> pImmSetConversionStatus;
        /// <summary>
        /// Creates an input context that the caller owns and must free with pImmDestroyContext,
        /// unlike contexts obtained from pImmGetContext.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint> pImmCreateContext;
        public delegate* unmanaged[Stdcall]<nint, int> pImmDestroyContext;
        /// <summary>
        /// A context obtained here is handed back with pImmReleaseContext, using the same window
        /// handle.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint> pImmGetContext;
        public delegate* unmanaged[Stdcall]<nint, nint, int> pImmReleaseContext;
        /// <summary>
        /// Returns the context previously associated with the window so that it can be restored
        /// later. An hIMC of zero detaches the window's input from the IME.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, nint> pImmAssociateContext;
        /// <summary>
        /// open is a BOOL; a nonzero value opens the IME.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int> pImmSetOpenStatus;
        public delegate* unmanaged[Stdcall]<nint, int> pImmGetOpenStatus;
        /// <summary>
        /// dwAction, dwIndex and dwValue are NI_* and CPS_* codes from the Win32 contract. For
        /// example, NI_COMPOSITIONSTR (0x15) with CPS_COMPLETE (1) finishes the current
        /// composition.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int, int, int> pImmNotifyIME;
        /// <summary>
        /// hkl is a keyboard layout handle, not a context. flags selects which property word is
        /// returned.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, int> pImmGetProperty;
        /// <summary>
        /// Lengths are in bytes even in the W form, so three UTF-16 characters take 6 bytes. Under
        /// the Win32 contract, a dwBufLen of zero returns the required size without copying
        /// anything, and negative results report errors.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int, void*, int, int> pImmGetCompositionStringW;
        public delegate* unmanaged[Stdcall]<nint, int, void*, int, int> pImmGetCompositionString;
        /// <summary>
        /// lf points to a LOGFONT-shaped block whose character width follows the entry used. It is
        /// untyped here.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, void*, int> pImmSetCompositionFontW;
        public delegate* unmanaged[Stdcall]<nint, void*, int> pImmSetCompositionFont;
        /// <summary>
        /// Under the Win32 contract, registerWord is read only for IME_CONFIG_REGISTERWORD (3) and
        /// may be null otherwise.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int, void*, int> pImmConfigureIMEW;
        /// <summary>
        /// compform points to a COMPOSITIONFORM. The candidate entry below takes a CANDIDATEFORM in
        /// the same position.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, void*, int> pImmSetCompositionWindow;
        public delegate* unmanaged[Stdcall]<nint, void*, int> pImmSetCandidateWindow;
        /// <summary>
        /// Returns the default IME window that belongs to the given window.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint> pImmGetDefaultIMEWnd;
        /// <summary>
        /// Under the Win32 contract, an hBitmap of 1 makes a gray caret and zero makes a solid one.
        /// A width or height of zero takes the system border size.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int, int, int> pCreateCaret;
        /// <summary>
        /// In Win32, ShowCaret and HideCaret are cumulative: after two hides, two shows are needed
        /// before the caret reappears.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pShowCaret;
        public delegate* unmanaged[Stdcall]<nint, int> pHideCaret;
        /// <summary>
        /// Takes no window. It destroys the calling thread's caret.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pDestroyCaret;
        /// <summary>
        /// The position is in client coordinates of the window that owns the caret.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int, int> pSetCaretPos;
        /// <summary>
        /// When dwFlags includes FORMAT_MESSAGE_ALLOCATE_BUFFER (0x100), the callee allocates the
        /// buffer and stores its address through lpBuffer; the caller frees it with LocalFree.
        /// Without that flag, lpBuffer is a caller buffer of nSize characters. The uint result is
        /// the number of characters written without the terminator, or zero on failure.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, nint, int, int, nint*, int, nint, uint> pFormatMessageW;
        /// <summary>
        /// Both name arguments are untyped because lpClassName may be an atom. A null pointer for
        /// either one matches any value.
        /// </summary>
        public delegate* unmanaged[Stdcall]<void*, void*, nint> pFindWindow;
        /// <summary>
        /// Under the Win32 contract, the enumeration also walks descendants, not just direct
        /// children.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, nint, int> pEnumChildWindows;
        /// <summary>
        /// Under the Win32 contract, a registered window receives WM_CLIPBOARDUPDATE (0x031D)
        /// whenever the clipboard content changes.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pAddClipboardFormatListener;
        /// <summary>
        /// Returns a search handle, or INVALID_HANDLE_VALUE (-1) on failure rather than zero, so
        /// callers must test for -1. findData is the raw address of a WIN32_FIND_DATA block.
        /// </summary>
        public delegate* unmanaged[Stdcall]<char*, nint, nint> pFindFirstFile;
        /// <summary>
        /// Returns a BOOL. A zero result with ERROR_NO_MORE_FILES ends the search normally.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, nint, int> pFindNextFile;
        /// <summary>
        /// Closes the search handles from pFindFirstFile; pCloseHandle is not used for them.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pFindClose;
        /// <summary>
        /// threadMgr is an out pointer that receives a COM interface pointer. The int result is an
        /// HRESULT.
        /// </summary>
        public delegate* unmanaged[Stdcall]<void*, int> pTF_CreateThreadMgr;
        /// <summary>
        /// Returns the time of the last message in milliseconds since system start, as a signed
        /// int. It goes negative once 2^31 ms have passed, which is about 24.8 days.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int> pGetMessageTime;
        /// <summary>
        /// Under the Win32 contract, a client rectangle starts at (0, 0), so its right and bottom
        /// values are the width and height.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, RECT*, int> pGetClientRect;
        /// <summary>
        /// When fuFlags includes TPM_RETURNCMD (0x100), the uint result is the chosen command id,
        /// or zero if the menu was dismissed. Otherwise the result is a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, uint, int, int, nint, nint, uint> pTrackPopupMenuEx;
        /// <summary>
        /// Grows the rectangle in place from client size to full window size for the given styles.
        /// bMenu is a BOOL saying whether a menu bar is included.
        /// </summary>
        public delegate* unmanaged[Stdcall]<RECT*, uint, uint, uint, uint> pAdjustWindowRectEx;
        /// <summary>
        /// When both lprcUpdate and hrgnUpdate are null, the whole client area is affected. flags
        /// holds RDW_* bits, such as RDW_INVALIDATE (1) | RDW_UPDATENOW (0x100) = 257.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, RECT*, nint, uint, int> pRedrawWindow;
        /// <summary>
        /// A null lpRect invalidates the whole client area. bErase is a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, RECT*, int, int> pInvalidateRect;
        /// <summary>
        /// Takes the handle returned by pSetWindowsHookEx.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, int> pUnhookWindowsHookEx;
        /// <summary>
        /// The A form fills an SHFILEINFOA and the W form an SHFILEINFOW, and cbFileInfo must be
        /// the size of the matching structure. The nint result is a success value for most flags
        /// but an image list handle for SHGFI_SYSICONINDEX.
        /// </summary>
        public delegate* unmanaged[Stdcall]<void*, uint, SHFILEINFOA*, uint, uint, nint> pSHGetFileInfo;
        public delegate* unmanaged[Stdcall]<void*, uint, SHFILEINFOW*, uint, uint, nint> pSHGetFileInfoW;
        /// <summary>
        /// Converts the point in place from screen coordinates to client coordinates.
        /// </summary>
        public delegate* unmanaged[Stdcall]<nint, POINT*, int> pScreenToClient;
        /// <summary>
        /// The coordinates are screen coordinates; the result is a BOOL.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int, int> pSetCursorPos;
        /// <summary>
        /// type is an MB_* sound. The Win32 value 0xFFFFFFFF for a simple beep arrives in this int
        /// as -1.
        /// </summary>
        public delegate* unmanaged[Stdcall]<int, int> pMessageBeep;

        /// <summary>
        /// Each extern binds an export of the shim library by entry-point name, with the same
        /// signature as the matching field. Every parameter is a pointer or a primitive integer, so
        /// values cross without any data conversion. The runtime looks up the library and the entry
        /// point on the first call, so a missing export surfaces then as an
        /// EntryPointNotFoundException, not when the struct is loaded.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "GetDC")]
        private static extern nint Dummy_GetDC(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "GetSysColor")]
        private static extern int Dummy_GetSysColor(int nIndex);
        [DllImport(ShimLibrary, EntryPoint = "SystemParametersInfo")]
        private static extern int Dummy_SystemParametersInfo(uint uiAction, uint uiParam, void* pvParam, uint fWinIni);
        [DllImport(ShimLibrary, EntryPoint = "SystemParametersInfoW")]
        private static extern int Dummy_SystemParametersInfoW(uint uiAction, uint uiParam, void* pvParam, uint fWinIni);
        [DllImport(ShimLibrary, EntryPoint = "GetDoubleClickTime")]
        private static extern uint Dummy_GetDoubleClickTime();
        [DllImport(ShimLibrary, EntryPoint = "GetWindowPlacement")]
        private static extern int Dummy_GetWindowPlacement(nint hWnd, nint lpwndpl);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowPlacement")]
        private static extern int Dummy_SetWindowPlacement(nint hWnd, nint lpwndpl);
        [DllImport(ShimLibrary, EntryPoint = "GetWindowRect")]
        private static extern int Dummy_GetWindowRect(nint hWnd, RECT* lpRect);
        [DllImport(ShimLibrary, EntryPoint = "IsWindowEnabled")]
        private static extern int Dummy_IsWindowEnabled(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "IsWindowVisible")]
        private static extern int Dummy_IsWindowVisible(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "CreateRectRgn")]
        private static extern nint Dummy_CreateRectRgn(int x1, int y1, int x2, int y2);
        [DllImport(ShimLibrary, EntryPoint = "DeleteObject")]
        private static extern int Dummy_DeleteObject(nint obj);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowRgn")]
        private static extern int Dummy_SetWindowRgn(nint hWnd, nint hRgn, int bRedraw);
        [DllImport(ShimLibrary, EntryPoint = "GetDeviceCaps")]
        private static extern int Dummy_GetDeviceCaps(nint hdc, int nIndex);
        [DllImport(ShimLibrary, EntryPoint = "ReleaseDC")]
        private static extern int Dummy_ReleaseDC(nint hWnd, nint hDC);
        /// <summary>
        /// The entry point is looked up in the shim library named by ShimLibrary, not in a system
        /// library, even though the name matches a system export.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "RtlGetVersion")]
        private static extern int Dummy_RtlGetVersion(RTL_OSVERSIONINFOW* lpVersionInformation);
        [DllImport(ShimLibrary, EntryPoint = "GetProductInfo")]
        private static extern int Dummy_GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, int* pdwReturnedProductType);
        [DllImport(ShimLibrary, EntryPoint = "GetWindowLong")]
        private static extern int Dummy_GetWindowLong(nint hWnd, int nIndex);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowLong")]
        private static extern int Dummy_SetWindowLong(nint hWnd, int nIndex, int newVal);
        [DllImport(ShimLibrary, EntryPoint = "GetWindowLongPtr")]
        private static extern nint Dummy_GetWindowLongPtr(nint hWnd, int nIndex);
        [DllImport(ShimLibrary, EntryPoint = "GetWindowLongPtrW")]
        private static extern nint Dummy_GetWindowLongPtrW(nint hWnd, int nIndex);
        [DllImport(ShimLibrary, EntryPoint = "BeginDeferWindowPos")]
        private static extern nint Dummy_BeginDeferWindowPos(int nNumWindows);
        [DllImport(ShimLibrary, EntryPoint = "EndDeferWindowPos")]
        private static extern int Dummy_EndDeferWindowPos(nint hWinPosInfo);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowLongPtr")]
        private static extern nint Dummy_SetWindowLongPtr(nint hWnd, int nIndex, nint newVal);
        [DllImport(ShimLibrary, EntryPoint = "GetSystemMenu")]
        private static extern nint Dummy_GetSystemMenu(nint hWnd, int bRevert);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowPos")]
        private static extern int Dummy_SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowDisplayAffinity")]
        private static extern int Dummy_SetWindowDisplayAffinity(nint hWnd, int* dwAffinity);
        [DllImport(ShimLibrary, EntryPoint = "IsWindow")]
        private static extern int Dummy_IsWindow(nint hWnd);
        /// <summary>
        /// The three LoadLibrary externs differ only in character width: char* for the unsuffixed
        /// and W names, byte* for the A name.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "LoadLibrary")]
        private static extern nint Dummy_LoadLibrary(char* lpLib);
        [DllImport(ShimLibrary, EntryPoint = "LoadLibraryA")]
        private static extern nint Dummy_LoadLibraryA(byte* lpLib);
        [DllImport(ShimLibrary, EntryPoint = "LoadLibraryW")]
        private static extern nint Dummy_LoadLibraryW(char* lpLib);
        [DllImport(ShimLibrary, EntryPoint = "LoadLibraryEx")]
        private static extern nint Dummy_LoadLibraryEx(char* lpLib, nint hFile, int flags);
        [DllImport(ShimLibrary, EntryPoint = "LoadLibraryExA")]
        private static extern nint Dummy_LoadLibraryExA(byte* lpLib, nint hFile, int flags);
        [DllImport(ShimLibrary, EntryPoint = "LoadLibraryExW")]
        private static extern nint Dummy_LoadLibraryExW(char* lpLib, nint hFile, int flags);
        [DllImport(ShimLibrary, EntryPoint = "LoadString")]
        private static extern int Dummy_LoadString(nint hInstance, uint uID, void* lpBuffer, int cchBufferMax);
        [DllImport(ShimLibrary, EntryPoint = "LoadStringW")]
        private static extern int Dummy_LoadStringW(nint hInstance, uint uID, void* lpBuffer, int cchBufferMax);
        [DllImport(ShimLibrary, EntryPoint = "ReleaseCapture")]
        private static extern int Dummy_ReleaseCapture();
        [DllImport(ShimLibrary, EntryPoint = "SendMessage")]
        private static extern nint Dummy_SendMessage(nint hWnd, int uMsg, nint wParam, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "PostMessage")]
        private static extern int Dummy_PostMessage(nint hWnd, int uMsg, nint wParam, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int Dummy_DwmIsCompositionEnabled(int* enabled);
        [DllImport(ShimLibrary, EntryPoint = "DwmExtendFrameIntoClientArea")]
        private static extern int Dummy_DwmExtendFrameIntoClientArea(nint hWnd, MARGINS* pMarInset);
        [DllImport(ShimLibrary, EntryPoint = "RegisterClass")]
        private static extern short Dummy_RegisterClass(void* wc);
        /// <summary>
        /// Keeps the full twelve-argument Win32 order, so the extern, the field and the proxy stay
        /// positionally identical.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "CreateWindowEx")]
        private static extern nint Dummy_CreateWindowEx(uint dwExStyle, void* lpClassName, void* lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam);
        [DllImport(ShimLibrary, EntryPoint = "CreateWindowExW")]
        private static extern nint Dummy_CreateWindowExW(uint dwExStyle, void* lpClassName, void* lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam);
        [DllImport(ShimLibrary, EntryPoint = "CreateCompatibleDC")]
        private static extern nint Dummy_CreateCompatibleDC(nint hdc);
        [DllImport(ShimLibrary, EntryPoint = "DeleteDC")]
        private static extern int Dummy_DeleteDC(nint hdc);
        [DllImport(ShimLibrary, EntryPoint = "GetActiveWindow")]
        private static extern nint Dummy_GetActiveWindow();
        [DllImport(ShimLibrary, EntryPoint = "GetSystemMetrics")]
        private static extern int Dummy_GetSystemMetrics(int index);
        [DllImport(ShimLibrary, EntryPoint = "GetProcessDpiAwareness")]
        private static extern int Dummy_GetProcessDpiAwareness(nint hWnd, int* value);
        [DllImport(ShimLibrary, EntryPoint = "SetForegroundWindow")]
        private static extern int Dummy_SetForegroundWindow(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "GetTopWindow")]
        private static extern nint Dummy_GetTopWindow(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "GetModuleFileName")]
        private static extern int Dummy_GetModuleFileName(nint module, char* lpFilename, int nSize);
        [DllImport(ShimLibrary, EntryPoint = "ExtractIconEx")]
        private static extern int Dummy_ExtractIconEx(void* lpszFile, int nIconIndex, void* phiconLarge, void* phiconSmall, int nIcons);
        [DllImport(ShimLibrary, EntryPoint = "ExtractIconExW")]
        private static extern int Dummy_ExtractIconExW(void* lpszFile, int nIconIndex, void* phiconLarge, void* phiconSmall, int nIcons);
        [DllImport(ShimLibrary, EntryPoint = "GetCursorPos")]
        private static extern int Dummy_GetCursorPos(POINT* lpPoint);
        [DllImport(ShimLibrary, EntryPoint = "GetWindow")]
        private static extern nint Dummy_GetWindow(nint hWnd, uint uCmd);
        [DllImport(ShimLibrary, EntryPoint = "EnableMenuItem")]
        private static extern int Dummy_EnableMenuItem(nint hMenu, int uIDEnableItem, int uEnable);
        /// <summary>
        /// The point is declared as one long, matching the packed x/y layout described at the
        /// field.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "MonitorFromPoint")]
        private static extern nint Dummy_MonitorFromPoint(long point, uint dwFlags);
        [DllImport(ShimLibrary, EntryPoint = "MonitorFromRect")]
        private static extern nint Dummy_MonitorFromRect(nint lprc, uint dwFlags);
        [DllImport(ShimLibrary, EntryPoint = "MonitorFromWindow")]
        private static extern nint Dummy_MonitorFromWindow(nint handle, uint flags);
        [DllImport(ShimLibrary, EntryPoint = "GetMonitorInfo")]
        private static extern int Dummy_GetMonitorInfo(nint hMonitor, nint lpmi);
        [DllImport(ShimLibrary, EntryPoint = "EnumDisplayMonitors")]
        private static extern int Dummy_EnumDisplayMonitors(nint hdc, nint lprcClip, nint lpfnEnum, nint data);
        [DllImport(ShimLibrary, EntryPoint = "GetMessagePos")]
        private static extern int Dummy_GetMessagePos();
        [DllImport(ShimLibrary, EntryPoint = "GetCapture")]
        private static extern nint Dummy_GetCapture();
        [DllImport(ShimLibrary, EntryPoint = "GetKeyState")]
        private static extern short Dummy_GetKeyState(int vKey);
        [DllImport(ShimLibrary, EntryPoint = "DwmGetWindowAttribute")]
        private static extern uint Dummy_DwmGetWindowAttribute(nint hwnd, int attribute, uint* pvAttribute, uint cbAttribute);
        [DllImport(ShimLibrary, EntryPoint = "DwmSetWindowAttribute")]
        private static extern uint Dummy_DwmSetWindowAttribute(nint hwnd, int attribute, uint* pvAttribute, uint cbAttribute);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowThemeAttribute")]
        private static extern int Dummy_SetWindowThemeAttribute(nint hWnd, uint wtype, WTA_OPTIONS* attributes, uint size);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowsHookEx")]
        private static extern nint Dummy_SetWindowsHookEx(int idHook, nint lpfn, nint hMod, uint dwThreadId);
        /// <summary>
        /// Like the LoadLibrary group, the unsuffixed and W names both take char*.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "GetModuleHandle")]
        private static extern nint Dummy_GetModuleHandle(char* lpModuleName);
        [DllImport(ShimLibrary, EntryPoint = "GetModuleHandleW")]
        private static extern nint Dummy_GetModuleHandleW(char* lpModuleName);
        [DllImport(ShimLibrary, EntryPoint = "OffsetRect")]
        private static extern int Dummy_OffsetRect(nint lprc, int x, int y);
        [DllImport(ShimLibrary, EntryPoint = "GetDpiForMonitor")]
        private static extern int Dummy_GetDpiForMonitor(nint hMonitor, int dpiType, uint* dpiX, uint* dpiY);
        [DllImport(ShimLibrary, EntryPoint = "GetDpiForWindow")]
        private static extern int Dummy_GetDpiForWindow(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "CreateRoundRectRgn")]
        private static extern nint Dummy_CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy);
        [DllImport(ShimLibrary, EntryPoint = "CreateRectRgnIndirect")]
        private static extern nint Dummy_CreateRectRgnIndirect(RECT* lprc);
        [DllImport(ShimLibrary, EntryPoint = "GetMapMode")]
        private static extern int Dummy_GetMapMode(nint hdc);
        [DllImport(ShimLibrary, EntryPoint = "SetMapMode")]
        private static extern int Dummy_SetMapMode(nint hdc, int fnMapMode);
        [DllImport(ShimLibrary, EntryPoint = "SetWindowExtEx")]
        private static extern int Dummy_SetWindowExtEx(nint hdc, int x, int y, SIZE* lpsz);
        [DllImport(ShimLibrary, EntryPoint = "SetViewportExtEx")]
        private static extern int Dummy_SetViewportExtEx(nint hdc, int x, int y, SIZE* lpsz);
        [DllImport(ShimLibrary, EntryPoint = "CreateFileMapping")]
        private static extern nint Dummy_CreateFileMapping(nint hFile, nint lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, char* lpName);
        [DllImport(ShimLibrary, EntryPoint = "MapViewOfFile")]
        private static extern nint Dummy_MapViewOfFile(nint hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, nint dwNumberOfBytesToMap);
        /// <summary>
        /// Declared void, matching the field; there is no status to read back.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "RtlMoveMemory")]
        private static extern void Dummy_RtlMoveMemory(nint destination, nint source, uint length);
        [DllImport(ShimLibrary, EntryPoint = "UnmapViewOfFile")]
        private static extern int Dummy_UnmapViewOfFile(nint lpBaseAddress);
        [DllImport(ShimLibrary, EntryPoint = "CloseHandle")]
        private static extern int Dummy_CloseHandle(nint hObject);
        [DllImport(ShimLibrary, EntryPoint = "GetStockObject")]
        private static extern nint Dummy_GetStockObject(int i);
        [DllImport(ShimLibrary, EntryPoint = "RegisterClassExW")]
        private static extern short Dummy_RegisterClassExW(WNDCLASSEX* lpwcx);
        [DllImport(ShimLibrary, EntryPoint = "IsThemeActive")]
        private static extern int Dummy_IsThemeActive();
        [DllImport(ShimLibrary, EntryPoint = "GetCurrentThreadId")]
        private static extern int Dummy_GetCurrentThreadId();
        [DllImport(ShimLibrary, EntryPoint = "EnumThreadWindows")]
        private static extern int Dummy_EnumThreadWindows(int dwThreadId, nint lpfn, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "GetFocus")]
        private static extern nint Dummy_GetFocus();
        [DllImport(ShimLibrary, EntryPoint = "GetDesktopWindow")]
        private static extern nint Dummy_GetDesktopWindow();
        [DllImport(ShimLibrary, EntryPoint = "WindowFromPoint")]
        private static extern nint Dummy_WindowFromPoint(long p);
        [DllImport(ShimLibrary, EntryPoint = "GetCaretBlinkTime")]
        private static extern uint Dummy_GetCaretBlinkTime();
        [DllImport(ShimLibrary, EntryPoint = "GetWindowInfo")]
        private static extern int Dummy_GetWindowInfo(nint hwnd, WINDOWINFO* pwi);
        [DllImport(ShimLibrary, EntryPoint = "DefWindowProc")]
        private static extern nint Dummy_DefWindowProc(nint hWnd, uint msg, nint wParam, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "DefWindowProcW")]
        private static extern nint Dummy_DefWindowProcW(nint hWnd, uint msg, nint wParam, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetConversionStatus")]
        private static extern int Dummy_ImmGetConversionStatus(nint hIMC, int* conversion, int* sentence);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetConversionStatus")]
        private static extern int Dummy_ImmSetConversionStatus(nint hIMC, int conversion, int sentence);
        [DllImport(ShimLibrary, EntryPoint = "ImmCreateContext")]
        private static extern nint Dummy_ImmCreateContext();
        [DllImport(ShimLibrary, EntryPoint = "ImmDestroyContext")]
        private static extern int Dummy_ImmDestroyContext(nint hIMC);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetContext")]
        private static extern nint Dummy_ImmGetContext(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "ImmReleaseContext")]
        private static extern int Dummy_ImmReleaseContext(nint hWnd, nint hIMC);
        [DllImport(ShimLibrary, EntryPoint = "ImmAssociateContext")]
        private static extern nint Dummy_ImmAssociateContext(nint hWnd, nint hIMC);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetOpenStatus")]
        private static extern int Dummy_ImmSetOpenStatus(nint hIMC, int open);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetOpenStatus")]
        private static extern int Dummy_ImmGetOpenStatus(nint hIMC);
        [DllImport(ShimLibrary, EntryPoint = "ImmNotifyIME")]
        private static extern int Dummy_ImmNotifyIME(nint hIMC, int dwAction, int dwIndex, int dwValue);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetProperty")]
        private static extern int Dummy_ImmGetProperty(nint hkl, int flags);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetCompositionStringW")]
        private static extern int Dummy_ImmGetCompositionStringW(nint hIMC, int dwIndex, void* lpBuf, int dwBufLen);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetCompositionString")]
        private static extern int Dummy_ImmGetCompositionString(nint hIMC, int dwIndex, void* lpBuf, int dwBufLen);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetCompositionFontW")]
        private static extern int Dummy_ImmSetCompositionFontW(nint hIMC, void* lf);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetCompositionFont")]
        private static extern int Dummy_ImmSetCompositionFont(nint hIMC, void* lf);
        [DllImport(ShimLibrary, EntryPoint = "ImmConfigureIMEW")]
        private static extern int Dummy_ImmConfigureIMEW(nint hkl, nint hwnd, int dwData, void* registerWord);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetCompositionWindow")]
        private static extern int Dummy_ImmSetCompositionWindow(nint hIMC, void* compform);
        [DllImport(ShimLibrary, EntryPoint = "ImmSetCandidateWindow")]
        private static extern int Dummy_ImmSetCandidateWindow(nint hIMC, void* candform);
        [DllImport(ShimLibrary, EntryPoint = "ImmGetDefaultIMEWnd")]
        private static extern nint Dummy_ImmGetDefaultIMEWnd(nint hwnd);
        [DllImport(ShimLibrary, EntryPoint = "CreateCaret")]
        private static extern int Dummy_CreateCaret(nint hWnd, nint hBitmap, int width, int height);
        [DllImport(ShimLibrary, EntryPoint = "ShowCaret")]
        private static extern int Dummy_ShowCaret(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "HideCaret")]
        private static extern int Dummy_HideCaret(nint hWnd);
        [DllImport(ShimLibrary, EntryPoint = "DestroyCaret")]
        private static extern int Dummy_DestroyCaret();
        [DllImport(ShimLibrary, EntryPoint = "SetCaretPos")]
        private static extern int Dummy_SetCaretPos(int x, int y);
        /// <summary>
        /// lpBuffer is nint*, so the callee can store an allocated buffer address through it.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "FormatMessageW")]
        private static extern uint Dummy_FormatMessageW(int dwFlags, nint lpSource, int dwMessageId, int dwLanguageId, nint* lpBuffer, int nSize, nint Arguments);
        [DllImport(ShimLibrary, EntryPoint = "FindWindow")]
        private static extern nint Dummy_FindWindow(void* lpClassName, void* lpWindowName);
        [DllImport(ShimLibrary, EntryPoint = "EnumChildWindows")]
        private static extern int Dummy_EnumChildWindows(nint window, nint callback, nint lParam);
        [DllImport(ShimLibrary, EntryPoint = "AddClipboardFormatListener")]
        private static extern int Dummy_AddClipboardFormatListener(nint hwnd);
        [DllImport(ShimLibrary, EntryPoint = "FindFirstFile")]
        private static extern nint Dummy_FindFirstFile(char* lpFilename, nint findData);
        [DllImport(ShimLibrary, EntryPoint = "FindNextFile")]
        private static extern int Dummy_FindNextFile(nint findHandle, nint findData);
        [DllImport(ShimLibrary, EntryPoint = "FindClose")]
        private static extern int Dummy_FindClose(nint findHandle);
        [DllImport(ShimLibrary, EntryPoint = "TF_CreateThreadMgr")]
        private static extern int Dummy_TF_CreateThreadMgr(void* threadMgr);
        [DllImport(ShimLibrary, EntryPoint = "GetMessageTime")]
        private static extern int Dummy_GetMessageTime();
        [DllImport(ShimLibrary, EntryPoint = "GetClientRect")]
        private static extern int Dummy_GetClientRect(nint hWnd, RECT* lpRect);
        [DllImport(ShimLibrary, EntryPoint = "TrackPopupMenuEx")]
        private static extern uint Dummy_TrackPopupMenuEx(nint hmenu, uint fuFlags, int x, int y, nint hwnd, nint lptpm);
        [DllImport(ShimLibrary, EntryPoint = "AdjustWindowRectEx")]
        private static extern uint Dummy_AdjustWindowRectEx(RECT* lpRect, uint dwStyle, uint bMenu, uint dwExStyle);
        [DllImport(ShimLibrary, EntryPoint = "RedrawWindow")]
        private static extern int Dummy_RedrawWindow(nint hWnd, RECT* lprcUpdate, nint hrgnUpdate, uint flags);
        [DllImport(ShimLibrary, EntryPoint = "InvalidateRect")]
        private static extern int Dummy_InvalidateRect(nint hWnd, RECT* lpRect, int bErase);
        [DllImport(ShimLibrary, EntryPoint = "UnhookWindowsHookEx")]
        private static extern int Dummy_UnhookWindowsHookEx(nint hWnd);
        /// <summary>
        /// The A and W forms differ only in the file-info structure type, SHFILEINFOA versus
        /// SHFILEINFOW.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "SHGetFileInfo")]
        private static extern nint Dummy_SHGetFileInfo(void* pszPath, uint dwFileAttributes, SHFILEINFOA* psfi, uint cbFileInfo, uint uFlags);
        [DllImport(ShimLibrary, EntryPoint = "SHGetFileInfoW")]
        private static extern nint Dummy_SHGetFileInfoW(void* pszPath, uint dwFileAttributes, SHFILEINFOW* psfi, uint cbFileInfo, uint uFlags);
        [DllImport(ShimLibrary, EntryPoint = "ScreenToClient")]
        private static extern int Dummy_ScreenToClient(nint hWnd, POINT* lpPoint);
        [DllImport(ShimLibrary, EntryPoint = "SetCursorPos")]
        private static extern int Dummy_SetCursorPos(int x, int y);
        /// <summary>
        /// MessageBeep's sound code is an int, so 0xFFFFFFFF is passed as -1.
        /// </summary>
        [DllImport(ShimLibrary, EntryPoint = "MessageBeep")]
        private static extern int Dummy_MessageBeep(int type);

        /// <summary>
        /// UnmanagedCallersOnly with stdcall means this method can be called only from native code
        /// through its address, taken in C# as &amp;Proxy_GetDC typed delegate*
        /// unmanaged[Stdcall]&lt;nint, nint&gt;; a direct managed call does not compile. An
        /// exception escaping the method cannot cross into the native caller and ends the process,
        /// so anything thrown by the log writer or by EmulatedApi.GetDC is fatal.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetDC(nint hWnd)
        {
            // The log line is built only when a log is present, so without one the proxy costs
            // only this check and the forwarded call. The line is written before forwarding, so a
            // call that never returns still leaves its trace; return values are not logged.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDC(" + hWnd.ToString() + ")");
            // The handle from EmulatedApi goes back to the native caller as it is; the proxy does
            // not check hWnd itself.
            return EmulatedApi.GetDC(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetSysColor(int nIndex)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetSysColor(" + nIndex.ToString() + ")");
            // The COLORREF comes back packed as described at the field.
            return EmulatedApi.GetSysColor(nIndex);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SystemParametersInfo(uint uiAction, uint uiParam, void* pvParam, uint fWinIni)
        {
            // Pointer arguments are logged as their address in decimal through the nint cast, not
            // as their contents, so the data in pvParam never appears in the trace.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SystemParametersInfo(" + uiAction.ToString() + ", " + uiParam.ToString() + ", " + ((nint)pvParam).ToString() + ", " + fWinIni.ToString() + ")");
            return EmulatedApi.SystemParametersInfo(uiAction, uiParam, pvParam, fWinIni);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SystemParametersInfoW(uint uiAction, uint uiParam, void* pvParam, uint fWinIni)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SystemParametersInfoW(" + uiAction.ToString() + ", " + uiParam.ToString() + ", " + ((nint)pvParam).ToString() + ", " + fWinIni.ToString() + ")");
            // The W proxy logs under its own name, so the trace shows which entry the caller used
            // even though the arguments are identical.
            return EmulatedApi.SystemParametersInfoW(uiAction, uiParam, pvParam, fWinIni);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_GetDoubleClickTime()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDoubleClickTime()");
            // The uint millisecond value is returned unchanged.
            return EmulatedApi.GetDoubleClickTime();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetWindowPlacement(nint hWnd, nint lpwndpl)
        {
            // lpwndpl is already an nint, so it is logged without a cast, in the same decimal form
            // as the cast pointers.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowPlacement(" + hWnd.ToString() + ", " + lpwndpl.ToString() + ")");
            return EmulatedApi.GetWindowPlacement(hWnd, lpwndpl);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowPlacement(nint hWnd, nint lpwndpl)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowPlacement(" + hWnd.ToString() + ", " + lpwndpl.ToString() + ")");
            return EmulatedApi.SetWindowPlacement(hWnd, lpwndpl);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetWindowRect(nint hWnd, RECT* lpRect)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowRect(" + hWnd.ToString() + ", " + ((nint)lpRect).ToString() + ")");
            return EmulatedApi.GetWindowRect(hWnd, lpRect);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_IsWindowEnabled(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::IsWindowEnabled(" + hWnd.ToString() + ")");
            return EmulatedApi.IsWindowEnabled(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_IsWindowVisible(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::IsWindowVisible(" + hWnd.ToString() + ")");
            return EmulatedApi.IsWindowVisible(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateRectRgn(int x1, int y1, int x2, int y2)
        {
            // Coordinates are logged in x1, y1, x2, y2 order; the region from the field example
            // logs as "APISHIM::CreateRectRgn(0, 0, 100, 50)".
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateRectRgn(" + x1.ToString() + ", " + y1.ToString() + ", " + x2.ToString() + ", " + y2.ToString() + ")");
            return EmulatedApi.CreateRectRgn(x1, y1, x2, y2);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_DeleteObject(nint obj)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DeleteObject(" + obj.ToString() + ")");
            return EmulatedApi.DeleteObject(obj);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowRgn(nint hWnd, nint hRgn, int bRedraw)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowRgn(" + hWnd.ToString() + ", " + hRgn.ToString() + ", " + bRedraw.ToString() + ")");
            return EmulatedApi.SetWindowRgn(hWnd, hRgn, bRedraw);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetDeviceCaps(nint hdc, int nIndex)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDeviceCaps(" + hdc.ToString() + ", " + nIndex.ToString() + ")");
            return EmulatedApi.GetDeviceCaps(hdc, nIndex);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ReleaseDC(nint hWnd, nint hDC)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ReleaseDC(" + hWnd.ToString() + ", " + hDC.ToString() + ")");
            return EmulatedApi.ReleaseDC(hWnd, hDC);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_RtlGetVersion(RTL_OSVERSIONINFOW* lpVersionInformation)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::RtlGetVersion(" + ((nint)lpVersionInformation).ToString() + ")");
            // EmulatedApi receives the caller's own version block, not a copy, so whatever it
            // writes lands in native memory.
            return EmulatedApi.RtlGetVersion(lpVersionInformation);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, int* pdwReturnedProductType)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetProductInfo(" + dwOSMajorVersion.ToString() + ", " + dwOSMinorVersion.ToString() + ", " + dwSpMajorVersion.ToString() + ", " + dwSpMinorVersion.ToString() + ", " + ((nint)pdwReturnedProductType).ToString() + ")");
            return EmulatedApi.GetProductInfo(dwOSMajorVersion, dwOSMinorVersion, dwSpMajorVersion, dwSpMinorVersion, pdwReturnedProductType);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetWindowLong(nint hWnd, int nIndex)
        {
            // Negative indexes such as GWL_STYLE (-16) and GWL_EXSTYLE (-20) appear in the log
            // with their minus signs.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowLong(" + hWnd.ToString() + ", " + nIndex.ToString() + ")");
            return EmulatedApi.GetWindowLong(hWnd, nIndex);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowLong(nint hWnd, int nIndex, int newVal)
        {
            // newVal is logged as a signed int, so a style with the WS_POPUP bit (0x80000000) set
            // shows as negative; that bit alone logs as -2147483648.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowLong(" + hWnd.ToString() + ", " + nIndex.ToString() + ", " + newVal.ToString() + ")");
            return EmulatedApi.SetWindowLong(hWnd, nIndex, newVal);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetWindowLongPtr(nint hWnd, int nIndex)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowLongPtr(" + hWnd.ToString() + ", " + nIndex.ToString() + ")");
            return EmulatedApi.GetWindowLongPtr(hWnd, nIndex);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetWindowLongPtrW(nint hWnd, int nIndex)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowLongPtrW(" + hWnd.ToString() + ", " + nIndex.ToString() + ")");
            return EmulatedApi.GetWindowLongPtrW(hWnd, nIndex);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_BeginDeferWindowPos(int nNumWindows)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::BeginDeferWindowPos(" + nNumWindows.ToString() + ")");
            return EmulatedApi.BeginDeferWindowPos(nNumWindows);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_EndDeferWindowPos(nint hWinPosInfo)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::EndDeferWindowPos(" + hWinPosInfo.ToString() + ")");
            return EmulatedApi.EndDeferWindowPos(hWinPosInfo);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_SetWindowLongPtr(nint hWnd, int nIndex, nint newVal)
        {
            // newVal is an nint, so the full pointer-sized value is logged, and a window-procedure
            // address appears as one large decimal number.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowLongPtr(" + hWnd.ToString() + ", " + nIndex.ToString() + ", " + newVal.ToString() + ")");
            return EmulatedApi.SetWindowLongPtr(hWnd, nIndex, newVal);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetSystemMenu(nint hWnd, int bRevert)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetSystemMenu(" + hWnd.ToString() + ", " + bRevert.ToString() + ")");
            return EmulatedApi.GetSystemMenu(hWnd, bRevert);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, int uFlags)
        {
            // A topmost change without a move or resize logs hWndInsertAfter as -1 and uFlags as
            // 3.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowPos(" + hWnd.ToString() + ", " + hWndInsertAfter.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + cx.ToString() + ", " + cy.ToString() + ", " + uFlags.ToString() + ")");
            return EmulatedApi.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, uFlags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowDisplayAffinity(nint hWnd, int* dwAffinity)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowDisplayAffinity(" + hWnd.ToString() + ", " + ((nint)dwAffinity).ToString() + ")");
            return EmulatedApi.SetWindowDisplayAffinity(hWnd, dwAffinity);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_IsWindow(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::IsWindow(" + hWnd.ToString() + ")");
            return EmulatedApi.IsWindow(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibrary(char* lpLib)
        {
            // lpLib is logged as an address, so the library name itself never appears in the
            // trace.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibrary(" + ((nint)lpLib).ToString() + ")");
            return EmulatedApi.LoadLibrary(lpLib);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibraryA(byte* lpLib)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibraryA(" + ((nint)lpLib).ToString() + ")");
            // The A and W proxies keep byte* and char* apart all the way to EmulatedApi, which has
            // to read the path in the width that matches.
            return EmulatedApi.LoadLibraryA(lpLib);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibraryW(char* lpLib)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibraryW(" + ((nint)lpLib).ToString() + ")");
            return EmulatedApi.LoadLibraryW(lpLib);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibraryEx(char* lpLib, nint hFile, int flags)
        {
            // hFile and flags are logged in decimal, so LOAD_LIBRARY_AS_DATAFILE shows as 2.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibraryEx(" + ((nint)lpLib).ToString() + ", " + hFile.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.LoadLibraryEx(lpLib, hFile, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibraryExA(byte* lpLib, nint hFile, int flags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibraryExA(" + ((nint)lpLib).ToString() + ", " + hFile.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.LoadLibraryExA(lpLib, hFile, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_LoadLibraryExW(char* lpLib, nint hFile, int flags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadLibraryExW(" + ((nint)lpLib).ToString() + ", " + hFile.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.LoadLibraryExW(lpLib, hFile, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_LoadString(nint hInstance, uint uID, void* lpBuffer, int cchBufferMax)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadString(" + hInstance.ToString() + ", " + uID.ToString() + ", " + ((nint)lpBuffer).ToString() + ", " + cchBufferMax.ToString() + ")");
            return EmulatedApi.LoadString(hInstance, uID, lpBuffer, cchBufferMax);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_LoadStringW(nint hInstance, uint uID, void* lpBuffer, int cchBufferMax)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::LoadStringW(" + hInstance.ToString() + ", " + uID.ToString() + ", " + ((nint)lpBuffer).ToString() + ", " + cchBufferMax.ToString() + ")");
            return EmulatedApi.LoadStringW(hInstance, uID, lpBuffer, cchBufferMax);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ReleaseCapture()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ReleaseCapture()");
            return EmulatedApi.ReleaseCapture();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_SendMessage(nint hWnd, int uMsg, nint wParam, nint lParam)
        {
            // WM_CLOSE, 0x0010, appears as message 16 with wParam and lParam logged as 0. The
            // reply from EmulatedApi goes back to the native sender as it is.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SendMessage(" + hWnd.ToString() + ", " + uMsg.ToString() + ", " + wParam.ToString() + ", " + lParam.ToString() + ")");
            return EmulatedApi.SendMessage(hWnd, uMsg, wParam, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_PostMessage(nint hWnd, int uMsg, nint wParam, nint lParam)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::PostMessage(" + hWnd.ToString() + ", " + uMsg.ToString() + ", " + wParam.ToString() + ", " + lParam.ToString() + ")");
            // The log line has the same shape as the SendMessage line; only the BOOL queuing
            // result comes back.
            return EmulatedApi.PostMessage(hWnd, uMsg, wParam, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_DwmIsCompositionEnabled(int* enabled)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DwmIsCompositionEnabled(" + ((nint)enabled).ToString() + ")");
            return EmulatedApi.DwmIsCompositionEnabled(enabled);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_DwmExtendFrameIntoClientArea(nint hWnd, MARGINS* pMarInset)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DwmExtendFrameIntoClientArea(" + hWnd.ToString() + ", " + ((nint)pMarInset).ToString() + ")");
            return EmulatedApi.DwmExtendFrameIntoClientArea(hWnd, pMarInset);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static short Proxy_RegisterClass(void* wc)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::RegisterClass(" + ((nint)wc).ToString() + ")");
            // The atom comes back as a short, so a registered class atom reaches the native caller
            // as a negative number.
            return EmulatedApi.RegisterClass(wc);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateWindowEx(uint dwExStyle, void* lpClassName, void* lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam)
        {
            // Logs all twelve values in declaration order. lpClassName appears as an address, or
            // as a value below 65536 when the caller passed an atom.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateWindowEx(" + dwExStyle.ToString() + ", " + ((nint)lpClassName).ToString() + ", " + ((nint)lpWindowName).ToString() + ", " + dwStyle.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + nWidth.ToString() + ", " + nHeight.ToString() + ", " + hWndParent.ToString() + ", " + hMenu.ToString() + ", " + hInstance.ToString() + ", " + lpParam.ToString() + ")");
            return EmulatedApi.CreateWindowEx(dwExStyle, lpClassName, lpWindowName, dwStyle, x, y, nWidth, nHeight, hWndParent, hMenu, hInstance, lpParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateWindowExW(uint dwExStyle, void* lpClassName, void* lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateWindowExW(" + dwExStyle.ToString() + ", " + ((nint)lpClassName).ToString() + ", " + ((nint)lpWindowName).ToString() + ", " + dwStyle.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + nWidth.ToString() + ", " + nHeight.ToString() + ", " + hWndParent.ToString() + ", " + hMenu.ToString() + ", " + hInstance.ToString() + ", " + lpParam.ToString() + ")");
            // Forwards the same twelve arguments in the same order to the W method of EmulatedApi.
            return EmulatedApi.CreateWindowExW(dwExStyle, lpClassName, lpWindowName, dwStyle, x, y, nWidth, nHeight, hWndParent, hMenu, hInstance, lpParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateCompatibleDC(nint hdc)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateCompatibleDC(" + hdc.ToString() + ")");
            return EmulatedApi.CreateCompatibleDC(hdc);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_DeleteDC(nint hdc)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DeleteDC(" + hdc.ToString() + ")");
            return EmulatedApi.DeleteDC(hdc);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetActiveWindow()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetActiveWindow()");
            return EmulatedApi.GetActiveWindow();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetSystemMetrics(int index)
        {
            // SM_CXSCREEN logs as 0 and SM_CYSCREEN as 1.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetSystemMetrics(" + index.ToString() + ")");
            return EmulatedApi.GetSystemMetrics(index);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetProcessDpiAwareness(nint hWnd, int* value)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetProcessDpiAwareness(" + hWnd.ToString() + ", " + ((nint)value).ToString() + ")");
            return EmulatedApi.GetProcessDpiAwareness(hWnd, value);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetForegroundWindow(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetForegroundWindow(" + hWnd.ToString() + ")");
            return EmulatedApi.SetForegroundWindow(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetTopWindow(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetTopWindow(" + hWnd.ToString() + ")");
            return EmulatedApi.GetTopWindow(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetModuleFileName(nint module, char* lpFilename, int nSize)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetModuleFileName(" + module.ToString() + ", " + ((nint)lpFilename).ToString() + ", " + nSize.ToString() + ")");
            // lpFilename is the caller's buffer and nSize is still in characters; both go through
            // unchanged.
            return EmulatedApi.GetModuleFileName(module, lpFilename, nSize);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ExtractIconEx(void* lpszFile, int nIconIndex, void* phiconLarge, void* phiconSmall, int nIcons)
        {
            // An icon-count query logs nIconIndex as -1, with 0 for both array addresses.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ExtractIconEx(" + ((nint)lpszFile).ToString() + ", " + nIconIndex.ToString() + ", " + ((nint)phiconLarge).ToString() + ", " + ((nint)phiconSmall).ToString() + ", " + nIcons.ToString() + ")");
            return EmulatedApi.ExtractIconEx(lpszFile, nIconIndex, phiconLarge, phiconSmall, nIcons);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ExtractIconExW(void* lpszFile, int nIconIndex, void* phiconLarge, void* phiconSmall, int nIcons)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ExtractIconExW(" + ((nint)lpszFile).ToString() + ", " + nIconIndex.ToString() + ", " + ((nint)phiconLarge).ToString() + ", " + ((nint)phiconSmall).ToString() + ", " + nIcons.ToString() + ")");
            return EmulatedApi.ExtractIconExW(lpszFile, nIconIndex, phiconLarge, phiconSmall, nIcons);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetCursorPos(POINT* lpPoint)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetCursorPos(" + ((nint)lpPoint).ToString() + ")");
            return EmulatedApi.GetCursorPos(lpPoint);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetWindow(nint hWnd, uint uCmd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindow(" + hWnd.ToString() + ", " + uCmd.ToString() + ")");
            return EmulatedApi.GetWindow(hWnd, uCmd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_EnableMenuItem(nint hMenu, int uIDEnableItem, int uEnable)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::EnableMenuItem(" + hMenu.ToString() + ", " + uIDEnableItem.ToString() + ", " + uEnable.ToString() + ")");
            return EmulatedApi.EnableMenuItem(hMenu, uIDEnableItem, uEnable);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_MonitorFromPoint(long point, uint dwFlags)
        {
            // The packed point logs as one number, so (10, 20) appears as 85899345930; read the
            // low 32 bits as x and the high 32 bits as y.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::MonitorFromPoint(" + point.ToString() + ", " + dwFlags.ToString() + ")");
            return EmulatedApi.MonitorFromPoint(point, dwFlags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_MonitorFromRect(nint lprc, uint dwFlags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::MonitorFromRect(" + lprc.ToString() + ", " + dwFlags.ToString() + ")");
            return EmulatedApi.MonitorFromRect(lprc, dwFlags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_MonitorFromWindow(nint handle, uint flags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::MonitorFromWindow(" + handle.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.MonitorFromWindow(handle, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetMonitorInfo(nint hMonitor, nint lpmi)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetMonitorInfo(" + hMonitor.ToString() + ", " + lpmi.ToString() + ")");
            return EmulatedApi.GetMonitorInfo(hMonitor, lpmi);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_EnumDisplayMonitors(nint hdc, nint lprcClip, nint lpfnEnum, nint data)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::EnumDisplayMonitors(" + hdc.ToString() + ", " + lprcClip.ToString() + ", " + lpfnEnum.ToString() + ", " + data.ToString() + ")");
            return EmulatedApi.EnumDisplayMonitors(hdc, lprcClip, lpfnEnum, data);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetMessagePos()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetMessagePos()");
            // The packed position goes back unchanged and is not logged.
            return EmulatedApi.GetMessagePos();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetCapture()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetCapture()");
            return EmulatedApi.GetCapture();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static short Proxy_GetKeyState(int vKey)
        {
            // VK_SHIFT logs as 16 and VK_CONTROL as 17.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetKeyState(" + vKey.ToString() + ")");
            return EmulatedApi.GetKeyState(vKey);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_DwmGetWindowAttribute(nint hwnd, int attribute, uint* pvAttribute, uint cbAttribute)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DwmGetWindowAttribute(" + hwnd.ToString() + ", " + attribute.ToString() + ", " + ((nint)pvAttribute).ToString() + ", " + cbAttribute.ToString() + ")");
            // The uint HRESULT passes back unchanged, zero on success.
            return EmulatedApi.DwmGetWindowAttribute(hwnd, attribute, pvAttribute, cbAttribute);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_DwmSetWindowAttribute(nint hwnd, int attribute, uint* pvAttribute, uint cbAttribute)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DwmSetWindowAttribute(" + hwnd.ToString() + ", " + attribute.ToString() + ", " + ((nint)pvAttribute).ToString() + ", " + cbAttribute.ToString() + ")");
            return EmulatedApi.DwmSetWindowAttribute(hwnd, attribute, pvAttribute, cbAttribute);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowThemeAttribute(nint hWnd, uint wtype, WTA_OPTIONS* attributes, uint size)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowThemeAttribute(" + hWnd.ToString() + ", " + wtype.ToString() + ", " + ((nint)attributes).ToString() + ", " + size.ToString() + ")");
            return EmulatedApi.SetWindowThemeAttribute(hWnd, wtype, attributes, size);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_SetWindowsHookEx(int idHook, nint lpfn, nint hMod, uint dwThreadId)
        {
            // WH_KEYBOARD_LL (13) and WH_MOUSE_LL (14) log as 13 and 14. lpfn is forwarded as a
            // raw native address, not wrapped in anything managed.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowsHookEx(" + idHook.ToString() + ", " + lpfn.ToString() + ", " + hMod.ToString() + ", " + dwThreadId.ToString() + ")");
            return EmulatedApi.SetWindowsHookEx(idHook, lpfn, hMod, dwThreadId);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetModuleHandle(char* lpModuleName)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetModuleHandle(" + ((nint)lpModuleName).ToString() + ")");
            return EmulatedApi.GetModuleHandle(lpModuleName);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetModuleHandleW(char* lpModuleName)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetModuleHandleW(" + ((nint)lpModuleName).ToString() + ")");
            return EmulatedApi.GetModuleHandleW(lpModuleName);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_OffsetRect(nint lprc, int x, int y)
        {
            // lprc is already an nint, so it is logged without a cast.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::OffsetRect(" + lprc.ToString() + ", " + x.ToString() + ", " + y.ToString() + ")");
            return EmulatedApi.OffsetRect(lprc, x, y);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetDpiForMonitor(nint hMonitor, int dpiType, uint* dpiX, uint* dpiY)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDpiForMonitor(" + hMonitor.ToString() + ", " + dpiType.ToString() + ", " + ((nint)dpiX).ToString() + ", " + ((nint)dpiY).ToString() + ")");
            // Both DPI out-pointers are forwarded, and they are logged as addresses, not values.
            return EmulatedApi.GetDpiForMonitor(hMonitor, dpiType, dpiX, dpiY);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetDpiForWindow(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDpiForWindow(" + hWnd.ToString() + ")");
            return EmulatedApi.GetDpiForWindow(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateRoundRectRgn(" + x1.ToString() + ", " + y1.ToString() + ", " + x2.ToString() + ", " + y2.ToString() + ", " + cx.ToString() + ", " + cy.ToString() + ")");
            return EmulatedApi.CreateRoundRectRgn(x1, y1, x2, y2, cx, cy);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateRectRgnIndirect(RECT* lprc)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateRectRgnIndirect(" + ((nint)lprc).ToString() + ")");
            return EmulatedApi.CreateRectRgnIndirect(lprc);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetMapMode(nint hdc)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetMapMode(" + hdc.ToString() + ")");
            return EmulatedApi.GetMapMode(hdc);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetMapMode(nint hdc, int fnMapMode)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetMapMode(" + hdc.ToString() + ", " + fnMapMode.ToString() + ")");
            return EmulatedApi.SetMapMode(hdc, fnMapMode);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetWindowExtEx(nint hdc, int x, int y, SIZE* lpsz)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetWindowExtEx(" + hdc.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + ((nint)lpsz).ToString() + ")");
            return EmulatedApi.SetWindowExtEx(hdc, x, y, lpsz);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetViewportExtEx(nint hdc, int x, int y, SIZE* lpsz)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetViewportExtEx(" + hdc.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + ((nint)lpsz).ToString() + ")");
            return EmulatedApi.SetViewportExtEx(hdc, x, y, lpsz);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_CreateFileMapping(nint hFile, nint lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, char* lpName)
        {
            // The two size halves log as separate numbers, so a 5 GiB mapping shows "1,
            // 1073741824".
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateFileMapping(" + hFile.ToString() + ", " + lpFileMappingAttributes.ToString() + ", " + flProtect.ToString() + ", " + dwMaximumSizeHigh.ToString() + ", " + dwMaximumSizeLow.ToString() + ", " + ((nint)lpName).ToString() + ")");
            return EmulatedApi.CreateFileMapping(hFile, lpFileMappingAttributes, flProtect, dwMaximumSizeHigh, dwMaximumSizeLow, lpName);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_MapViewOfFile(nint hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, nint dwNumberOfBytesToMap)
        {
            // An offset of 5 GiB logs as high 1 and low 1073741824. dwNumberOfBytesToMap is an
            // nint, so zero logs as 0.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::MapViewOfFile(" + hFileMappingObject.ToString() + ", " + dwDesiredAccess.ToString() + ", " + dwFileOffsetHigh.ToString() + ", " + dwFileOffsetLow.ToString() + ", " + dwNumberOfBytesToMap.ToString() + ")");
            return EmulatedApi.MapViewOfFile(hFileMappingObject, dwDesiredAccess, dwFileOffsetHigh, dwFileOffsetLow, dwNumberOfBytesToMap);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static void Proxy_RtlMoveMemory(nint destination, nint source, uint length)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::RtlMoveMemory(" + destination.ToString() + ", " + source.ToString() + ", " + length.ToString() + ")");
            // Nothing is returned here because the field and the extern for this entry are void;
            // the copy done by EmulatedApi is the only effect.
            EmulatedApi.RtlMoveMemory(destination, source, length);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_UnmapViewOfFile(nint lpBaseAddress)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::UnmapViewOfFile(" + lpBaseAddress.ToString() + ")");
            return EmulatedApi.UnmapViewOfFile(lpBaseAddress);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_CloseHandle(nint hObject)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CloseHandle(" + hObject.ToString() + ")");
            return EmulatedApi.CloseHandle(hObject);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetStockObject(int i)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetStockObject(" + i.ToString() + ")");
            return EmulatedApi.GetStockObject(i);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static short Proxy_RegisterClassExW(WNDCLASSEX* lpwcx)
        {
            // The WNDCLASSEX pointer is forwarded as it is, so the cbSize the caller set is what
            // EmulatedApi sees.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::RegisterClassExW(" + ((nint)lpwcx).ToString() + ")");
            return EmulatedApi.RegisterClassExW(lpwcx);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_IsThemeActive()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::IsThemeActive()");
            return EmulatedApi.IsThemeActive();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetCurrentThreadId()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetCurrentThreadId()");
            return EmulatedApi.GetCurrentThreadId();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_EnumThreadWindows(int dwThreadId, nint lpfn, nint lParam)
        {
            // dwThreadId is logged as a signed int.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::EnumThreadWindows(" + dwThreadId.ToString() + ", " + lpfn.ToString() + ", " + lParam.ToString() + ")");
            return EmulatedApi.EnumThreadWindows(dwThreadId, lpfn, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetFocus()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetFocus()");
            return EmulatedApi.GetFocus();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_GetDesktopWindow()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetDesktopWindow()");
            return EmulatedApi.GetDesktopWindow();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_WindowFromPoint(long p)
        {
            // Uses the same packed point as MonitorFromPoint, logged as one number.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::WindowFromPoint(" + p.ToString() + ")");
            return EmulatedApi.WindowFromPoint(p);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_GetCaretBlinkTime()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetCaretBlinkTime()");
            return EmulatedApi.GetCaretBlinkTime();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetWindowInfo(nint hwnd, WINDOWINFO* pwi)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetWindowInfo(" + hwnd.ToString() + ", " + ((nint)pwi).ToString() + ")");
            return EmulatedApi.GetWindowInfo(hwnd, pwi);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_DefWindowProc(nint hWnd, uint msg, nint wParam, nint lParam)
        {
            // msg is a uint here, so message ids always log as non-negative values.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DefWindowProc(" + hWnd.ToString() + ", " + msg.ToString() + ", " + wParam.ToString() + ", " + lParam.ToString() + ")");
            return EmulatedApi.DefWindowProc(hWnd, msg, wParam, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_DefWindowProcW(nint hWnd, uint msg, nint wParam, nint lParam)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DefWindowProcW(" + hWnd.ToString() + ", " + msg.ToString() + ", " + wParam.ToString() + ", " + lParam.ToString() + ")");
            return EmulatedApi.DefWindowProcW(hWnd, msg, wParam, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmGetConversionStatus(nint hIMC, int* conversion, int* sentence)
        {
            // The two mode out-pointers are forwarded unchanged and logged as addresses.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetConversionStatus(" + hIMC.ToString() + ", " + ((nint)conversion).ToString() + ", " + ((nint)sentence).ToString() + ")");
            return EmulatedApi.ImmGetConversionStatus(hIMC, conversion, sentence);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetConversionStatus(nint hIMC, int conversion, int sentence)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetConversionStatus(" + hIMC.ToString() + ", " + conversion.ToString() + ", " + sentence.ToString() + ")");
            return EmulatedApi.ImmSetConversionStatus(hIMC, conversion, sentence);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_ImmCreateContext()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmCreateContext()");
            // The new context handle is returned unchanged.
            return EmulatedApi.ImmCreateContext();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmDestroyContext(nint hIMC)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmDestroyContext(" + hIMC.ToString() + ")");
            return EmulatedApi.ImmDestroyContext(hIMC);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_ImmGetContext(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetContext(" + hWnd.ToString() + ")");
            return EmulatedApi.ImmGetContext(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmReleaseContext(nint hWnd, nint hIMC)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmReleaseContext(" + hWnd.ToString() + ", " + hIMC.ToString() + ")");
            return EmulatedApi.ImmReleaseContext(hWnd, hIMC);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_ImmAssociateContext(nint hWnd, nint hIMC)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmAssociateContext(" + hWnd.ToString() + ", " + hIMC.ToString() + ")");
            return EmulatedApi.ImmAssociateContext(hWnd, hIMC);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetOpenStatus(nint hIMC, int open)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetOpenStatus(" + hIMC.ToString() + ", " + open.ToString() + ")");
            return EmulatedApi.ImmSetOpenStatus(hIMC, open);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmGetOpenStatus(nint hIMC)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetOpenStatus(" + hIMC.ToString() + ")");
            return EmulatedApi.ImmGetOpenStatus(hIMC);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmNotifyIME(nint hIMC, int dwAction, int dwIndex, int dwValue)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmNotifyIME(" + hIMC.ToString() + ", " + dwAction.ToString() + ", " + dwIndex.ToString() + ", " + dwValue.ToString() + ")");
            return EmulatedApi.ImmNotifyIME(hIMC, dwAction, dwIndex, dwValue);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmGetProperty(nint hkl, int flags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetProperty(" + hkl.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.ImmGetProperty(hkl, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmGetCompositionStringW(nint hIMC, int dwIndex, void* lpBuf, int dwBufLen)
        {
            // dwBufLen is logged in bytes; a value of 0 marks a size query.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetCompositionStringW(" + hIMC.ToString() + ", " + dwIndex.ToString() + ", " + ((nint)lpBuf).ToString() + ", " + dwBufLen.ToString() + ")");
            return EmulatedApi.ImmGetCompositionStringW(hIMC, dwIndex, lpBuf, dwBufLen);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmGetCompositionString(nint hIMC, int dwIndex, void* lpBuf, int dwBufLen)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetCompositionString(" + hIMC.ToString() + ", " + dwIndex.ToString() + ", " + ((nint)lpBuf).ToString() + ", " + dwBufLen.ToString() + ")");
            return EmulatedApi.ImmGetCompositionString(hIMC, dwIndex, lpBuf, dwBufLen);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetCompositionFontW(nint hIMC, void* lf)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetCompositionFontW(" + hIMC.ToString() + ", " + ((nint)lf).ToString() + ")");
            return EmulatedApi.ImmSetCompositionFontW(hIMC, lf);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetCompositionFont(nint hIMC, void* lf)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetCompositionFont(" + hIMC.ToString() + ", " + ((nint)lf).ToString() + ")");
            return EmulatedApi.ImmSetCompositionFont(hIMC, lf);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmConfigureIMEW(nint hkl, nint hwnd, int dwData, void* registerWord)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmConfigureIMEW(" + hkl.ToString() + ", " + hwnd.ToString() + ", " + dwData.ToString() + ", " + ((nint)registerWord).ToString() + ")");
            return EmulatedApi.ImmConfigureIMEW(hkl, hwnd, dwData, registerWord);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetCompositionWindow(nint hIMC, void* compform)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetCompositionWindow(" + hIMC.ToString() + ", " + ((nint)compform).ToString() + ")");
            return EmulatedApi.ImmSetCompositionWindow(hIMC, compform);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ImmSetCandidateWindow(nint hIMC, void* candform)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmSetCandidateWindow(" + hIMC.ToString() + ", " + ((nint)candform).ToString() + ")");
            return EmulatedApi.ImmSetCandidateWindow(hIMC, candform);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_ImmGetDefaultIMEWnd(nint hwnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ImmGetDefaultIMEWnd(" + hwnd.ToString() + ")");
            return EmulatedApi.ImmGetDefaultIMEWnd(hwnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_CreateCaret(nint hWnd, nint hBitmap, int width, int height)
        {
            // A gray caret logs hBitmap as 1 and a solid one as 0.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::CreateCaret(" + hWnd.ToString() + ", " + hBitmap.ToString() + ", " + width.ToString() + ", " + height.ToString() + ")");
            return EmulatedApi.CreateCaret(hWnd, hBitmap, width, height);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ShowCaret(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ShowCaret(" + hWnd.ToString() + ")");
            return EmulatedApi.ShowCaret(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_HideCaret(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::HideCaret(" + hWnd.ToString() + ")");
            return EmulatedApi.HideCaret(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_DestroyCaret()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::DestroyCaret()");
            return EmulatedApi.DestroyCaret();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetCaretPos(int x, int y)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetCaretPos(" + x.ToString() + ", " + y.ToString() + ")");
            return EmulatedApi.SetCaretPos(x, y);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_FormatMessageW(int dwFlags, nint lpSource, int dwMessageId, int dwLanguageId, nint* lpBuffer, int nSize, nint Arguments)
        {
            // With buffer allocation requested, the lpBuffer that is logged is the address of the
            // caller's pointer slot, not the text buffer.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::FormatMessageW(" + dwFlags.ToString() + ", " + lpSource.ToString() + ", " + dwMessageId.ToString() + ", " + dwLanguageId.ToString() + ", " + ((nint)lpBuffer).ToString() + ", " + nSize.ToString() + ", " + Arguments.ToString() + ")");
            return EmulatedApi.FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_FindWindow(void* lpClassName, void* lpWindowName)
        {
            // A search by title only logs lpClassName as 0.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::FindWindow(" + ((nint)lpClassName).ToString() + ", " + ((nint)lpWindowName).ToString() + ")");
            return EmulatedApi.FindWindow(lpClassName, lpWindowName);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_EnumChildWindows(nint window, nint callback, nint lParam)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::EnumChildWindows(" + window.ToString() + ", " + callback.ToString() + ", " + lParam.ToString() + ")");
            return EmulatedApi.EnumChildWindows(window, callback, lParam);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_AddClipboardFormatListener(nint hwnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::AddClipboardFormatListener(" + hwnd.ToString() + ")");
            return EmulatedApi.AddClipboardFormatListener(hwnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_FindFirstFile(char* lpFilename, nint findData)
        {
            // The search handle is returned unchanged, including -1 on failure.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::FindFirstFile(" + ((nint)lpFilename).ToString() + ", " + findData.ToString() + ")");
            return EmulatedApi.FindFirstFile(lpFilename, findData);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_FindNextFile(nint findHandle, nint findData)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::FindNextFile(" + findHandle.ToString() + ", " + findData.ToString() + ")");
            return EmulatedApi.FindNextFile(findHandle, findData);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_FindClose(nint findHandle)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::FindClose(" + findHandle.ToString() + ")");
            return EmulatedApi.FindClose(findHandle);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_TF_CreateThreadMgr(void* threadMgr)
        {
            // threadMgr is logged as the address of the caller's out slot.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::TF_CreateThreadMgr(" + ((nint)threadMgr).ToString() + ")");
            return EmulatedApi.TF_CreateThreadMgr(threadMgr);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetMessageTime()
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetMessageTime()");
            return EmulatedApi.GetMessageTime();
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_GetClientRect(nint hWnd, RECT* lpRect)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::GetClientRect(" + hWnd.ToString() + ", " + ((nint)lpRect).ToString() + ")");
            return EmulatedApi.GetClientRect(hWnd, lpRect);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_TrackPopupMenuEx(nint hmenu, uint fuFlags, int x, int y, nint hwnd, nint lptpm)
        {
            // TPM_RETURNCMD contributes 256 to the logged fuFlags value.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::TrackPopupMenuEx(" + hmenu.ToString() + ", " + fuFlags.ToString() + ", " + x.ToString() + ", " + y.ToString() + ", " + hwnd.ToString() + ", " + lptpm.ToString() + ")");
            return EmulatedApi.TrackPopupMenuEx(hmenu, fuFlags, x, y, hwnd, lptpm);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static uint Proxy_AdjustWindowRectEx(RECT* lpRect, uint dwStyle, uint bMenu, uint dwExStyle)
        {
            // lpRect is modified in place by the emulated call, so the logged address points to
            // the grown rectangle afterwards.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::AdjustWindowRectEx(" + ((nint)lpRect).ToString() + ", " + dwStyle.ToString() + ", " + bMenu.ToString() + ", " + dwExStyle.ToString() + ")");
            return EmulatedApi.AdjustWindowRectEx(lpRect, dwStyle, bMenu, dwExStyle);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_RedrawWindow(nint hWnd, RECT* lprcUpdate, nint hrgnUpdate, uint flags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::RedrawWindow(" + hWnd.ToString() + ", " + ((nint)lprcUpdate).ToString() + ", " + hrgnUpdate.ToString() + ", " + flags.ToString() + ")");
            return EmulatedApi.RedrawWindow(hWnd, lprcUpdate, hrgnUpdate, flags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_InvalidateRect(nint hWnd, RECT* lpRect, int bErase)
        {
            // An invalidation of the whole client area logs lpRect as 0.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::InvalidateRect(" + hWnd.ToString() + ", " + ((nint)lpRect).ToString() + ", " + bErase.ToString() + ")");
            return EmulatedApi.InvalidateRect(hWnd, lpRect, bErase);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_UnhookWindowsHookEx(nint hWnd)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::UnhookWindowsHookEx(" + hWnd.ToString() + ")");
            return EmulatedApi.UnhookWindowsHookEx(hWnd);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_SHGetFileInfo(void* pszPath, uint dwFileAttributes, SHFILEINFOA* psfi, uint cbFileInfo, uint uFlags)
        {
            // psfi is logged as an address, so the filled file info never appears in the trace.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SHGetFileInfo(" + ((nint)pszPath).ToString() + ", " + dwFileAttributes.ToString() + ", " + ((nint)psfi).ToString() + ", " + cbFileInfo.ToString() + ", " + uFlags.ToString() + ")");
            return EmulatedApi.SHGetFileInfo(pszPath, dwFileAttributes, psfi, cbFileInfo, uFlags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static nint Proxy_SHGetFileInfoW(void* pszPath, uint dwFileAttributes, SHFILEINFOW* psfi, uint cbFileInfo, uint uFlags)
        {
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SHGetFileInfoW(" + ((nint)pszPath).ToString() + ", " + dwFileAttributes.ToString() + ", " + ((nint)psfi).ToString() + ", " + cbFileInfo.ToString() + ", " + uFlags.ToString() + ")");
            return EmulatedApi.SHGetFileInfoW(pszPath, dwFileAttributes, psfi, cbFileInfo, uFlags);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_ScreenToClient(nint hWnd, POINT* lpPoint)
        {
            // The point is converted in place at the logged address.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::ScreenToClient(" + hWnd.ToString() + ", " + ((nint)lpPoint).ToString() + ")");
            return EmulatedApi.ScreenToClient(hWnd, lpPoint);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_SetCursorPos(int x, int y)
        {
            // Screen coordinates are logged as given, so negative values on a monitor left of the
            // primary appear with a minus sign.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::SetCursorPos(" + x.ToString() + ", " + y.ToString() + ")");
            return EmulatedApi.SetCursorPos(x, y);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static int Proxy_MessageBeep(int type)
        {
            // A simple beep logs type as -1.
            if (EmulatedApi.Log.HasValue)
                EmulatedApi.Log.Value.WriteLine("APISHIM::MessageBeep(" + type.ToString() + ")");
            return EmulatedApi.MessageBeep(type);
        }
    }
}
