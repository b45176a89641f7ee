/*
 * Declares value types that mirror native layouts so managed code can pass them by pointer to
 * native calls. Most are empty markers used only as pointer targets, while the sized ones reserve
 * the native byte count. Their methods either read fields at fixed offsets or hand copying and
 * release over to Module1. tWString and tAString keep a character pointer at offset 8, tDecimal
 * holds a managed decimal, and BStrWrapper holds a 4-byte reference-counted handle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct tWString
{
	[SpecialName]
	public static unsafe void CopyFrom(tWString* h, tWString* p)
	{
		Module1.ConstructWString(h, p);
	}

	[SpecialName]
	public static unsafe void Release(tWString* h)
	{
		Module1.DestroyWString(h);
	}

	/// <summary>
	/// Returns the pointer stored at byte 8; callers that build a managed string from it rely on it
	/// being null-terminated.
	/// </summary>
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
	/// <summary>
	/// SetDouble throws OverflowException for NaN, infinity or values beyond decimal's range, and
	/// GetDouble can round because double holds fewer digits.
	/// </summary>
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

/// <summary>
/// 288 bytes, of which Module1 uses offsets 112 for the port, 132 for the baud rate and 276 for the
/// wrapper handle.
/// </summary>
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

/// <summary>
/// Four bytes: the slot at offset 276 that holds the wrapper's GCHandle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct Atol10NetRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct EcrRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct PrintImageRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct PrintFileRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct SerialPortRoot { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct StringRoot { }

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
		// Copies the handle and, when it is nonzero, increments the counter 8 bytes past it, so
		// both wrappers share one string.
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
		// Releases a nonzero handle and zeroes it, so a second ReleaseRef does nothing.
		uint num = *(uint*)h;
		if (num != 0)
		{
			Module1.ReleaseBStr(num);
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
		Module1.ConstructDataBox(h, p);
	}

	[SpecialName]
	public static unsafe void Release(tDataBox* h)
	{
		Module1.DestroyDataBox(h);
	}
}
