/*
 * Checks Module1's text and number helpers on values built by Native. The helpers cover regex
 * matching on wide strings, comparisons of decimals, and conversion of wide text to code-page
 * bytes that are read back through Len and GetAString.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class NativeTextTests
{
    [Fact]
    public void RegexIsMatchedFindsThePatternAnywhereInTheLine()
    {
        tWString line = Native.Text("Receipt 0042 closed");
        tWString found = Native.Text(@"\d{4}");
        tWString missing = Native.Text("^closed");
        tWString invalid = Native.Text("([0-9]");

        // The whole line is searched, so \d{4} finds 0042 in the middle. ^closed fails because
        // "closed" is not at the start of the line.
        Assert.True(Module1.RegexIsMatched(&line, &found));
        Assert.False(Module1.RegexIsMatched(&line, &missing));
        // These pointers are taken outside the lambda, because the lambda cannot take the address
        // of a captured local.
        tWString* lineText = &line, invalidPattern = &invalid;
        // A malformed pattern throws ArgumentException instead of returning false.
        Assert.Throws<ArgumentException>(() => Module1.RegexIsMatched(lineText, invalidPattern));
    }

    [Fact]
    public void DecimalComparisonsFollowTheValues()
    {
        tDecimal small = Native.Number(1.5), large = Native.Number(2), same = Native.Number(1.5);

        Assert.True(Module1.DecimalLess(&small, &large));
        Assert.False(Module1.DecimalLess(&large, &small));
        Assert.True(Module1.DecimalGreater(&large, &small));
        // 1.5 is neither greater than nor unequal to another 1.5.
        Assert.False(Module1.DecimalGreater(&small, &same));
        Assert.True(Module1.DecimalNotEqual(&small, &large));
        Assert.False(Module1.DecimalNotEqual(&small, &same));
    }

    [Fact]
    public void TextConvertedToACodePageReadsBackThroughLenAndGetAString()
    {
        tWString text = Native.Text("Чек 1");
        tAString bytes;
        Module1.ToAString(&text, &bytes, 1251u);

        // Len counts only the text bytes. The byte after them must be a terminating zero.
        byte[] read = new byte[bytes.Len()];
        Marshal.Copy((IntPtr)bytes.GetAString(), read, 0, read.Length);
        Assert.Equal(Encoding.GetEncoding(1251).GetBytes("Чек 1"), read);
        Assert.Equal(0, bytes.GetAString()[read.Length]);

        Module1.DestroyAString(&bytes);
        // DestroyAString leaves the length at 0.
        Assert.Equal(0u, bytes.Len());
    }
}
