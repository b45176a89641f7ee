/*
 * Keeps the module's startup and exit state, declares the native and KERNEL32 entry points that
 * the wrapper types call, and sets up the register devices. ModuleStart runs as the module
 * initializer; it builds a LanguageSupport on the stack, hands it to Initialize and destroys it
 * afterwards. Atol10Construct and Fp510Construct zero a device block and put a 32-bit GCHandle to
 * a new managed wrapper at offset 276. The Open methods store port and baud rate at offsets 112
 * and 132, and Reopen passes them from there to the wrapper's Init. Exit tables hold encoded
 * function pointers that RunExitTable calls in reverse and then frees.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;


//----------------------------------------------------------------------------------------------
internal partial class Module1
{
    internal static bool processInitialized;

    internal static bool nativeInitialized;

    internal static bool startupFlag;

    internal static bool startedNativeRuntime;

    internal static int domainCount;

    internal static __enative_startup_state __native_startup_state;

    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static uint __native_vcclrit_reason = uint.MaxValue;

    /// <summary>
    /// These are the encoded bounds of the process exit table, updated through their addresses by
    /// _atexit_m; RunExitTable decodes them and treats a null begin as no table.
    /// </summary>
    internal static unsafe void** __onexitbegin_m;

    internal static unsafe void** __onexitend_m;

    internal static uint __exit_list_size_m;

    // The last error code that SetNotSupportedError records for an operation the device does not support.
    internal const int NotSupportedError = 1;

    /// <summary>
    /// ThisCall makes p0 the object being built and p1 its source, and tDataBox.CopyFrom uses this
    /// as a copy constructor.
    /// </summary>
    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ConstructDataBox(tDataBox* p0, tDataBox* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyDataBox(tDataBox* p0);

    /// <summary>
    /// Takes the string handle as a 32-bit value, and BStrWrapper.ReleaseRef calls it only for a
    /// nonzero handle.
    /// </summary>
    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseBStr(uint p0);

    /// <summary>
    /// The int is the address of the 32-bit counter to increment; BStrWrapper passes its handle
    /// plus 8.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int InterlockedIncrement(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void op();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool vp();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool vq();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void IteratorIncrement(std._Tree_unchecked_const_iterator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void IteratorDecrement(std._Tree_unchecked_const_iterator* p0);


    //------------------------------------------------------------------------------------------
    [ModuleInitializer]
    [SecuritySafeCritical]
    internal static unsafe void ModuleStart()
    {
        // ModuleStart runs as the module initializer, before other code of this module, and
        // support lives on the stack only for this call.
        CrtImplementationDetails.LanguageSupport support;
        ConstructLanguageSupport(&support);
        // The finally destroys support even when Initialize throws, and the exception still
        // propagates out of module initialization.
        try
        {
            Initialize(&support);
        }
        finally
        {
            DestroyLanguageSupport(&support);
        }
    }

    [SecurityCritical]
    internal static unsafe void InitializeAppDomain(CrtImplementationDetails.LanguageSupport* support)
    {
        isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
        // Only the default domain runs InitializeDefaultAppDomain, while every domain sets up its
        // own exit table and uninitializer.
        if (isDefaultDomain)
        {
            InitializeDefaultAppDomain(support);
        }
        _initatexit_app_domain();
        InitializeUninitializer(support);
        // Set last, so it stays unset when any step above throws.
        initialized = 1;
    }

    [SecurityCritical]
    internal static void InitializeProcess()
    {
        _initatexit_m();
        // Set only after _initatexit_m returns, so a throw there leaves it false.
        processInitialized = true;
    }

    [SecurityCritical]
    internal static unsafe void UninitializeProcess()
    {
        ExitDefaultDomain(null);
    }


    //------------------------------------------------------------------------------------------
    internal static unsafe XPosAtol10* Atol10Construct(XPosAtol10* memory)
    {
        // Zero-fills all 288 bytes by copying a new zeroed array, then puts the handle at 276. The
        // GCHandle keeps the wrapper alive until it is freed, and ToInt32 throws OverflowException
        // when the handle does not fit in 32 bits.
        Marshal.Copy(new byte[sizeof(XPosAtol10)], 0, new IntPtr(memory), sizeof(XPosAtol10));
        *(int*)((byte*)memory + 276) = GCHandle.ToIntPtr(GCHandle.Alloc(new XAtol10Net())).ToInt32();
        return memory;
    }

    /// <summary>
    /// Stores the port at 112 and the baud rate at 132 so Reopen can pass the same values again:
    /// Atol10Open(pos, 3, 115200) ends in Init(3, 115200) on the wrapper.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10Open(XPosAtol10* pos, int iPort, int iBaudRate)
    {
        *(int*)((byte*)pos + 112) = iPort;
        *(int*)((byte*)pos + 132) = iBaudRate;
        return Atol10Reopen(pos);
    }

    /// <summary>
    /// Init gets the values stored by the last Open; after construction alone, both are 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Atol10Reopen(XPosAtol10* pos)
    {
        return GetAtol10Net((Atol10NetRoot*)((byte*)pos + 276)).Init(*(int*)((byte*)pos + 112), *(int*)((byte*)pos + 132));
    }

    internal static unsafe XPosFP510* Fp510Construct(XPosFP510* memory)
    {
        // Same as Atol10Construct over 280 bytes: the 4-byte handle at 276 ends exactly at the
        // block's end.
        Marshal.Copy(new byte[sizeof(XPosFP510)], 0, new IntPtr(memory), sizeof(XPosFP510));
        *(int*)((byte*)memory + 276) = GCHandle.ToIntPtr(GCHandle.Alloc(new XEcrFP510())).ToInt32();
        return memory;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510Open(XPosFP510* pos, int iPort, int iBaudRate)
    {
        *(int*)((byte*)pos + 112) = iPort;
        *(int*)((byte*)pos + 132) = iBaudRate;
        return Fp510Reopen(pos);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Fp510Reopen(XPosFP510* pos)
    {
        // Uses the same offsets as the ATOL block but reaches the wrapper through GetEcr.
        return GetEcr((EcrRoot*)((byte*)pos + 276)).Init(*(int*)((byte*)pos + 112), *(int*)((byte*)pos + 132));
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe int _atexit_m(delegate*<void> func)
    {
        // Pinning the static fields lets _atexit_helper update the size and both bounds through
        // their addresses.
        fixed (uint* size = &__exit_list_size_m)
        fixed (void*** end = &__onexitend_m)
        fixed (void*** begin = &__onexitbegin_m)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    [SecurityCritical]
    internal static unsafe void _exit_callback()
    {
        // Runs the process table, while _app_exit_callback runs the app domain's table the same
        // way.
        RunExitTable(ref __onexitbegin_m, ref __onexitend_m);
    }

    [SecurityCritical]
    internal static unsafe void _app_exit_callback()
    {
        RunExitTable(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    // Runs an exit table's functions last-registered first, frees the table and releases the
    // module lock. A table that was never set up is left alone.
    [SecurityCritical]
    private static unsafe void RunExitTable(ref void** encodedBegin, ref void** encodedEnd)
    {
        if (encodedBegin == null)
        {
            return;
        }
        void** begin = (void**)DecodePointer(encodedBegin);
        void** end = (void**)DecodePointer(encodedEnd);
        // Both fields are cleared before any function runs, so a repeated or reentrant call sees
        // no table and returns.
        encodedBegin = null;
        encodedEnd = null;
        // Calls entries from the top down, so entries f1, f2, f3 run as f3, f2, f1.
        while (end > begin)
        {
            end--;
            ((delegate*<void>)*end)();
        }
        // The table must have come from Marshal.AllocHGlobal, since FreeHGlobal releases it.
        Marshal.FreeHGlobal(new IntPtr(begin));
        FinalizeLock();
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe void AllocLockHandle(object value)
    {
        // The GCHandle keeps value alive until FreeLockHandle frees it.
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    [SecurityCritical]
    internal static unsafe object GetLockObject()
    {
        // Gives null before AllocLockHandle and after FreeLockHandle.
        return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
    }

    [SecurityCritical]
    internal static unsafe void FreeLockHandle()
    {
        // Call only while a handle is held, because FromIntPtr on a null pointer throws
        // InvalidOperationException.
        GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
        lockHandle = null;
    }
}

namespace System.Runtime.CompilerServices
{
    // net48 lacks the attribute; the compiler recognises it by name.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
