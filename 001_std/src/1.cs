using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

internal class _SWFastReportNet
{
	public unsafe XContext* m_pContext;
	public unsafe _SWFastReportNet()
	{
		// m_Report is static, so every instance shares this one report; constructing a second
		// bridge replaces the report the first was using.
		m_Report = new SWFastReportNet.SWFastReport();
		m_pContext = null;
	}

	public void Clear()
	{
		m_Report.Clear();
	}

	public unsafe void SetFileName(tWString* stFileName)
	{
		// The native wide string is copied into a managed string before the call, so the report
		// keeps no pointer into native memory.
		m_Report.SetFileName(new string(stFileName->GetWString()));
	}

	public unsafe void AddDataSetForDesign(tWString* stDataSetName, tWString* stColumns)
	{
		m_Report.AddDataSetForDesign(new string(stDataSetName->GetWString()), new string(stColumns->GetWString()));
	}

	public void Show()
	{
		m_Report.Show();
	}

	public unsafe void Save(tWString* stFileName, int iExportFormatType)
	{
		m_Report.Save(new string(stFileName->GetWString()), iExportFormatType);
	}

	public unsafe void Print(tWString* stPrinterName, int iCopies)
	{
		m_Report.Print(new string(stPrinterName->GetWString()), iCopies);
	}

	public void Design()
	{
		m_Report.Design();
	}

	public static SWFastReportNet.SWFastReport m_Report = null;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct tWString
{
	[SpecialName]
	public static unsafe void CopyFrom(tWString* h, tWString* p)
	{
		Module1.zb(h, p);
	}

	[SpecialName]
	public static unsafe void Release(tWString* h)
	{
		Module1.zc(h);
	}

	public unsafe char* GetWString()
	{
		fixed (tWString* self = &this)
		{
			return *(char**)((byte*)self + 8);
		}
	}
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct tAString
{
	public unsafe uint Len()
	{
		fixed (tAString* self = &this)
		{
			return Module1.Len(self);
		}
	}

	public unsafe sbyte* GetAString()
	{
		fixed (tAString* self = &this)
		{
			return *(sbyte**)((byte*)self + 8);
		}
	}
}

[NativeCppClass]
internal struct tDecimal
{
	internal decimal m_Value;

	public double GetDouble()
	{
		return (double)m_Value;
	}

	public void SetDouble(double dValue)
	{
		m_Value = (decimal)dValue;
	}
}

[NativeCppClass]
internal struct XContext { }

[NativeCppClass]
internal struct tErrorHandler { }

[NativeCppClass]
internal struct tDateTime { }

[NativeCppClass]
internal struct XPosObject { }

[NativeCppClass]
internal struct XFRObject
{
	internal enum XFRCheckType { }

	internal enum XFRVatType { }

	internal enum XFRTaxationType { }
}

[StructLayout(LayoutKind.Sequential, Size = 288)]
[NativeCppClass]
internal struct XPosAtol10 { }

[StructLayout(LayoutKind.Sequential, Size = 280)]
[NativeCppClass]
internal struct XPosFP510 { }

[NativeCppClass]
internal struct XPrinterObject { }

[NativeCppClass]
internal struct XCashControlObject { }

[NativeCppClass]
internal struct _CashControlInterfaceObject { }

[NativeCppClass]
internal struct _iobuf { }

[NativeCppClass]
internal struct _RTL_CRITICAL_SECTION { }

[NativeCppClass]
internal struct _s__ThrowInfo { }

[NativeCppClass]
internal struct _EXCEPTION_POINTERS { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _GUID { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct aw { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct db { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct di { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct dj { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct dl { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct dw { }

internal enum __enative_startup_state { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(64)]
internal struct BStrWrapper
{
	[SpecialName]
	public static unsafe void CopyFromAddRef(BStrWrapper* h, BStrWrapper* p)
	{
		int num = *(int*)p;
		*(int*)h = num;
		// A zero handle means there is no string, so the copy stays empty and no reference count
		// is touched.
		if (num != 0)
		{
			Module1.InterlockedIncrement(num + 8);
		}
	}

	[SpecialName]
	public static unsafe void ReleaseRef(BStrWrapper* h)
	{
		uint num = *(uint*)h;
		if (num != 0)
		{
			Module1.wg(num);
			*(int*)h = 0;
		}
	}
}

[StructLayout(LayoutKind.Sequential, Size = 68)]
[UnsafeValueType]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
internal struct tDataBox
{
	[SpecialName]
	public static unsafe void CopyFrom(tDataBox* h, tDataBox* p)
	{
		Module1.all(h, p);
	}

	[SpecialName]
	public static unsafe void Release(tDataBox* h)
	{
		Module1.alm(h);
	}
}

namespace std
{
[NativeCppClass]
internal struct exception { }

[NativeCppClass]
internal struct dm { }

[NativeCppClass]
internal struct dn { }

[NativeCppClass]
internal struct dk { }

[NativeCppClass]
internal struct dp
{
	[NativeCppClass]
	internal struct _Node { }
}

[NativeCppClass]
internal struct dr { }

[NativeCppClass]
internal struct dh { }

[NativeCppClass]
internal struct da { }

[NativeCppClass]
internal struct ds { }

[NativeCppClass]
internal struct dt { }

[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct ValueSlotA
{
	[SpecialName]
	public static unsafe void CopyFrom(ValueSlotA* h, ValueSlotA* p)
	{
	}
}

[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(64)]
internal struct ValueSlotB
{
	[SpecialName]
	public static unsafe void CopyFrom(ValueSlotB* h, ValueSlotB* p)
	{
	}
}

[DebugInfoInPDB]
[MiscellaneousBits(64)]
[NativeCppClass]
internal struct ValueSlotC
{
	[SpecialName]
	public static unsafe void CopyFrom(ValueSlotC* h, ValueSlotC* p)
	{
	}
}

[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(64)]
internal struct ValueSlotD
{
	[SpecialName]
	public static unsafe void CopyFrom(ValueSlotD* h, ValueSlotD* p)
	{
	}
}

[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct ValueSlotE
{
	[SpecialName]
	public static unsafe void CopyFrom(ValueSlotE* h, ValueSlotE* p)
	{
	}
}
}

namespace d
{
internal static class Progress
{
	internal enum State { }
}

internal class ModuleLoadException : Exception
{
	public ModuleLoadException(string message) : base(message)
	{
	}

	public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
	{
	}
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
	{
		NestedException = nestedException;
	}

	public Exception NestedException { get; }
}

internal class ThisModule
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct LanguageSupport { }

internal class ModuleUninitializer : System.Collections.Stack
{
	[System.Security.SecuritySafeCritical]
	internal void AddHandler(EventHandler handler)
	{
		bool lockTaken = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			// lockTaken is set only once the monitor is really held, so the finally block releases
			// it only in that case, even if Enter is interrupted.
			System.Threading.Monitor.Enter(@lock, ref lockTaken);
			// The handler is prepared ahead of time so it can be invoked during unload without
			// needing to be compiled at that point.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
			Push(handler);
		}
		finally
		{
			if (lockTaken)
			{
				System.Threading.Monitor.Exit(@lock);
			}
		}
	}

	[System.Security.SecurityCritical]
	static ModuleUninitializer()
	{
		@lock = new object();
		_ModuleUninitializer = new ModuleUninitializer();
	}

	private static object @lock;

	internal static ModuleUninitializer _ModuleUninitializer;

	[System.Security.SecuritySafeCritical]
	private ModuleUninitializer()
	{
		EventHandler value = SingletonDomainUnload;
		// Subscribing to both DomainUnload and ProcessExit ensures the handlers run however the
		// runtime shuts down.
		System.AppDomain.CurrentDomain.DomainUnload += value;
		System.AppDomain.CurrentDomain.ProcessExit += value;
	}

	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[System.Security.SecurityCritical]
	private void SingletonDomainUnload(object source, EventArgs arguments)
	{
		bool lockTaken = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			// Handlers run while holding the same lock AddHandler takes, so a handler that
			// registers another handler on a different thread would wait until this loop finishes.
			System.Threading.Monitor.Enter(@lock, ref lockTaken);
			IEnumerator enumerator = GetEnumerator();
			try
			{
				// Stack enumeration yields items last-pushed first, so handlers run in reverse
				// order of registration.
				while (enumerator.MoveNext())
				{
					((EventHandler)enumerator.Current).Invoke(source, arguments);
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}
		finally
		{
			if (lockTaken)
			{
				System.Threading.Monitor.Exit(@lock);
			}
		}
	}
}
}
