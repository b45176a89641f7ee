/*
 * Checks the module's start-up state and its exit-callback tables. _atexit_helper appends function
 * pointers to a table whose begin and end pointers are kept encoded. _app_exit_callback runs the
 * app-domain table last-in-first-out and then frees it, and DomainUnload tears the module down.
 * The ran list records which callbacks fired. Tests that consume the app-domain table rebuild it,
 * so that later tests and process exit still find one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// This list is shared by every test in the class, and First and Second append to it on each
    /// call. Tests that read it clear it first.
    /// </summary>
    static readonly List<string> ran = new List<string>();

    static void First() { ran.Add("first"); }

    static void Second() { ran.Add("second"); }

    /// <summary>
    /// Pins the module's own size field and its encoded begin and end fields, so that
    /// _atexit_helper can update them in place.
    /// </summary>
    static int RegisterOnAppDomainTable(delegate*<void> func)
    {
        fixed (uint* size = &Module1.__exit_list_size_app_domain)
        fixed (void*** end = &Module1.__onexitend_app_domain)
        fixed (void*** begin = &Module1.__onexitbegin_app_domain)
        {
            return Module1._atexit_helper(func, size, end, begin);
        }
    }

    [Fact]
    public void LoadingTheModuleRanItsStart()
    {
        Assert.Equal(1, Module1.initialized);
        Assert.True(Module1.isDefaultDomain);
        Assert.True(Module1.processInitialized);
        Assert.True(Module1.IsLockCreated());
        Assert.True(Module1.__onexitbegin_m != null && Module1.__onexitbegin_app_domain != null);
        // Start-up gives the module-level table room for 32 entries.
        Assert.Equal(32u, Module1.__exit_list_size_m);
        // Start-up must have registered the module's DomainUnload handler with the uninitializer.
        Assert.Contains(CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.Cast<EventHandler>(), handler => handler.Method.Name == "DomainUnload");
    }

    [Fact]
    public void AtexitHelperRefusesNullAndGrowsKeepingEveryEntry()
    {
        uint size = 32u;
        // The 128-byte block starts with a stated capacity of 32. Its begin and end pointers are
        // encoded, the same way the module stores its own tables.
        void** begin = (void**)Module1.EncodePointer(Marshal.AllocHGlobal(128).ToPointer());
        void** end = begin;

        // A null function is refused with -1.
        Assert.Equal(-1, Module1._atexit_helper(null, &size, &end, &begin));
        // Forty registrations overflow the capacity of 32. The helper must therefore grow the
        // table to at least 64 entries and keep every entry in order.
        for (int i = 0; i < 40; i++)
        {
            Assert.Equal(0, Module1._atexit_helper(i % 2 == 0 ? &First : &Second, &size, &end, &begin));
        }

        Assert.True(size >= 64u);
        // Decoding both ends gives the live table. The distance between them counts the entries:
        // 40 here.
        void** table = (void**)Module1.DecodePointer(begin);
        Assert.Equal(40, (void**)Module1.DecodePointer(end) - table);
        for (int i = 0; i < 40; i++)
        {
            Assert.True(table[i] == (i % 2 == 0 ? (void*)(delegate*<void>)&First : (void*)(delegate*<void>)&Second));
        }
        // The decoded table is freed rather than the first block, because growing it may have
        // replaced that block.
        Marshal.FreeHGlobal((IntPtr)table);
    }

    [Fact]
    public void AnExitTableRunsLastRegisteredFirstAndIsFreed()
    {
        ran.Clear();
        Assert.Equal(0, RegisterOnAppDomainTable(&First));
        Assert.Equal(0, RegisterOnAppDomainTable(&Second));

        // Second runs before First. The table pointer is then null, so a second call runs nothing
        // and the count stays 2.
        Module1._app_exit_callback();
        Assert.Equal(new[] { "second", "first" }, ran);
        Assert.True(Module1.__onexitbegin_app_domain == null);
        Module1._app_exit_callback();
        Assert.Equal(2, ran.Count);

        // Recreates the table that the callback freed.
        Module1._initatexit_app_domain();
    }

    [Fact]
    public void DomainUnloadTearsDownOnceWhenSignalledTwice()
    {
        ran.Clear();
        RegisterOnAppDomainTable(&First);

        // Only the first DomainUnload does any work. First runs once, and after that the process
        // flag and the lock are gone.
        Module1.DomainUnload(null, EventArgs.Empty);
        Module1.DomainUnload(null, EventArgs.Empty);
        Assert.Equal(new[] { "first" }, ran);
        Assert.False(Module1.processInitialized);
        Assert.False(Module1.IsLockCreated());

        // Back to the state the start left, for the process's own exit.
        Module1.uninitialized = 0;
        // The domain count is restored alongside the flag before InitializeProcess runs again.
        Module1.domainCount++;
        Module1._initatexit_app_domain();
        Module1.InitializeProcess();
    }
}
