using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;


//----------------------------------------------------------------------------------------------
internal partial class Module1
{
    internal static bool nt;

    internal static bool nv;

    internal static bool nu;

    internal static bool nz;

    internal static int nw;

    internal static __enative_startup_state __native_startup_state;

    internal static uint __native_dllmain_reason = uint.MaxValue;

    internal static uint __native_vcclrit_reason = uint.MaxValue;

    internal static unsafe void** oe;

    internal static unsafe void** of;

    internal static uint od;

    // The last error code that ys records for an operation the device does not support.
    internal const int NotSupportedError = 1;

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void all(tDataBox* p0, tDataBox* p1);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void alm(tDataBox* p0);

    [DllImport("__Internal", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void wg(uint p0);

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
    internal static extern unsafe void vc(std._Tree_unchecked_const_iterator* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void vd(std._Tree_unchecked_const_iterator* p0);


    //------------------------------------------------------------------------------------------
    [ModuleInitializer]
    [SecuritySafeCritical]
    internal static unsafe void ModuleStart()
    {
        CrtImplementationDetails.LanguageSupport support;
        ConstructLanguageSupport(&support);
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
    internal static unsafe void wh(CrtImplementationDetails.LanguageSupport* support)
    {
        isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
        if (isDefaultDomain)
        {
            InitializeDefaultAppDomain(support);
        }
        _initatexit_app_domain();
        InitializeUninitializer(support);
        initialized = 1;
    }

    [SecurityCritical]
    internal static void vt()
    {
        _initatexit_m();
        nt = true;
    }

    [SecurityCritical]
    internal static unsafe void wk()
    {
        ExitDefaultDomain(null);
    }


    //------------------------------------------------------------------------------------------
    internal static unsafe XPosAtol10* pb(XPosAtol10* memory)
    {
        Marshal.Copy(new byte[288], 0, new IntPtr(memory), 288);
        *(int*)((byte*)memory + 276) = GCHandle.ToIntPtr(GCHandle.Alloc(new XAtol10Net())).ToInt32();
        return memory;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pe(XPosAtol10* pos, int iPort, int iBaudRate)
    {
        *(int*)((byte*)pos + 112) = iPort;
        *(int*)((byte*)pos + 132) = iBaudRate;
        return pg(pos);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pg(XPosAtol10* pos)
    {
        return GetAtol10Net((Atol10NetRoot*)((byte*)pos + 276)).Init(*(int*)((byte*)pos + 112), *(int*)((byte*)pos + 132));
    }

    internal static unsafe XPosFP510* rk(XPosFP510* memory)
    {
        Marshal.Copy(new byte[280], 0, new IntPtr(memory), 280);
        *(int*)((byte*)memory + 276) = GCHandle.ToIntPtr(GCHandle.Alloc(new XEcrFP510())).ToInt32();
        return memory;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool rn(XPosFP510* pos, int iPort, int iBaudRate)
    {
        *(int*)((byte*)pos + 112) = iPort;
        *(int*)((byte*)pos + 132) = iBaudRate;
        return rp(pos);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool rp(XPosFP510* pos)
    {
        return GetEcr((EcrRoot*)((byte*)pos + 276)).Init(*(int*)((byte*)pos + 112), *(int*)((byte*)pos + 132));
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe int _atexit_m(delegate*<void> func)
    {
        fixed (uint* size = &od)
        fixed (void*** end = &of)
        fixed (void*** begin = &oe)
        {
            return _atexit_helper(func, size, end, begin);
        }
    }

    [SecurityCritical]
    internal static unsafe void _exit_callback()
    {
        RunExitTable(ref oe, ref of);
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
        encodedBegin = null;
        encodedEnd = null;
        while (end > begin)
        {
            end--;
            ((delegate*<void>)*end)();
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
        FinalizeLock();
    }


    //------------------------------------------------------------------------------------------
    [SecurityCritical]
    internal static unsafe void wx(object value)
    {
        lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    [SecurityCritical]
    internal static unsafe object wy()
    {
        return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
    }

    [SecurityCritical]
    internal static unsafe void wz()
    {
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
