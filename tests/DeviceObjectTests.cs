/*
 * Tests the native register devices that Module1 creates, working through raw pointers. Each test
 * creates a device, opens it by port, device id or logical number, and then checks both the return
 * values and the int and byte fields read at fixed offsets. The register root sits inside the
 * device. Where a test fetches the register object, it disposes that object first. Every test then
 * frees the root's handle and only then deletes the device.
 */
using System;
using Xunit;

public unsafe class DeviceObjectTests
{
    /// <summary>
    /// Reads four bytes at a byte offset into a native object as an int. Nothing checks the offset,
    /// so it must fall inside the object.
    /// </summary>
    static int Field(void* pos, int offset)
    {
        return *(int*)((byte*)pos + offset);
    }

    [Fact]
    public void AtolOpensByPortNameAndReopensWithTheRememberedPort()
    {
        XPosAtol10* pos = (XPosAtol10*)Module1.CreatePosAtol10();
        // The root lives 276 bytes into the device. It is only passed to Get and Free calls.
        Atol10NetRoot* root = (Atol10NetRoot*)((byte*)pos + 276);
        tWString port = Native.Text("COM3"), noPort = Native.Text("COM");
        XAtol10Net atol = Module1.GetAtol10Net(root);

        // Opening "COM3" at 115200 must leave 3 at offset 112 and the baud rate at offset 132, so
        // the port number comes from the digits in the name.
        Assert.True(Module1.Atol10OpenPort(pos, &port, 115200));
        Assert.True(atol.IsValid());
        Assert.Equal(3, Field(pos, 112));
        Assert.Equal(115200, Field(pos, 132));
        // The register object is disposed while the device stays alive. OpenLogical with 7 must
        // then reopen it using the port and baud kept at offsets 112 and 132.
        atol.DisposeEcr();
        Assert.True(Module1.Atol10OpenLogical(pos, 7u));
        Assert.True(atol.IsValid());
        Assert.Equal(1, Module1.Atol10CheckConnection(pos));
        // "COM" has no digits, so the open fails, and CheckConnection then reports 0.
        Assert.False(Module1.Atol10OpenPort(pos, &noPort, 115200));
        Assert.Equal(0, Module1.Atol10CheckConnection(pos));

        // The object is disposed before its root handle is freed. Freeing must zero the root's
        // first int.
        atol.Dispose();
        Module1.FreeAtol10Handle(root);
        Assert.Equal(0, Field(root, 0));
        Module1.delete(pos);
    }

    [Fact]
    public void Fp510OpensByDeviceIdAndSetsTheOpenedFlag()
    {
        XPosFP510* pos = (XPosFP510*)Module1.CreatePosFP510FN();
        EcrRoot* root = (EcrRoot*)((byte*)pos + 276);
        tWString id = Native.Text("COM2:9600"), noPort = Native.Text("COM:9600"), noBaud = Native.Text("COM2:0"), port = Native.Text("COM4");
        XEcrFP510 ecr = Module1.GetEcr(root);

        // The id "COM2:9600" gives port and baud separated by a colon. A good id sets the byte at
        // offset 272 to 1 and puts 2 and 9600 at offsets 112 and 132.
        Assert.True(Module1.Fp510OpenDevice(pos, &id));
        Assert.Equal(1, *((byte*)pos + 272));
        Assert.Equal(2, Field(pos, 112));
        Assert.Equal(9600, Field(pos, 132));
        Assert.True(ecr.IsValid());
        // An id with no port number, or one with a baud of 0, is rejected, and the flag byte goes
        // back to 0.
        Assert.False(Module1.Fp510OpenDevice(pos, &noPort));
        Assert.Equal(0, *((byte*)pos + 272));
        Assert.False(Module1.Fp510OpenDevice(pos, &noBaud));
        Assert.Equal(0, *((byte*)pos + 272));
        Assert.True(Module1.Fp510OpenPort(pos, &port, 19200));
        Assert.Equal(4, Field(pos, 112));
        Assert.True(Module1.Fp510OpenLogical(pos, 1u));

        ecr.Dispose();
        Module1.FreeEcrHandle(root);
        Assert.Equal(0, Field(root, 0));
        Module1.delete(pos);
    }

    [Fact]
    public void UnsupportedOperationsRecordTheNotSupportedError()
    {
        XPosAtol10* atol = (XPosAtol10*)Module1.CreatePosAtol10();
        XPosFP510* ecr = (XPosFP510*)Module1.CreatePosFP510FN();

        // Both devices start with 0 in the int at offset 8. An unsupported call must return false
        // and store NotSupportedError there.
        Assert.Equal(0, Field(atol, 8));
        Assert.False(Module1.Atol10ContinuePrint(atol));
        Assert.Equal(Module1.NotSupportedError, Field(atol, 8));
        Assert.False(Module1.Atol10EjectDocument(atol, true));
        Assert.False(Module1.Atol10PrintHeaderLines(atol, 1, 2));
        // Unsupported calls that return a value give 0.
        Assert.Equal(0, Module1.Atol10NotSupportedValue(atol));
        Assert.Equal(0, Field(ecr, 8));
        Assert.False(Module1.Fp510ContinuePrint(ecr));
        Assert.Equal(Module1.NotSupportedError, Field(ecr, 8));
        Assert.False(Module1.Fp510EjectDocument(ecr, false));
        Assert.False(Module1.Fp510PrintHeaderLines(ecr, 1, 2));
        Assert.Equal(0, Module1.Fp510NotSupportedValue(ecr));

        // No register object was fetched in this test, so only the root handles are freed before
        // the devices are deleted.
        Module1.FreeAtol10Handle((Atol10NetRoot*)((byte*)atol + 276));
        Module1.FreeEcrHandle((EcrRoot*)((byte*)ecr + 276));
        Module1.delete(atol);
        Module1.delete(ecr);
    }
}
