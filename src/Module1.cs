using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;


//----------------------------------------------------------------------------------------------
internal partial class Module1
{
    /// <summary>
    /// [FixedAddressValueType] keeps each of these statics at one fixed address for its whole
    /// lifetime, so native code can hold a pointer to it. DomainUnload sets uninitialized to 1
    /// through Interlocked.Exchange, so its teardown runs at most once for a domain while
    /// initialized is nonzero.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    /// <summary>
    /// In this class the Progress.State fields are only written by the Reset methods, which put
    /// each one back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State perAppDomainState;

    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeState;

    /// <summary>
    /// DomainUnload does nothing while this is 0, and ResetInitialized returns it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State vtablesState;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State perProcessState;

    /// <summary>
    /// Capacity of the per-domain exit table in 4-byte slots. _initatexit_app_domain sets it to 32
    /// to match its 128-byte block, and _atexit_helper raises it whenever it grows the table.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Begin and end of the per-domain exit table, both held in EncodePointer form. Begin equal to
    /// end means the table is empty, which is how _initatexit_app_domain leaves it.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void** __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe void** __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the module lock object, or null when no lock exists. GetLockHandle
    /// turns it back into a GCHandle, and SetLockObject clears it before storing a new one.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Counts InitializeLock calls not yet matched by FinalizeLock. AddLockRef resets it to 0 when
    /// it creates a new lock object, and the lock is freed when the count returns to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount = 0;

    /// <summary>
    /// DecodePointer reverses EncodePointer. The exit tables store their begin and end pointers
    /// encoded, so _atexit_helper decodes both before touching a table and encodes them again
    /// afterwards.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [DllImport("KERNEL32.dll")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern unsafe void* EncodePointer(void* Ptr);


    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* xl(tAString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* xm(tAString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* xn(tWString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* xo(tWString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* xp(tDecimal* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* xp(tDecimal* p0, int p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* xp(tDecimal* p0, double p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void xq(tDecimal* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void xr(tErrorHandler* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDateTime* xs(tDateTime* p0, int p1, int p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void xt(tDateTime* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint Pos(sbyte p0, tAString* p1, uint p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint Pos(sbyte* p0, tAString* p1, uint p2);

    /// <summary>
    /// Allocates size bytes of unmanaged memory with AllocHGlobal, which throws
    /// OutOfMemoryException on failure instead of returning null. Blocks from here are released
    /// with delete, which frees through FreeHGlobal. The size is cast to int, so it must not exceed
    /// int.MaxValue.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void* @new(uint size)
    {
        return Marshal.AllocHGlobal((int)size).ToPointer();
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fclose(_iobuf* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int HMS2Time(uint p0, uint p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe XPosObject* xu(XPosObject* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool xv(XPosObject* p0, tWString* p1, int* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool xv(XPosObject* p0, tWString* p1, tWString* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool xw(XPosObject* p0, tWString* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool xx(XPosObject* p0, int* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* xy(XPosObject* p0, tWString* p1, tWString* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void xz(XPosObject* p0, int p1, tWString* p2);

    /// <summary>
    /// Only digits at the very end count: "COM12" gives 12, and "COM" or "COM3A" gives 0 because
    /// \d+$ finds no trailing run. A digit run too long for int makes int.Parse throw
    /// OverflowException instead of returning 0.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int PortNumber(tWString* stPortName)
    {
        // The port number is the run of digits that ends the name: "COM3" gives 3.
        Match number = Regex.Match(new string(stPortName->GetWString()), "\\d+$");
        return number.Success ? int.Parse(number.Value) : 0;
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WStrCmp(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* Sub(tAString* p0, tAString* p1, uint p2, uint p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* yb(tAString* p0, tAString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* yb(tAString* p0);

    /// <summary>
    /// Frees the byte buffer held at offset 8, then zeroes the length and pointer so the string
    /// reads as empty. Because delete on a null pointer frees nothing, a second call on the same
    /// string releases nothing further.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void DestroyAString(tAString* text)
    {
        delete(*(void**)((byte*)text + 8));
        *(int*)text = 0;
        *(sbyte**)((byte*)text + 8) = null;
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void yd(tAString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* ye(tAString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* yf(tAString* p0, tAString* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe XFRObject* yg(XFRObject* p0);

    /// <summary>
    /// Any non-digit prefix is skipped, and the port and baud digits must be joined by one colon
    /// and end the string. For "COM3:115200", group 1 is 3 and group 2 is 115200, and they are
    /// stored at offsets 112 and 132. Fp510OpenDevice reads those two offsets right after a true
    /// result.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ParseDeviceId(XFRObject* pos, tWString* stDevID)
    {
        // A device id is "PORT:BAUD", e.g. "COM3:115200".
        Match id = Regex.Match(new string(stDevID->GetWString()), "^\\D*(\\d+):(\\d+)$");
        // "COM3:0" fails on the baud check and "COM3" fails the pattern, and in both cases the
        // object is left untouched. A non-numeric baud cannot reach the parse, because the pattern
        // accepts only digits.
        if (!id.Success || int.Parse(id.Groups[2].Value) <= 0)
        {
            return false;
        }
        *(int*)((byte*)pos + 112) = int.Parse(id.Groups[1].Value);
        *(int*)((byte*)pos + 132) = int.Parse(id.Groups[2].Value);
        return true;
    }

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yi(XFRObject* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yj(XFRObject* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yk(XFRObject* p0, XFRObject.XFRCheckType p1, tWString* p2, tWString* p3, tWString* p4, tWString* p5, tWString* p6);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yl(XFRObject* p0, tWString* p1, tWString* p2, tWString* p3, tDecimal* p4, tDecimal* p5, int p6, int p7, int p8, tWString* p9, int p10, tWString* p11, tWString* p12, tWString* p13);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool ym(XFRObject* p0, tWString* p1, tDecimal* p2, int p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yn(XFRObject* p0, tWString* p1, tDecimal* p2, int p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yo(XFRObject* p0, tDecimal* p1, tDecimal* p2, tDecimal* p3, tDecimal* p4, tDecimal* p5, tDecimal* p6, tDecimal* p7, tWString* p8, tWString* p9, tDateTime* p10, tDecimal* p11, tWString* p12);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yp(XFRObject* p0, tWString* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yq(XFRObject* p0, tDecimal* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool yr(XFRObject* p0, tDecimal* p1);

    /// <summary>
    /// Writes NotSupportedError into the int at offset 8 of the object. The Atol10 and FP510 stubs
    /// pass their own objects cast to XFRObject, so all three share that error field.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void SetNotSupportedError(XFRObject* pos)
    {
        *(int*)((byte*)pos + 8) = NotSupportedError;
    }

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* yt(XFRObject* p0, tAString* p1, tWString* p2, int* p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void yu(XFRObject* p0, tWString* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _com_issue_error(int p0);

    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void delete(void* memory)
    {
        Marshal.FreeHGlobal(new IntPtr(memory));
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void yv(void* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int DMY2Date(uint p0, uint p1, uint p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* yw(tErrorHandler* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void yx(tErrorHandler* p0);

    /// <summary>
    /// Compares the m_Value decimals numerically and returns a negative, zero or positive number.
    /// Because the comparison is numeric, 1.0 and 1.00 compare equal even though their scales
    /// differ. DecimalNotEqual, DecimalLess and DecimalGreater are all built on this result.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe int DecCmp(tDecimal* left, tDecimal* right)
    {
        return decimal.Compare(left->m_Value, right->m_Value);
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* fgets(sbyte* p0, int p1, _iobuf* p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* Trim(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tAString* Trim(tAString* p0, tAString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* yy(tDecimal* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double yz(tDecimal* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* za(tDecimal* p0, tDecimal* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int atoi(sbyte* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* strstr(sbyte* p0, sbyte* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, [MarshalAs(UnmanagedType.U1)] bool p1, char* p2, tWString* p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, [MarshalAs(UnmanagedType.U1)] bool p1, tWString* p2, char* p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, [MarshalAs(UnmanagedType.U1)] bool p1, tWString* p2, tWString* p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, uint p1, sbyte* p2, uint p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, sbyte* p1, uint p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, tAString* p1, uint p2);

    /// <summary>
    /// Builds a new wide string in text from a null-terminated char buffer. Whatever text held
    /// before is overwritten, not freed, so text must be fresh or already destroyed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe tWString* ConstructWString(tWString* text, char* chars)
    {
        int length = 0;
        // The length is counted up to the first null. A null chars pointer gives length 0, and the
        // copy below then moves no bytes.
        while (chars != null && chars[length] != '\0')
        {
            length++;
        }
        // For "AB" the length is 2, so 6 bytes are allocated: 4 for the characters and 2 for the
        // terminating null written below.
        char* buffer = (char*)@new((uint)(length + 1) * 2u);
        Buffer.MemoryCopy(chars, buffer, length * 2, length * 2);
        // The stored length at offset 0 leaves out this terminator, and that count is what Len
        // returns.
        buffer[length] = '\0';
        *(int*)text = length;
        *(char**)((byte*)text + 8) = buffer;
        return text;
    }

    /// <summary>
    /// Copies source into its own freshly allocated buffer, so source and text can each be
    /// destroyed on their own without freeing the same buffer twice.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe tWString* ConstructWString(tWString* text, tWString* source)
    {
        return ConstructWString(text, source->GetWString());
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zz(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0);

    /// <summary>
    /// Uses the same layout as DestroyAString, with the pointer at offset 8 and the length at
    /// offset 0. Both are cleared after the free, so a repeated call frees nothing more.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe void DestroyWString(tWString* text)
    {
        delete(*(void**)((byte*)text + 8));
        *(int*)text = 0;
        *(char**)((byte*)text + 8) = null;
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zd(tWString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ze(tWString* p0);

    /// <summary>
    /// Encodes the wide string with the given code page and stores the bytes as a new narrow string
    /// in result, overwriting it without freeing. The stored length counts bytes, not characters,
    /// so a character the code page encodes in two bytes adds 2. Encoding.GetEncoding throws for a
    /// code page the platform does not know.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static unsafe tAString* ToAString(tWString* text, tAString* result, uint codePage)
    {
        byte[] bytes = System.Text.Encoding.GetEncoding((int)codePage).GetBytes(new string(text->GetWString()));
        // For "ABC" in a single-byte code page, 3 bytes come back and 4 are allocated, with the
        // last one holding the terminating zero.
        sbyte* buffer = (sbyte*)@new((uint)bytes.Length + 1u);
        Marshal.Copy(bytes, 0, new IntPtr(buffer), bytes.Length);
        buffer[bytes.Length] = 0;
        *(int*)result = bytes.Length;
        *(sbyte**)((byte*)result + 8) = buffer;
        return result;
    }

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zg(tWString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zh(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* aaa(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zi(tWString* p0, char* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zi(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zj(tDateTime* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool zk(tDateTime* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zl(_CashControlInterfaceObject* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* zm(XFRObject* p0, tDecimal* p1, tDecimal* p2, XFRObject.XFRVatType p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* zn(XFRObject* p0, tDecimal* p1, tDecimal* p2, XFRObject.XFRVatType p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool zo(XFRObject* p0, XFRObject.XFRCheckType p1, XFRObject.XFRTaxationType p2, tDecimal* p3, tDecimal* p4, tDecimal* p5, tDecimal* p6, tDecimal* p7, tDecimal* p8, tDecimal* p9, tDecimal* p10, tDecimal* p11, tDecimal* p12, tDecimal* p13, [MarshalAs(UnmanagedType.U1)] bool p14, [MarshalAs(UnmanagedType.U1)] bool p15, tWString* p16, tDateTime* p17);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zp(XPrinterObject* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* ot(tDecimal* p0, tDecimal* p1, tDecimal* p2);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tDecimal* zq(tDecimal* p0, tDecimal* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void Date2DMY(int p0, uint* p1, uint* p2, uint* p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, uint p1, char* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zr(XCashControlObject* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* zs(std.exception* p0, std.exception* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* zs(std.exception* p0, sbyte** p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zt(std.exception* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* Sub(tWString* p0, tWString* p1, uint p2, uint p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* ConstructWString(tWString* p0, [MarshalAs(UnmanagedType.U1)] bool p1, tWString* p2, [MarshalAs(UnmanagedType.U2)] char p3);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* zu(tWString* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wtoi(char* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tWString* FExt(tWString* p0, tWString* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void zv(sbyte* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();


    internal static unsafe void RegisterExitCallback()
    {
        _atexit_m((delegate*<void>)(&op));
    }


    //------------------------------------------------------------------------------------------
    internal static unsafe uint Len(tAString* text)
    {
        // The first 32-bit word of the string block holds its length. No null check is made, so text
        // must be valid.
        return (uint)(*(int*)text);
    }


    //------------------------------------------------------------------------------------------
    internal static unsafe uint Len(tWString* text)
    {
        // Reads the same length word as the narrow version, but here the value counts characters
        // rather than bytes, as ConstructWString sets it.
        return (uint)(*(int*)text);
    }


    //------------------------------------------------------------------------------------------
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DecimalNotEqual(tDecimal* left, tDecimal* right)
    {
        // True when the values differ numerically. A difference only in trailing zeros of the
        // scale does not count.
        return DecCmp(left, right) != 0;
    }

    /// <summary>
    /// True only when left is strictly below right: 1.5 against 2 gives true, and 2 against 2 gives
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DecimalLess(tDecimal* left, tDecimal* right)
    {
        return DecCmp(left, right) < 0;
    }

    /// <summary>
    /// Only the trailing number of the port name reaches Atol10Open, so "COM3" opens port 3 and a
    /// name with no trailing digits passes 0. The baud rate is passed on unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10OpenPort(XPosAtol10* pos, tWString* stPortName, int iBaudRate)
    {
        return Atol10Open(pos, PortNumber(stPortName), iBaudRate);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10OpenLogical(XPosAtol10* pos, uint iLogicalNumber)
    {
        // iLogicalNumber is ignored, and the open goes through Atol10Reopen with no arguments.
        return Atol10Reopen(pos);
    }

    /// <summary>
    /// Atol10 reports no model flags and a line width of 0, while FP510 reports a line width of 48.
    /// </summary>
    internal static unsafe uint Atol10GetModelFlags(XPosAtol10* pos)
    {
        return 0u;
    }

    /// <summary>
    /// Always 0, whatever state the object is in.
    /// </summary>
    internal static unsafe uint Atol10GetLineWidth(XPosAtol10* pos)
    {
        return 0u;
    }

    internal static unsafe int Atol10NotSupportedValue(XPosAtol10* pos)
    {
        // SetNotSupportedError is called on the object and 0 is returned as the placeholder value. Callers cannot
        // tell this 0 from a real value without checking the object's state.
        SetNotSupportedError((XFRObject*)pos);
        return 0;
    }

    /// <summary>
    /// Always reports ready without querying the device. The connection is checked only through
    /// Atol10CheckConnection.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10IsReady(XPosAtol10* pos)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10ContinuePrint(XPosAtol10* pos)
    {
        // SetNotSupportedError is called and false is returned because this operation is not supported on Atol10.
        // The same pattern is used by the other unsupported Atol10 and FP510 operations.
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    /// <summary>
    /// bSlip is ignored, and the call is always refused with the not-supported error.
    /// Atol10PrintHeaderLines below also ignores its line range in the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10EjectDocument(XPosAtol10* pos, [MarshalAs(UnmanagedType.U1)] bool bSlip)
    {
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10PrintHeaderLines(XPosAtol10* pos, int FirstLineNumber, int LastLineNumber)
    {
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    internal static unsafe int Atol10CheckConnection(XPosAtol10* pos)
    {
        // Connection is checked by reopening through Atol10Reopen. The result is 1 when connected and 0 when
        // not.
        return Atol10Reopen(pos) ? 1 : 0;
    }

    internal static unsafe XFRObject* CreatePosAtol10()
    {
        // The object is constructed in 288 bytes from @new. If Atol10Construct throws, the finally frees the
        // raw block. A null allocation returns null without constructing anything.
        XPosAtol10* memory = (XPosAtol10*)@new((uint)sizeof(XPosAtol10));
        bool constructed = false;
        XPosAtol10* pos = null;
        try
        {
            if (memory != null)
            {
                pos = Atol10Construct(memory);
            }
            constructed = true;
        }
        finally
        {
            // constructed stays false only when Atol10Construct throws. The raw block is then
            // freed here and the exception keeps propagating, so no caller receives a half-built
            // object.
            if (!constructed)
            {
                delete(memory);
            }
        }
        return (XFRObject*)pos;
    }


    //------------------------------------------------------------------------------------------
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeAtol10Handle(Atol10NetRoot* root)
    {
        // The first 32-bit word of the root holds a GCHandle value, and after Free that word is
        // set to 0. A second free then converts a zero handle, which GCHandle rejects with
        // InvalidOperationException.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XAtol10Net GetAtol10Net(Atol10NetRoot* root)
    {
        // Turns the stored handle back into the XAtol10Net it keeps alive. The cast throws
        // InvalidCastException if the handle targets another type, and GetAtol10NetConst below
        // does exactly the same.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XAtol10Net)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XAtol10Net GetAtol10NetConst(Atol10NetRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XAtol10Net)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    internal static unsafe void delete(void* memory, void* place)
    {
    }


    //------------------------------------------------------------------------------------------
    internal static double abs(double _X)
    {
        // Math.Abs keeps NaN as NaN and turns negative infinity into positive infinity.
        return Math.Abs(_X);
    }


    /// <summary>
    /// True only for a strictly greater left value. As in DecimalLess, equal values give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DecimalGreater(tDecimal* left, tDecimal* right)
    {
        return DecCmp(left, right) > 0;
    }

    /// <summary>
    /// The opened flag at offset 272 is cleared first. A parse or open failure therefore always
    /// leaves it 0, even if an earlier open had set it to 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510OpenDevice(XPosFP510* pos, tWString* stDevID)
    {
        *((byte*)pos + 272) = 0;
        // ParseDeviceId resolves the device id first. On failure the method returns false before Fp510Open is
        // called.
        if (!ParseDeviceId((XFRObject*)pos, stDevID))
        {
            return false;
        }
        // The port and baud rate are read from byte offsets 112 and 132, which ParseDeviceId has just filled
        // in. The result of Fp510Open is kept in the opened flag.
        byte opened = (byte)(Fp510Open(pos, *(int*)((byte*)pos + 112), *(int*)((byte*)pos + 132)) ? 1 : 0);
        *((byte*)pos + 272) = opened;
        // For "COM3:115200", Fp510Open receives port 3 and baud 115200, and the flag becomes 1
        // only if that call returns true.
        return opened != 0;
    }

    /// <summary>
    /// Unlike Fp510OpenDevice, this path does not store the port and baud at offsets 112 and 132
    /// and does not write the opened flag at 272. It passes the trailing port number and the given
    /// baud straight to Fp510Open.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510OpenPort(XPosFP510* pos, tWString* stPortName, int iBaudRate)
    {
        return Fp510Open(pos, PortNumber(stPortName), iBaudRate);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510OpenLogical(XPosFP510* pos, uint iLogicalNumber)
    {
        // iLogicalNumber is ignored, and the open goes through Fp510Reopen with no arguments.
        return Fp510Reopen(pos);
    }

    internal static unsafe uint Fp510GetModelFlags(XPosFP510* pos)
    {
        return 0u;
    }

    /// <summary>
    /// FP510 always reports a line width of 48, and its model flags are 0 like Atol10's.
    /// </summary>
    internal static unsafe uint Fp510GetLineWidth(XPosFP510* pos)
    {
        return 48u;
    }

    /// <summary>
    /// Works the same way as Atol10NotSupportedValue: the error code is set and 0 is returned.
    /// </summary>
    internal static unsafe int Fp510NotSupportedValue(XPosFP510* pos)
    {
        SetNotSupportedError((XFRObject*)pos);
        return 0;
    }

    /// <summary>
    /// Always reports ready, and the device is not queried.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510IsReady(XPosFP510* pos)
    {
        return true;
    }

    /// <summary>
    /// ContinuePrint, EjectDocument and PrintHeaderLines are all refused on FP510 in the same way,
    /// with their arguments ignored.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510ContinuePrint(XPosFP510* pos)
    {
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510EjectDocument(XPosFP510* pos, [MarshalAs(UnmanagedType.U1)] bool bSlip)
    {
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510PrintHeaderLines(XPosFP510* pos, int FirstLineNumber, int LastLineNumber)
    {
        SetNotSupportedError((XFRObject*)pos);
        return false;
    }

    internal static unsafe XFRObject* CreatePosFP510FN()
    {
        // The FP510 object uses sizeof(XPosFP510), 280 bytes, the size Fp510Construct clears. The memory is
        // freed only when construction throws.
        XPosFP510* memory = (XPosFP510*)@new((uint)sizeof(XPosFP510));
        bool constructed = false;
        XPosFP510* pos = null;
        try
        {
            if (memory != null)
            {
                pos = Fp510Construct(memory);
            }
            constructed = true;
        }
        finally
        {
            // Only a throw from Fp510Construct leaves constructed false, so the raw block is freed
            // exactly when no object was built in it.
            if (!constructed)
            {
                delete(memory);
            }
        }
        return (XFRObject*)pos;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeEcrHandle(EcrRoot* root)
    {
        // Follows the same steps as FreeAtol10Handle, for the handle that keeps an XEcrFP510
        // alive, and the root word is zeroed after the free.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XEcrFP510 GetEcr(EcrRoot* root)
    {
        // Returns the XEcrFP510 target of the stored handle. GetEcrConst is identical, and both
        // throw if the root word has already been zeroed by FreeEcrHandle.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XEcrFP510)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XEcrFP510 GetEcrConst(EcrRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XEcrFP510)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RegexIsMatched(tWString* stLine, tWString* stPattern)
    {
        // The pattern comes from stPattern and is not anchored unless it says so, so "ab" matches
        // inside "xaby". A malformed pattern makes Regex.Match throw ArgumentException. The static
        // Match call keeps recently used patterns in the Regex cache.
        return Regex.Match(new string(stLine->GetWString()), new string(stPattern->GetWString())).Success;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePrintImageHandle(PrintImageRoot* root)
    {
        // Releases the GCHandle for the XPrintImage and zeroes the root word. FreePrintFileHandle
        // and FreeSerialPortHandle below follow the same steps for their own objects.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XPrintImage GetPrintImage(PrintImageRoot* root)
    {
        // Each getter reads the root word again on every call, so it must not be used after the
        // matching Free has set that word to 0.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XPrintImage)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreePrintFileHandle(PrintFileRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XPrintFile GetPrintFile(PrintFileRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XPrintFile)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeSerialPortHandle(SerialPortRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe XSerialPort GetSerialPort(SerialPortRoot* root)
    {
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (XSerialPort)handle.Target;
    }


    /// <summary>
    /// The pair holds an int key at offset 0 and a wide string at offset 4. Only the string owns
    /// memory, so only it is destroyed, exactly as DestroyValue does.
    /// </summary>
    internal static unsafe void DestroyPair(std.pair* pair)
    {
        DestroyWString((tWString*)((byte*)pair + 4));
    }

    /// <summary>
    /// An iterator in this tree is a single node pointer in its first word, the form IteratorEquals
    /// compares and IteratorNode reads. Here that word is copied from offset 4 of the tree.
    /// </summary>
    internal static unsafe std._Tree_iterator* GetBegin(std._Tree* tree, std._Tree_iterator* result)
    {
        *(int*)result = *(int*)((byte*)tree + 4);
        return result;
    }

    /// <summary>
    /// Frees every node at and below _Rootnode unless it is a nil sentinel, which has a nonzero
    /// byte at offset 33. Each pass recurses into the right child, steps to the left child,
    /// destroys the value at offset 12 and frees the node. Recursion depth therefore follows right
    /// links, while left links are walked by the loop.
    /// </summary>
    internal static unsafe void EraseSubtree(std._Tree* tree, std._Tree_nod._Node* _Rootnode)
    {
        std._Tree_nod._Node* node = _Rootnode;
        if (*((sbyte*)((byte*)_Rootnode + 33)) == 0)
        {
            // This address is only handed to DestroyValue, which does not read its allocator
            // argument.
            std._Tree* allocator = (std._Tree*)((byte*)tree + 13);
            do
            {
                EraseSubtree(tree, *(std._Tree_nod._Node**)((byte*)node + 8));
                // The left child is read before the node is freed, because afterwards the node's
                // memory is already released.
                node = *(std._Tree_nod._Node**)node;
                DestroyValue((std.value_allocator*)allocator, (std.pair*)((byte*)_Rootnode + 12));
                delete((void*)_Rootnode);
                _Rootnode = node;
            }
            while (*((sbyte*)((byte*)node + 33)) == 0);
        }
    }

    /// <summary>
    /// The tree keeps a pointer to its head node at offset 4. RightmostLink is that node's right
    /// link at +8 and RootLink its parent link at +4, the same offsets RightLink and ParentLink use
    /// on any node.
    /// </summary>
    internal static unsafe std._Tree_nod._Node** RightmostLink(std._Tree* tree)
    {
        return (std._Tree_nod._Node**)(*(byte**)((byte*)tree + 4) + 8);
    }

    internal static unsafe std._Tree_nod._Node** RootLink(std._Tree* tree)
    {
        return (std._Tree_nod._Node**)(*(byte**)((byte*)tree + 4) + 4);
    }

    /// <summary>
    /// Node layout used throughout: left link at 0, parent at 4, right at 8, the stored pair from
    /// 12 with its int key first, the color byte at 32 and the nil flag at 33.
    /// </summary>
    internal static unsafe int* NodeKey(std._Tree_nod._Node* _Pnode)
    {
        return (int*)((byte*)_Pnode + 12);
    }

    /// <summary>
    /// Plain int ordering, and the comparer is not read. Key 3 sorts before key 7, and equal keys
    /// are not less in either direction.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool KeyLess(std.less* comparer, int* _Left, int* _Right)
    {
        return *_Left < *_Right;
    }

    /// <summary>
    /// Two iterators are equal when they point at the same node. The stored values are not
    /// compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEquals(std._Tree_const_iterator* iterator, std._Tree_const_iterator* _Right)
    {
        return *(int*)iterator == *(int*)_Right;
    }

    internal static unsafe std._Tree_nod._Node* IteratorNode(std._Tree_unchecked_const_iterator* iterator)
    {
        return *(std._Tree_nod._Node**)iterator;
    }

    internal static unsafe sbyte* IsNilFlag(std._Tree_nod._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 33);
    }

    internal static unsafe std._Tree_nod._Node** LeftLink(std._Tree_nod._Node* _Pnode)
    {
        return (std._Tree_nod._Node**)_Pnode;
    }

    internal static unsafe std._Tree_nod._Node** ParentLink(std._Tree_nod._Node* _Pnode)
    {
        return (std._Tree_nod._Node**)((byte*)_Pnode + 4);
    }

    internal static unsafe std._Tree_nod._Node** RightLink(std._Tree_nod._Node* _Pnode)
    {
        return (std._Tree_nod._Node**)((byte*)_Pnode + 8);
    }

    /// <summary>
    /// count is ignored and exactly one node block is freed, matching one node per allocation.
    /// </summary>
    internal static unsafe void DeallocateNode(std.node_allocator* allocator, std._Tree_nod._Node* _Ptr, uint count)
    {
        delete((void*)_Ptr);
    }

    internal static unsafe void DestroyValue(std.value_allocator* _Alval, std.pair* _Pdest)
    {
        DestroyWString((tWString*)((byte*)_Pdest + 4));
    }

    /// <summary>
    /// The key is the pair's first int, so for a node the same int is reached through NodeKey.
    /// </summary>
    internal static unsafe int* PairKey(std.pair* _Val)
    {
        return (int*)_Val;
    }

    /// <summary>
    /// Steps the iterator in place through IteratorIncrement and returns that same iterator, so
    /// calls can be chained. Decrement mirrors it with IteratorDecrement.
    /// </summary>
    internal static unsafe std._Tree_const_iterator* Increment(std._Tree_const_iterator* iterator)
    {
        IteratorIncrement((std._Tree_unchecked_const_iterator*)iterator);
        return iterator;
    }

    internal static unsafe std._Tree_const_iterator* Decrement(std._Tree_const_iterator* iterator)
    {
        IteratorDecrement((std._Tree_unchecked_const_iterator*)iterator);
        return iterator;
    }

    /// <summary>
    /// The color byte at offset 32 sits just before the nil flag at 33, and both are single bytes.
    /// </summary>
    internal static unsafe sbyte* NodeColor(std._Tree_nod._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 32);
    }

    /// <summary>
    /// Builds a copy of _Src at _Pdest: the int key is copied and the string gets its own buffer. A
    /// null _Pdest constructs nothing and is not treated as an error.
    /// </summary>
    internal static unsafe void ConstructPair(std.value_allocator* _Alval, std.pair* _Pdest, std.pair* _Src)
    {
        std.pair* place = _Pdest;
        bool constructed = false;
        try
        {
            if (_Pdest != null)
            {
                *(int*)_Pdest = *(int*)_Src;
                ConstructWString((tWString*)((byte*)_Pdest + 4), (tWString*)((byte*)_Src + 4));
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                // This runs only when the string copy throws. The placement delete has an empty
                // body, so the memory stays with its owner and nothing is freed.
                delete((void*)place, (void*)_Pdest);
            }
        }
    }

    /// <summary>
    /// uint.MaxValue marks a reason that has not been recorded. The result is false only when a
    /// DllMain reason of 0 or 1 (process detach or attach in the Windows numbering) is recorded and
    /// no vcclrit reason is; every other combination gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        bool dllMainReasonSet = __native_dllmain_reason != uint.MaxValue;
        if (!dllMainReasonSet)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// Carries both the exception that stopped loading and the one raised afterwards, so neither is
    /// lost. Cleanup throws through here when its own teardown fails.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// InitializeUninitializer registers DomainUnload through this method.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe Guid ToGuid(_GUID* guid)
    {
        // Reads the 16-byte GUID layout in the machine's own byte order: a 32-bit field at 0, two
        // 16-bit fields at 4 and 6, then eight single bytes at offsets 8 to 15.
        return new Guid(*(uint*)guid, *(ushort*)((byte*)guid + 4), *(ushort*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe int DefaultDomainCallback(void* cookie)
    {
        // The callback does no work beyond returning 0.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitializationNeeded()
    {
        // ExitDefaultDomain clears processInitialized and nativeInitialized, so after an exit this
        // can report true again. The second branch also needs the native startup state to be 0,
        // the value ExitDefaultDomain writes back after _cexit.
        return (vp() && !processInitialized) || (vq() && !nativeInitialized && (int)__native_startup_state == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetStartupFlag()
    {
        return startupFlag;
    }

    /// <summary>
    /// Each Reset method puts one progress field back to 0 or false, without the lock and without
    /// Interlocked.
    /// </summary>
    internal static void ResetInitialized()
    {
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetVtablesState()
    {
        vtablesState = (CrtImplementationDetails.Progress.State)0;
    }

    internal static void ResetNativeState()
    {
        nativeState = (CrtImplementationDetails.Progress.State)0;
    }

    internal static void ResetPerProcessState()
    {
        perProcessState = (CrtImplementationDetails.Progress.State)0;
    }

    internal static void ResetPerAppDomainState()
    {
        perAppDomainState = (CrtImplementationDetails.Progress.State)0;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* support)
    {
        // Each stage stores its own failure message in the support handle before running. If
        // anything throws, Initialize reads the latest message with GetHandleTarget and puts it
        // into the ModuleLoadException.
        SetHandleTarget((StringRoot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeProcess();
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* support)
    {
        // The message is set before DomainUnload is added to the unload handlers, so a failure
        // while registering reports this stage.
        SetHandleTarget((StringRoot*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(DomainUnload);
    }

    [SecurityCritical]
    internal static void AppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int ExitDefaultDomain(void* cookie)
    {
        // _exit_callback runs first, while processInitialized is still true, and the flags are
        // cleared only after it returns.
        _exit_callback();
        processInitialized = false;
        // The C runtime is torn down only if this module started it, and startedNativeRuntime is cleared so the
        // teardown cannot run twice.
        if (startedNativeRuntime)
        {
            _cexit();
            __native_startup_state = (__enative_startup_state)0;
            startedNativeRuntime = false;
        }
        nativeInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        // Runs only when this domain finished initializing. The Exchange turns any second unload
        // notification into a no-op, because only the first call sees 0.
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            // domainCount counts live domains. Only the domain that brings it to zero runs the process-wide
            // step UninitializeProcess.
            bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
            // The exit callbacks run on every unload, before the process-wide teardown that only
            // the last domain performs.
            AppExitCallback();
            if (lastDomain)
            {
                UninitializeProcess();
            }
        }
    }


    //------------------------------------------------------------------------------------------
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void Cleanup(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
    {
        // Mirrors DomainUnload for a failed load: it undoes the domainCount increment made in
        // Initialize and runs the same teardown. Unlike DomainUnload, it does not set
        // uninitialized.
        try
        {
            bool lastDomain = Interlocked.Decrement(ref domainCount) == 0;
            AppExitCallback();
            if (lastDomain)
            {
                UninitializeProcess();
            }
        }
        catch (Exception nestedException)
        {
            // ThrowNestedModuleLoadException always throws, so a failed cleanup ends here and
            // never returns to the throw in Initialize.
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
    }

    /// <summary>
    /// Gives the support block an empty GCHandle in its first word. It must run before Initialize,
    /// whose SetHandleTarget calls write through that handle, and must be matched by
    /// DestroyLanguageSupport, which frees the handle.
    /// </summary>
    [SecurityCritical]
    internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
    {
        AllocHandle((StringRoot*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
    {
        FreeHandle((StringRoot*)support);
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void Initialize(CrtImplementationDetails.LanguageSupport* support)
    {
        bool counted = false;
        // Placing the increment and counted = true in the finally of an empty try keeps them
        // together: a thread abort cannot land between them, so counted always tells whether
        // domainCount was raised.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((StringRoot*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref domainCount);
                counted = true;
            }
            InitializeAppDomain(support);
        }
        catch (Exception ex)
        {
            // Cleanup is skipped when the count was never taken, because it would otherwise push
            // domainCount below its true value.
            if (counted)
            {
                Cleanup(support, ex);
            }
            // The message passed on is whichever stage last set one, falling back to the generic
            // load message stored at the top of this method.
            ThrowModuleLoadException(GetHandleTarget((StringRoot*)support), ex);
        }
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe StringRoot* AllocHandle(StringRoot* root)
    {
        // GCHandle.Alloc(null) creates a normal handle with no target, and SetHandleTarget fills
        // it later. The handle value is stored as a 32-bit int in the first word of root, where
        // every getter and free method in this class reads it.
        IntPtr handle = (nint)GCHandle.Alloc(null);
        *(int*)root = handle.ToInt32();
        return root;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(StringRoot* root)
    {
        // Frees the handle and zeroes the word, after which GetHandleTarget and SetHandleTarget on
        // this root throw on the zero handle.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Free();
        *(int*)root = 0;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe StringRoot* SetHandleTarget(StringRoot* root, string message)
    {
        // Replaces the handle's target and leaves the handle value unchanged, so each call simply
        // overwrites the previous message.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = message;
        return root;
    }


    //------------------------------------------------------------------------------------------
    [SecuritySafeCritical]
    internal static unsafe string GetHandleTarget(StringRoot* root)
    {
        // Before any SetHandleTarget call the target is null, and null is returned. A target that
        // is not a string makes the cast throw InvalidCastException.
        nint handlePtr = new IntPtr(*(int*)root);
        GCHandle handle = (GCHandle)handlePtr;
        return (string)handle.Target;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        // Returns the GCHandle boxed as ValueType, or null when no raw handle is stored.
        if (lockHandle != null)
        {
            nint handlePtr = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(handlePtr);
        }
        return null;
    }
    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        // The raw handle is cleared before AllocLockHandle stores the new object.
        lockHandle = null;
        AllocLockHandle(value);
    }

    /// <summary>
    /// A lock exists exactly when GetLockObject returns non-null. AddLockRef, TryEnterLock and
    /// TryExitLock all decide on this test.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// The first call creates a fresh lock object and resets the count, so the count then reads 1,
    /// and later calls only add 1. After two InitializeLock calls the count is 2, and the object is
    /// freed only after the second FinalizeLock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockRef()
    {
        if (!IsLockCreated())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount = lockRefCount + 1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLockRef()
    {
        lockRefCount = lockRefCount - 1;
        // When the count reaches zero the lock is released through FreeLockHandle. A further release without a
        // matching add drives the count negative.
        if (lockRefCount == 0)
        {
            FreeLockHandle();
        }
    }

    /// <summary>
    /// Monitor.Enter waits for the lock and must be matched by ExitLock on the same thread. With no
    /// lock object it receives null and throws ArgumentNullException, and Monitor.Exit throws
    /// SynchronizationLockException for a caller that does not hold the lock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false only when no lock exists. Otherwise it waits until the lock is held and
    /// returns true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        if (IsLockCreated())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    /// <summary>
    /// Pairs with a successful TryEnterLock and exits only when a lock exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (IsLockCreated())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    /// <summary>
    /// Adds a reference, creating the lock on first use, and reports whether the lock now exists.
    /// _initatexit_m and _initatexit_app_domain build their tables only when this is true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockRef();
        return IsLockCreated();
    }

    /// <summary>
    /// Drops one reference, and the lock object is released when the last one goes.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FinalizeLock()
    {
        ReleaseLockRef();
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, void*** __ponexitend_e, void*** __ponexitbegin_e)
    {
        // Appends func to the exit table whose size, end and begin are passed by pointer, growing
        // the table when it is full. It returns 0 when func was stored and -1 when func is null,
        // no lock exists or memory ran out. registered is set only after the store, and it alone
        // decides the return value.
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        // The table is changed only while the module lock is held, and TryExitLock in the finally
        // releases it on every path, including an OutOfMemoryException.
        if (TryEnterLock())
        {
            try
            {
                try
                {
                    // Both stored pointers are encoded and are decoded here before use. They are
                    // encoded again once the new entry is in place.
                    void** begin = (void**)DecodePointer(*__ponexitbegin_e);
                    void** end = (void**)DecodePointer(*__ponexitend_e);
                    // usedBytes >> 2 is the number of filled 4-byte slots. With a size of 32 the
                    // table counts as full once 32 slots are used, since 32 - 1 < 32.
                    int usedBytes = (int)((byte*)end - (byte*)begin);
                    if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            // The byte size grows by itself, capped at 2048 bytes. At size 32, 128
                            // bytes become 256 and the size becomes 64. At size 1024, 4096 bytes
                            // become 6144 and the size becomes 1536, the same 512-slot step as the
                            // 2048-byte cap.
                            uint currentBytes = *__pexit_list_size * 4;
                            uint growBytes = currentBytes < 2048u ? currentBytes : 2048u;
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(currentBytes + growBytes)));
                            // ReAllocHGlobal may move the block, so end is rebuilt from the new
                            // base plus the old used bytes before begin is replaced.
                            end = (void**)((byte*)grown.ToPointer() + usedBytes);
                            begin = (void**)grown.ToPointer();
                            uint size = *__pexit_list_size;
                            *__pexit_list_size = size + (512u < size ? 512u : size);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the large growth fails, only 4 slots (16 bytes) are added. This
                            // step is not wrapped, so a second OutOfMemoryException reaches the
                            // outer catch, and the entry is not registered.
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr((void*)begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            // begin and end still point into the old block here, because they are
                            // assigned only after ReAllocHGlobal returns, so the used-byte offset
                            // is taken from unchanged values.
                            end = (void**)((byte*)grown.ToPointer() + ((byte*)end - (byte*)begin));
                            begin = (void**)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }
                    *end = (void*)func;
                    // end moves one slot past the entry just written. begin and end are encoded
                    // and stored only after this step, so an earlier failure leaves the stored
                    // pointers as they were.
                    end++;
                    registered = func;
                    *__ponexitbegin_e = (void**)EncodePointer(begin);
                    *__ponexitend_e = (void**)EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitLock();
            }
            // registered is still null when an OutOfMemoryException stopped the append, so that
            // case falls through to -1.
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        // Sets up the module exit table only when InitializeLock reports a lock. The table gets
        // 128 bytes, or 32 four-byte slots, with begin and end encoded and equal so it starts
        // empty. The method returns 1 on success and 0 otherwise.
        int result = 0;
        if (InitializeLock())
        {
            IntPtr table = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (void**)EncodePointer(table.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        // Builds the per-domain table in the same way, but returns 1 even when no lock exists and
        // nothing was allocated.
        if (InitializeLock())
        {
            IntPtr table = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (void**)EncodePointer(table.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }


    //------------------------------------------------------------------------------------------
    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandle()
    {
        // Handle of the module that defines ThisModule. ResolveFunction resolves method tokens
        // against it.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }


    //------------------------------------------------------------------------------------------
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
    {
        // The argument is a method token rather than a callable pointer. Its value is cast to int,
        // resolved to a method in this module, and the method's native entry point is returned as
        // a callable pointer. A token that names no method in the module makes ResolveMethodHandle
        // throw.
        ModuleHandle module = GetModuleHandle();
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
        IntPtr entry = method.GetFunctionPointer();
        return (delegate*<void*>)entry.ToPointer();
    }

}
