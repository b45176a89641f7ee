/*
 * Drives XAtol10Net and XEcrFP510 through whole sessions: Init with a port and baud rate, open a
 * session and a receipt, add lines, discounts and charges, read the subtotal, cancel, then print,
 * open the drawer, run an X report and close the session. Other tests check what each object
 * refuses: steps out of order, cash in of zero, cash out beyond the drawer balance, and guarded
 * calls after DisposeEcr until Init succeeds again. Anything the objects write to standard output,
 * such as tag bytes and printed files, is captured with Native.Tape and matched as text.
 */
using System.IO;
using System.Text;
using Xunit;

public unsafe class RegisterTests
{
    [Fact]
    public void AtolRunsASessionAndAReceipt()
    {
        XAtol10Net atol = new XAtol10Net();
        tWString empty = Native.Text(""), name = Native.Text("Cashier"), tea = Native.Text("Tea"), cake = Native.Text("Cake");
        tDecimal two = Native.Number(2), one = Native.Number(1), teaPrice = Native.Number(45.50), cakePrice = Native.Number(30);
        tDecimal discount = Native.Number(5), charge = Native.Number(-2), subTotal = default;
        tAString noTag = default;
        bool sessionOpen = false;

        Assert.True(atol.Init(3, 115200));
        Assert.True(atol.IsValid());
        atol.RegisterOperator(&name, &empty);
        Assert.True(atol.OpenSession());
        Assert.Equal(1, atol.GetSessionNO(&sessionOpen));
        Assert.True(sessionOpen);
        Assert.True(atol.OpenCheck(0u, &empty, &empty, &empty));
        Assert.True(atol.GetCheckStatus());
        Assert.Equal(1, atol.GetCheckNO());
        Assert.True(atol.AddCheckLine(&empty, &empty, &tea, &two, &teaPrice, 0, 0, 0, &noTag, 0, &empty, &empty, &empty));
        Assert.True(atol.AddCheckLine(&empty, &empty, &cake, &one, &cakePrice, 0, 0, 0, &noTag, 0, &empty, &empty, &empty));
        Assert.True(atol.AddDiscount(&empty, &discount));
        Assert.True(atol.AddCharge(&empty, &charge));
        // 2 x 45.50 + 1 x 30 = 121, and the discount of 5 brings it to 116. The expected 118 means
        // the charge, given as -2, adds 2.
        Assert.Equal(118.00, atol.GetCheckSubTotal(&subTotal)->GetDouble(), 6);
        // Cancelling clears the receipt status, and the session stays open for printing and the X
        // report.
        Assert.True(atol.CancelCheck());
        Assert.False(atol.GetCheckStatus());
        Assert.True(atol.PrintString(&name, 1, true));
        Assert.True(atol.PrintQRCode(&tea));
        Assert.True(atol.PrintBarCode(&cake, 2));
        Assert.True(atol.Cut());
        Assert.True(atol.OpenDrawer());
        Assert.True(atol.PrintXReport());
        Assert.True(atol.CloseSession());
        // After closing, the session number stays at 1 but the open flag reads false.
        Assert.Equal(1, atol.GetSessionNO(&sessionOpen));
        Assert.False(sessionOpen);

        // m_ATOL10 is static. Constructing another XAtol10Net leaves the earlier instance invalid.
        Atol10_Net.Atol10N previous = XAtol10Net.m_ATOL10;
        new XAtol10Net();
        Assert.False(previous.IsValid());
    }

    [Fact]
    public void AtolSendsTag1162BytesOnlyWhenThereAreAny()
    {
        XAtol10Net atol = new XAtol10Net();
        tWString empty = Native.Text(""), tagText = Native.Text("AB");
        tDecimal one = Native.Number(1);
        tAString tag, noTag = default;
        // "AB" becomes bytes 0x41 and 0x42 in code page 1251, which the tape shows as 41-42.
        Module1.ToAString(&tagText, &tag, 1251u);
        atol.Init(3, 115200);
        atol.OpenSession();
        atol.OpenCheck(0u, &empty, &empty, &empty);

        // The pointers are taken outside the lambdas, because a lambda cannot take the address of
        // a captured local.
        tAString* tagBytes = &tag;
        tAString* noTagBytes = &noTag;
        tWString* text = &empty;
        tDecimal* amount = &one;
        string tagged = Native.Tape(() => atol.AddCheckLine(text, text, text, amount, amount, 0, 0, 0, tagBytes, 0, text, text, text));
        string plain = Native.Tape(() => atol.AddCheckLine(text, text, text, amount, amount, 0, 0, 0, noTagBytes, 0, text, text, text));

        // Tag 1162 is written only when the byte string is non-empty. A default tAString writes
        // nothing.
        Assert.Contains("tag 1162 41-42", tagged);
        Assert.DoesNotContain("tag 1162", plain);
    }

    [Fact]
    public void Fp510RunsAReceiptCashAndPrinting()
    {
        XEcrFP510 ecr = new XEcrFP510();
        tWString empty = Native.Text(""), tea = Native.Text("Tea"), qr = Native.Text("t=20261218"), code = Native.Text("4600000000000");
        tDecimal two = Native.Number(2), price = Native.Number(45.50), discount = Native.Number(5), charge = Native.Number(2), result = default;
        tDecimal hundred = Native.Number(100), thirty = Native.Number(30);

        Assert.True(ecr.Init(2, 9600));
        ecr.RegisterOperator(&tea, &empty);
        Assert.True(ecr.OpenSession());
        Assert.True(ecr.OpenCheck(0u, &empty, &empty, &empty));
        Assert.Equal(1u, ecr.GetCheckNO());
        // Unlike the Atol call, FP510's AddCheckLine takes one text fewer and takes a wide string
        // where the Atol call takes tag bytes.
        Assert.True(ecr.AddCheckLine(&empty, &tea, &two, &price, 0, 0, 0, &empty, 0, &empty, &empty, &empty));
        Assert.True(ecr.AddDiscount(&empty, &discount));
        Assert.True(ecr.AddCharge(&empty, &charge));
        // 2 x 45.50 = 91, less the discount of 5 is 86, plus the charge of 2 is 88.
        Assert.Equal(88.00, ecr.GetCheckSubTotal(&result)->GetDouble(), 6);
        Assert.True(ecr.CancelCheck());

        Assert.True(ecr.CreditCash(&hundred));
        Assert.True(ecr.DebitCash(&thirty));
        // Register 1 is the drawer balance, 100 in less 30 out = 70. Register 2 totals cash in and
        // register 3 totals cash out.
        Assert.Equal(70.0, ecr.GetRegister(&result, 1)->GetDouble(), 6);
        Assert.Equal(100.0, ecr.GetRegister(&result, 2)->GetDouble(), 6);
        Assert.Equal(30.0, ecr.GetRegister(&result, 3)->GetDouble(), 6);

        Assert.True(ecr.PrintString(&tea));
        Assert.True(ecr.PrintQRCode(&qr));
        Assert.True(ecr.PrintBarCode(&code, 2));
        Assert.True(ecr.Cut());
        // The drawer status reads 0 until OpenDrawer succeeds, and 1 after that.
        Assert.Equal(0, ecr.GetDrawerStatus());
        Assert.True(ecr.OpenDrawer());
        Assert.Equal(1, ecr.GetDrawerStatus());
        Assert.True(ecr.PrintXReport());
        Assert.True(ecr.CloseSession());
    }

    [Fact]
    public void Fp510PrintsAFileInItsCodePage()
    {
        XEcrFP510 ecr = new XEcrFP510();
        ecr.Init(2, 9600);
        string oem = Path.GetTempFileName(), ansi = Path.GetTempFileName();
        // The two files are written in different code pages. PrintFile's bool picks 866 when true
        // and 1251 when false, and in both cases the tape must show the text decoded correctly.
        File.WriteAllText(oem, "Итого 866", Encoding.GetEncoding(866));
        File.WriteAllText(ansi, "Итого 1251", Encoding.GetEncoding(1251));
        tWString oemName = Native.Text(oem), ansiName = Native.Text(ansi), missing = Native.Text(oem + ".missing");
        tWString* oemFile = &oemName;
        tWString* ansiFile = &ansiName;

        Assert.Contains("FP510: Итого 866", Native.Tape(() => Assert.True(ecr.PrintFile(oemFile, true))));
        Assert.Contains("FP510: Итого 1251", Native.Tape(() => Assert.True(ecr.PrintFile(ansiFile, false))));
        // A missing file makes PrintFile return false.
        Assert.False(ecr.PrintFile(&missing, true));
    }

    [Fact]
    public void ReceiptsAndSessionsFailOutOfOrder()
    {
        XAtol10Net atol = new XAtol10Net();
        tWString empty = Native.Text("");
        tDecimal one = Native.Number(1);
        tAString noTag = default;
        atol.Init(3, 115200);

        // With no open session, receipt calls fail, and CloseSession fails too.
        Assert.False(atol.OpenCheck(0u, &empty, &empty, &empty));
        Assert.False(atol.AddCheckLine(&empty, &empty, &empty, &one, &one, 0, 0, 0, &noTag, 0, &empty, &empty, &empty));
        Assert.False(atol.AddDiscount(&empty, &one));
        Assert.False(atol.CancelCheck());
        Assert.False(atol.CloseSession());
        Assert.True(atol.OpenSession());
        // A second OpenSession fails while a session is open, and a second OpenCheck fails while a
        // receipt is open. A session with an open receipt cannot be closed.
        Assert.False(atol.OpenSession());
        Assert.True(atol.OpenCheck(0u, &empty, &empty, &empty));
        Assert.False(atol.OpenCheck(0u, &empty, &empty, &empty));
        Assert.False(atol.CloseSession());
    }

    [Fact]
    public void CashOutNeedsCashInTheDrawer()
    {
        XAtol10Net atol = new XAtol10Net();
        tDecimal ten = Native.Number(10), eleven = Native.Number(11), zero = Native.Number(0);
        atol.Init(3, 115200);

        // Zero is refused as cash in. Cash out may take at most the balance, so 11 fails against
        // 10, then 10 empties the drawer and a further 10 fails.
        Assert.False(atol.CreditCash(&zero));
        Assert.True(atol.CreditCash(&ten));
        Assert.False(atol.DebitCash(&eleven));
        Assert.True(atol.DebitCash(&ten));
        Assert.False(atol.DebitCash(&ten));
    }

    [Fact]
    public void GuardedCallsFailAfterDisposeUntilInit()
    {
        XEcrFP510 ecr = new XEcrFP510();
        tWString text = Native.Text("line");
        tDecimal ten = Native.Number(10), result = Native.Number(7);
        ecr.Init(2, 9600);
        ecr.CreditCash(&ten);
        ecr.OpenDrawer();

        // After DisposeEcr, every guarded call fails even though cash was credited and the drawer
        // opened beforehand.
        ecr.DisposeEcr();
        Assert.False(ecr.IsValid());
        Assert.False(ecr.CreditCash(&ten));
        Assert.False(ecr.OpenCheck(0u, &text, &text, &text));
        Assert.False(ecr.PrintString(&text));
        Assert.False(ecr.Cut());
        Assert.False(ecr.OpenDrawer());
        Assert.Equal(0, ecr.GetDrawerStatus());
        // The value calls return 0, overwriting the 7 that result held.
        Assert.Equal(0.0, ecr.GetRegister(&result, 1)->GetDouble());
        Assert.Equal(0.0, ecr.GetCheckSubTotal(&result)->GetDouble());

        // A successful Init makes the object valid again. An Init with port 0 fails and leaves it
        // invalid.
        Assert.True(ecr.Init(2, 9600));
        Assert.True(ecr.PrintString(&text));
        Assert.False(ecr.Init(0, 9600));
        Assert.False(ecr.IsValid());
    }
}
