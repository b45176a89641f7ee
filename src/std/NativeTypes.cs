using System.Runtime.CompilerServices;
using Microsoft.VisualC;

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
