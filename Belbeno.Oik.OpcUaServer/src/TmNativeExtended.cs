using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;
using System;
using Belbeno.Oik.Tm.Native.Api;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Tm.Helpers;

namespace Belbeno.Oik.OpcUaServer;

public class TmNativeExtended
{

    #region TM_BASE_OBJECT_INFO

    public struct TBaseObjectInfo
    {
        public ushort level; //—→ [level - 1]    уровни  1..
        /// <summary>
        /// The array always holds 4 addresses. a[0] is also used for masks.
        /// </summary>
        public ushort[] a; //—→ a[4]        адреса  (a[0] используется для масок!), я расширил, я выделяю память под 4 адреса, хотя база разрешает только 4 уровня вложения
        public string name; //—→ NULL               граница dnp3 NOT NULL-TERMINATED STRING READABLE BUFFER.

        public TBaseObjectInfo()//конструктор по умолчанию
        {
            level = 0;
            // Always allocated with 4 elements, to match a0..a3 in TM_BASE_OBJECT_INFO.
            a = new ushort[4];
            name = "";
        }
    };

    #endregion

    /* AAN information masks */
    // TMAAN_MIN_DATA.mdflg
    #region AAN information masks
    public const byte AAMDF_OVF = 0x01;     /* min/max overflow, bot else   */
    public const byte AAMDF_CALC = 0x02;    /* VALUE_CALCULATED, else   */
    public const byte AAMDF_SER = 0x04;     /* series in use, else      */
    public const byte AAMDF_LAST = 0x08;    /* value_last present, else */
    public const byte AAMDF_CMIN = 0x10;     /* not last min/max from valid quality bot else */
    #endregion
    /* AAN interval data legend */
    //TMAAN_MIN_DATA.legend */
    #region AAN interval data legend
    public const byte AAMDL_NO_DATA = 0x00;  /* there is no data         */
    public const byte AAMDL_NOT_WR = 0xFF;  /* there is no data         */
    public const byte AAMDL_OK = 0x01;     /* data is correct          */
    #endregion
    /*
     * TmSvrInfo.dwPresenceFlags
     */
    #region TmSvrInfo.dwPresenceFlags
    public const uint SIPF_UNIQ_USERS_COUNT = 0x00000001;
    public const uint SIPF_TM_VALUE_COUNT = 0x00000002;
    public const uint SIPF_RB_FILL = 0x00000004;
    public const uint SIPF_RB_MAX_FILL = 0x00000008;
    public const uint SIPF_TM_TOTVALCNT = 0x00000010;
    public const uint SIPF_R_ASYNCB = 0x00000020;
    public const uint SIPF_EXT_VAL_CNT = 0x00000040;
    public const uint SIPF_RB_SIZE = 0x00000080;
    public const uint SIPF_PASSIVE_SERVER = 0x00000100;
    public const uint SIPF_R_SYNCB = 0x00000200;
    public const uint SIPF_KEYID = 0x00000400;
    #endregion

    /* TM_BASE_OBJECT_INFO */ //иерархия моделей
    #region  enum TM_BASE_OBJECT_INFO
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TM_BASE_OBJECT_INFO
    {
        public ushort level; //—→ [level - 1]    уровни  1..
        public ushort a0;
        public ushort a1;
        public ushort a2;
        public ushort a3; //—→ a[4] 
        /// <summary>
        /// A pointer to native memory, not a string. Reading the name needs a separate marshal
        /// step.
        /// </summary>
        public IntPtr p_name; //—→ NULL               граница dnp3
    }
    #endregion

    /* TM_SERVER_INFO */ //информация о сервере
    #region statics TM_SERVER_INFO @ EXTENDED
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TM_SERVER_INFO //EXTENDED 160?  ↑385  .386
    {
        /// <summary>
        /// This is a fixed 64-char inline buffer. Changing SizeConst or the field order changes the
        /// native layout.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Description;
        public uint dwType;
        public uint dwHeapUsage;
        public uint dwWSMin;
        public uint dwWSMax;
        public uint HandleCount;
        public uint StartTime;
        // Time of server startup as seconds since 1970.
        public uint ConfChangeTime;
        public uint ThreadCount;
        public uint UserCount;
        public uint LogonCount;
        public uint PresenceFlags;
        public uint UniqUserCount;
        public uint TmValueCount;
        public uint ReserveBufFill;
        public uint ReserveBufMaxFill;
        public uint TmTotValCnt;
        public uint ReserveSentAsyncBytes;
        ////////////// EXTENDED SERVER INFORMATION
        public uint TmExtValueCnt; //	ULONG 	EXT_VAL_CNT  	Количество записей в дополнительной памяти под длинные (LONG) значения телеизмерений
        public uint DtmxLastCommit; //	UNIX_TIME_GMT 	DTMX_LAST_COMMIT 	Время последней регистрации изменений
        public uint DtmxBufFill; //	ULONG 	DTMX_BUF_FILL 	Количество записей в кольцевом буфере тм изменений
        public uint AnalogRetroWrites; //	ULONG 	RETRO_WR_COUNT 	Счетчик записей истории аналоговых величин
        public uint ReserveBufSize; //	ULONG 	RB_SIZE 	Размер кольцевого буфера (в байтах)
                                    //Вообще говоря, доступно 40 байт на весь блок (TM_SERVER_INFO)
        public uint ReserveSentSyncBytes; //	ULONG 	R_SYNCB 	Объем синхронных данных (в байтах), переданных абоненту на клиентский узел
        public uint ReserveAsyncPackets; // (↑2.65) R_APCK 	Количество предоставленных пакетов асинхронных данных
        public uint ReserveSeconds;//	ULONG 	R_SECS 	Длина устойчивого кольцевого буфера в секундах;      
        public uint ReserveAsyncXPercent;//	ULONG 	R_AXP 	Процент асинхронных данных в устойчивом кольцевом буфере (R_ASYNCB/R_SECS)//	ULONG 	R_ASYB_... 	Количество байт G-асинхронных данных (G = 0..3)
        public uint TobSetCount; //	LONG 	TOB_CNT 	Количество объектов, содержащихся в загруженном файле base.tmo
        /// <summary>
        /// KeyId, RetroVersion, EvLogVersion, TmValueMaxCount and Reserved all make up the fixed
        /// tail. With Pack = 1 every field keeps its byte offset, so fields may only be added by
        /// taking them out of Reserved.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] KeyId; //	BYTE 	KEYID[8] 	Идентификатор загруженного файла software.key в формате hexdata[16], последний байт равен 0     
        public byte RetroVersion; //	BYTE 	RETRO_VER 	Номер версии исторического архива (1..5)
        public byte EvLogVersion;// EVLOG_VER (≥ 2.65) Номер версии журнала событий (0xFF = журнал отсутствует, 1 = TMSEVENT, 2 = TMELX)
        public uint TmValueMaxCount; //	ULONG 	TM_MAX_CNT 	Максимальное возможное количество телеизмерений (min(64000, ↑- 2.839)
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 38)]
        public byte[] Reserved;// BYTE 	RESERVED[38] 	Не используются.
    }
    #endregion

    /* TMAAN_STATS */ // аан статистика
    #region statics TMAAN_STATS
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMAAN_STATS
    {
        /// <summary>
        /// These are auto-properties, so the fields they back still lay out in order with Pack = 1.
        /// </summary>
        public uint Ok { get; set; }
        public uint Last_mc_ms { get; set; }
        public uint Last_hc_ms { get; set; }
        public uint Last_dc_ms { get; set; }
        public uint Megabytes { get; set; }
    };
    #endregion

    /* TMAAN_MIN_DATA */ //почти не использовалась, тк использовалась суточная и часовая
    #region  TMAAN_MIN_DATA
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMAAN_MIN_DATA
    {
        /// <summary>
        /// The field order and types here are the native record layout. V_avg is a ushort, unlike
        /// the float fields around it.
        /// </summary>
        public byte Legend { get; set; }
        public byte Mdflg { get; set; }
        public float V_min { get; set; }
        public float V_max { get; set; }
        public float V_last { get; set; }
        public ushort V_avg { get; set; }
        public uint V_tmflg { get; set; }
        public uint Series { get; set; }
    }
    #endregion

    /* TMAAN_SR_DATA */ //состав серии
    #region TMAAN_SR_DATA
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMAAN_SR_DATA
    {
        /// <summary>
        /// This layout is stepped through with Marshal.SizeOf as the stride, so any new field
        /// shifts every item after the first.
        /// </summary>
        public ushort Ms { get; set; }
        public float Value { get; set; }
        public uint Flags { get; set; }
    }
    #endregion

    /* Imports */
    /*
     * TMCEXP_API LONG WINAPI tmcEnumBaseObjects
       in       INT cid
       in       ULONG uxt
       in       USHORT level
       in       USHORT a[4]
       out      TM_BASE_OBJECT_INFO* table
       in       ULONG maxcnt
       inOut    ULONG* cnt
     */
    #region tmcEnumBaseObjects
    [DllImport("libif_cfs", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr tmcEnumBaseObjects(
        int cid,
        [In, Out] ref uint cnt);
    #endregion

    #region mk_uxtime

    [DllImport("libif_cfs", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint mk_uxtime(uint Year, uint Month, uint Day, uint Hour, uint Minute, uint Second);

    #endregion

    #region uxtime2uxgmtime

    [DllImport("libif_cfs", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint uxtime2uxgmtime(uint time);

    #endregion

    #region uxgmtime2uxtime

    [DllImport("libif_cfs", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint uxgmtime2uxtime(uint time);

    #endregion

    #region  tmcAanGetStats
    /*
    * extern "C" TMCEXP_API BOOL WINAPI tmcAanGetStats
	 `      in      int cid,
            inOut   TMAAN_STATS *stats,
            in      uint cb_stats);
	 */
    [DllImport("libif_cfs", CallingConvention = CallingConvention.StdCall)]
    public static extern bool tmcAanGetStats(int cid, [In, Out] ref TMAAN_STATS stats, uint cb_stats);
    #endregion

    #region tmcAanGetValues
    [DllImport("libif_cfs", CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr tmcAanGetValues(
        int cid,
        uint tma,
        uint ut,
        byte b_ser,
        [In, Out] ref ushort pcnt,
        [In, Out] byte[] errBuf,
        uint cb_errs);
    #endregion

    /*
    * API tmcGetServerInfo
    */

    #region  API tmcGetServerInfo
    [DllImport("libif_cfs", CallingConvention = CallingConvention.StdCall)]
    public static extern short tmcGetServerInfo(int cid, [In, Out] ref TM_SERVER_INFO info);
    #endregion

    #region dll_impl

    /*TMS_API LONG WINAPI tmcGetServerInfo
                IN             INT cid,
                OUT            struct TM_SERVER_INFO* info */

    #endregion

    #region  tmcEventLogByElixEx3
    // 64 bit

    /*
  * TMCEXP_API DWORD WINAPI tmcEventLogByElixEx3
            in              INT cid,
            inOut           TTMSElix* elix,
            in              USHORT EvMask,
            in              ULONG Start,
            in              ULONG End,
            in              USHORT NotMoreThan
            const TTMSElix is my parameter
    */
    [DllImport("libif_cfs", CallingConvention = CallingConvention.StdCall)]
    static extern IntPtr tmcEventLogByElixEx3(int cid, [In, Out] ref TmNativeDefs.TTMSElix elix, ushort EvMask,
        uint Start, uint End, ushort NotMoreThan);

    #endregion

    #region bool_template
    /// <summary>
    /// Tries the larger StatusDataEx layout first, then falls back to the size of StatusData. Both
    /// branches unmarshal into StatusDataEx. Returns false, leaving std as it was, when data is
    /// shorter than both.
    /// </summary>
    public static bool GetEventStatusData(byte[] data, ref TmNativeDefs.StatusDataEx std)
    {
        var sz = Marshal.SizeOf<TmNativeDefs.StatusDataEx>();
        if (data.Length >= sz)
        {
            var unmanagedPointer = Marshal.AllocHGlobal(sz);
            Marshal.Copy(data, 0, unmanagedPointer, sz);
            std = (TmNativeDefs.StatusDataEx)Marshal.PtrToStructure(unmanagedPointer, std.GetType());
            Marshal.FreeHGlobal(unmanagedPointer);
            return true;
        }

        sz = Marshal.SizeOf<TmNativeDefs.StatusData>();
        if (data.Length >= sz)
        {
            var szEx = Marshal.SizeOf<TmNativeDefs.StatusDataEx>();
            var unmanagedPointer = Marshal.AllocHGlobal(szEx);
            Marshal.Copy(new byte[szEx], 0, unmanagedPointer, szEx);
            Marshal.Copy(data, 0, unmanagedPointer, sz);
            std = (TmNativeDefs.StatusDataEx)Marshal.PtrToStructure(unmanagedPointer, std.GetType());
            Marshal.FreeHGlobal(unmanagedPointer);
            return true;
        }

        return false;
    }
    #endregion

    #region Tmc_event_decode
    public static bool DecodeElix(
        TmNativeDefs.TTMSElix elix,
        ref uint loc_ut,
        ref ushort loc_ms,
        ref uint el_idx)
    {
        // The top 32 bits of M are the local unix seconds, and bits 16..31 are the milliseconds.
        // The low 16 bits of M are dropped.
        loc_ut = (uint)(elix.M >> 32);
        loc_ms = (ushort)(elix.M >> 16);
        // Only the low 21 bits of R form the event log index (mask 0x1FFFFF, so at most 2097151).
        el_idx = (uint)(elix.R & 0x1FFFFF);
        return true;
    }
    #endregion

    #region EvenTimeBufToUTLoc
    public static bool EvenTimeBufToUTLoc(byte[] buf, ref uint loc_ut, ref ushort loc_ms)
    {
        return EvenTimeStringToUTLoc(Encoding.ASCII.GetString(buf), ref loc_ut, ref loc_ms);
    }
    #endregion

    #region tmc_events_sup
    public static bool EvenTimeStringToUTLoc(string s, ref uint loc_ut, ref ushort loc_ms)
    {
        ushort temp_loc_ms = 0; // Default
        // Expected form is "<date> <time>[.ms]" with exactly one space. Extra spaces or a missing
        // part return false, and loc_ut and loc_ms are left unchanged.
        string[] v = s.Split(' ');
        if (v.Length != 2)
            return false;
        string[] w = v[1].Split('.');
        if (w.Length == 1)
            temp_loc_ms = 0;
        else if (w.Length == 2)
        {
            // Milliseconds text must be two or three digits; "5" or "1234" is rejected further
            // down.
            int l = w[1].Length;
            if (l == 0)
                return false;
            // This compares a char with the numeric value 0, not the digit '0', so it only matches
            // a NUL char. After it, l is checked, but w[1] itself is still what gets parsed.
            if (w[1][l - 1] == 0)
                l--;
            if (l == 0)
                return false;
            if (!ushort.TryParse(w[1], out temp_loc_ms))
                return false;
            // Two digits are hundredths, so ".45" gives 45 * 10 = 450 ms. Three digits are used as
            // they are.
            if (l == 2)
                temp_loc_ms *= 10;
            else if (l != 3)
                return false;
            if (temp_loc_ms > 999)
                return false;
        }
        else
            return false;
        /* w[0] !!! */
        string[] e = w[0].Split(':');
        if (e.Length != 3)
            return false;
        if (!uint.TryParse(e[0], out uint temp_loc_hour))
            return false;
        if (!uint.TryParse(e[1], out uint temp_loc_min))
            return false;
        if (!uint.TryParse(e[2], out uint temp_loc_sec))
            return false;
        string[] b = v[0].Split('.');
        if (b.Length != 3)
            return false;
        if (!uint.TryParse(b[0], out uint d))
            return false;
        if (!uint.TryParse(b[1], out uint m))
            return false;
        if (!uint.TryParse(b[2], out uint y))
            return false;
        // This accepts "dd.mm.yyyy" and "yyyy.mm.dd". If the first field looks like a year, or the
        // last field can't be one, the first and last fields are swapped. "2024.03.15" then reads
        // as d=15, m=3, y=2024.
        if (d >= 1970 || y < 1970)
        {
            uint dtemp = d;
            d = y;
            y = dtemp;
        }
        // The ranges are checked after the swap, so a date with no field of 1970 or more fails
        // here. Day 31 is accepted for any month, and mk_uxtime gets the final say.
        if (d is < 1 or > 31
            || m is < 1 or > 12
            || y is < 1970 or > 2100
            || temp_loc_hour > 23
            || temp_loc_min > 59
            || temp_loc_sec > 59)
            return false;
        loc_ut = mk_uxtime(y, m, d, temp_loc_hour, temp_loc_min, temp_loc_sec);
        // A result of 0 from mk_uxtime counts as a failure, so a time that maps to 0 is never
        // accepted.
        if (loc_ut == 0)
            return false;
        loc_ms = temp_loc_ms;
        return true;
    }
    #endregion

    //Exported:
    #region AanGetStats
    public static TMAAN_STATS? AnnGetStats(int cid)
    {
        var stats = new TMAAN_STATS();
        var sizeofstats = Marshal.SizeOf<TMAAN_STATS>();
        // The struct size goes in as cb_stats so the native side knows how much of the struct it
        // may fill. A false result gives null.
        if (!tmcAanGetStats(cid, ref stats, (uint)sizeofstats))
            return null;
        return stats;
    }
    #endregion

    #region AanGetValuesMinute
    /// <summary>
    /// Reads one minute of an analog archive value, with its series when present. The tuple is
    /// (data or null, series items, error text). The error text is empty only on success.
    /// </summary>
    public static (TMAAN_MIN_DATA?, List<TMAAN_SR_DATA>, string) AanGetValuesMinute(int cid, uint tma, uint ut)
    {
        // One record is requested. The native call reports back through pcnt how many it returned,
        // and anything other than 1 is refused below.
        ushort pcnt = 1;
        var errsTemp = new byte[256];
        IntPtr p_r = IntPtr.Zero;
        try
            {
            // The b_ser and cb_errs arguments are passed the AAMDF_SER and SIPF_PASSIVE_SERVER
            // constants (4 and 0x100). The numbers are what reach the native side, not the names.
            p_r = tmcAanGetValues(cid, tma, ut, AAMDF_SER, ref pcnt, errsTemp, SIPF_PASSIVE_SERVER);
        }
        catch (Exception ex)
        {
            // An exception from the native call is logged and reported as the text "Exception".
            // pcnt and the buffer are not looked at.
            Belbeno.Oik.Tm.Helpers.Tms.PrintError(ex.Message);
            return (null, new(), "Exception");
        }

        // On a null result the error buffer is decoded as Windows-1251 text. No native memory has
        // to be freed on this path.
        if (p_r == IntPtr.Zero)
            return (null, new(), EncodingUtil.Win1251BytesToUtf8(errsTemp));
        if (pcnt != 1)
        {
            TmNative.tmcFreeMemory(p_r);
            return (null, new(), "Bad count");
        }

        var p_min = Marshal.PtrToStructure<TMAAN_MIN_DATA>(p_r);
        var ilist = new List<TMAAN_SR_DATA>();
        if ((p_min.Mdflg & AAMDF_SER) != 0 && p_min.Series != 0)
        {
            // Series holds a byte offset from the start of the returned block, not a count. It is
            // overwritten with the item count further down.
            var src = IntPtr.Add(p_r, (int)p_min.Series);
            int sz = Marshal.SizeOf<TMAAN_SR_DATA>();
            do
            {
                var i_data = Marshal.PtrToStructure<TMAAN_SR_DATA>(src);
                // An Ms of 0xFFFF marks the end of the series.
                if (i_data.Ms == 0xFFFF) break;
                ilist.Add(i_data);
                src = IntPtr.Add(src, sz);
            } while (ilist.Count < 1000);
            p_min.Series = (uint)ilist.Count;
        }
        else
        {
            p_min.Series = 0;
        }

        // The native block is freed only after the record and the series have been copied into
        // managed structs. Nothing may keep p_r after this.
        TmNative.tmcFreeMemory(p_r);
        return (p_min, ilist, string.Empty);
    }
    #endregion

}
/// <summary>
/// Интерфейс параметров сессии подключения к серверу ТМ
/// </summary>
public class BelbenoSessionParms
{
    public string Name;
    /// <summary>
    /// Права доступа
    /// </summary>
    public TmAccessRights AccessRights;
    /// <summary>
    /// Идентификатор сессий
    /// </summary>
    public int UserCid;
    /// <summary>
    /// использует для запроса аан. (6 запросов одновременно нельзя..)
    /// </summary>
    public object AanLock;
    public BelbenoSessionParms(TmAccessRights accessRights, int user_cid)
    {
        this.AccessRights = accessRights;
        this.UserCid = user_cid;
        // Each session gets its own lock object, so requests are serialized within a session, not
        // across sessions.
        this.AanLock = new();
    }
}
