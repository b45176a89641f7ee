/*
 * Declares empty value types named after parts of a standard tree container, serving only as
 * pointer targets in native signatures such as Module1.IteratorIncrement. The five ValueSlot types
 * each carry a CopyFrom whose body is empty, so copying through it leaves the target unchanged.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
[NativeCppClass]
internal struct exception { }

[NativeCppClass]
internal struct pair { }

[NativeCppClass]
internal struct _Tree_iterator { }

[NativeCppClass]
internal struct _Tree { }

[NativeCppClass]
internal struct _Tree_nod
{
	[NativeCppClass]
	internal struct _Node { }
}

[NativeCppClass]
internal struct _Tree_unchecked_const_iterator { }

[NativeCppClass]
internal struct _Tree_const_iterator { }

[NativeCppClass]
internal struct less { }

[NativeCppClass]
internal struct node_allocator { }

[NativeCppClass]
internal struct value_allocator { }

[MiscellaneousBits(64)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct ValueSlotA
{
	/// <summary>
	/// h is left as it was and p is never read, and ValueSlotB through ValueSlotE behave the same
	/// way.
	/// </summary>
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
