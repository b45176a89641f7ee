// Plays the native POS program's part: creates a register through Module1, opens it and drives its
// wrapper, prints an image, or saves a report.
using System;
using System.Globalization;

static class Example
{
    /// <summary>
    /// Picks the action from args[0] and returns the process exit code: 0 on success, 1 when a
    /// device, image or check step fails, and 2 for an unknown command or too few arguments.
    /// </summary>
    static unsafe int Main(string[] args)
    {
        // With no arguments the command is empty, so it matches no branch and falls through to the
        // usage message.
        string command = args.Length > 0 ? args[0] : "";
        if (command == "atol" && args.Length >= 3)
        {
            // For atol, args[1] is the port name and args[2] the baud rate, and items start at
            // index 3; int.Parse throws if the baud rate is not a number.
            return Register(command, args[1], int.Parse(args[2]), args, 3);
        }
        if (command == "fp510" && args.Length >= 2)
        {
            // fp510 takes no baud rate, so 0 is passed and items start at index 2.
            return Register(command, args[1], 0, args, 2);
        }
        if (command == "image" && args.Length >= 2)
        {
            tWString image, printer;
            Text(&image, args[1]);
            // An absent printer argument is passed on as an empty string.
            Text(&printer, args.Length > 2 ? args[2] : "");
            bool printed = new XPrintImage().PrintImage(&image, &printer);
            Console.WriteLine(printed ? "image printed" : "image not printed");
            return printed ? 0 : 1;
        }
        if (command == "report" && args.Length >= 3)
        {
            tWString text, columns;
            // Constructing the bridge replaces its static shared report, so this run works on a
            // new report object.
            _SWFastReportNet report = new _SWFastReportNet();
            Text(&text, args[1]);
            report.SetFileName(&text);
            // The remaining arguments are read as name and column pairs, and a trailing unpaired
            // one is skipped: with six arguments, i stops at 5 because 6 < 6 fails, so args[5] is
            // ignored.
            for (int i = 3; i + 1 < args.Length; i += 2)
            {
                Text(&text, args[i]);
                Text(&columns, args[i + 1]);
                report.AddDataSetForDesign(&text, &columns);
            }
            // The text buffer is reused for the output path, and Save is given export format 0.
            Text(&text, args[2]);
            report.Save(&text, 0);
            Console.WriteLine("report saved to " + args[2]);
            return 0;
        }
        Console.Error.WriteLine("usage: atol <port name> <baud> <item>... | fp510 <device id> <item>... | image <file> [printer] | report <template> <output file> [<data set> <columns>]...");
        return 2;
    }

    /// <summary>
    /// The string is pinned only inside the fixed block, so target must not keep chars after
    /// ConstructWString returns.
    /// </summary>
    static unsafe void Text(tWString* target, string value)
    {
        fixed (char* chars = value)
        {
            Module1.ConstructWString(target, chars);
        }
    }

    // An item is "name;quantity;price".
    static unsafe int Register(string model, string device, int baud, string[] args, int firstItem)
    {
        tWString text, empty, name;
        tAString noTag = default;
        // amount and price are refilled for each item, and result is handed to GetCheckSubTotal.
        tDecimal amount = default, price = default, result = default;
        // empty fills every optional string argument below, and noTag fills the tag argument that
        // only the ATOL line takes.
        Text(&empty, "");
        XFRObject* pos;
        bool opened;
        if (model == "atol")
        {
            pos = Module1.CreatePosAtol10();
            Text(&text, device);
            opened = Module1.Atol10OpenPort((XPosAtol10*)pos, &text, baud);
        }
        else
        {
            pos = Module1.CreatePosFP510FN();
            Text(&text, device);
            opened = Module1.Fp510OpenDevice((XPosFP510*)pos, &text);
        }
        // Offset 276 is where Atol10Construct and Fp510Construct store the 32-bit GCHandle of the
        // managed wrapper, so both models reach their wrapper through the same slot.
        Atol10NetRoot* root = (Atol10NetRoot*)((byte*)pos + 276);
        // Taking the wrapper as IDisposable lets one Dispose call at the end serve either model,
        // whether or not the device opened.
        IDisposable wrapper = model == "atol" ? (IDisposable)Module1.GetAtol10Net(root) : Module1.GetEcr((EcrRoot*)root);
        // Stays 1 unless the check is cancelled and the session is closed.
        int exitCode = 1;
        if (!opened)
        {
            Console.WriteLine("cannot open " + model + " on " + device);
        }
        else
        {
            // Later branches test only atol, so for fp510 the wrapper must be an XEcrFP510, or the
            // fp510 calls throw NullReferenceException.
            XAtol10Net atol = wrapper as XAtol10Net;
            XEcrFP510 fp510 = wrapper as XEcrFP510;
            Text(&name, "Cashier");
            if (atol != null)
            {
                // Operator, session and check are opened in that order, and the check has type 0
                // and empty customer fields.
                atol.RegisterOperator(&name, &empty);
                atol.OpenSession();
                atol.OpenCheck(0u, &empty, &empty, &empty);
            }
            else
            {
                fp510.RegisterOperator(&name, &empty);
                fp510.OpenSession();
                fp510.OpenCheck(0u, &empty, &empty, &empty);
            }
            for (int i = firstItem; i < args.Length; i++)
            {
                // An item with fewer than three fields throws IndexOutOfRangeException, and
                // numbers use the invariant culture, so Milk;2;1.5 gives amount 2 and price 1.5, a
                // line worth 3.
                string[] item = args[i].Split(';');
                Text(&name, item[0]);
                amount.SetDouble(double.Parse(item[1], CultureInfo.InvariantCulture));
                price.SetDouble(double.Parse(item[2], CultureInfo.InvariantCulture));
                if (atol != null)
                {
                    // The ATOL call takes an extra leading string and the tag argument, while the
                    // FP510 call takes an empty string in the tag's place.
                    atol.AddCheckLine(&empty, &empty, &name, &amount, &price, 0, 0, 0, &noTag, 0, &empty, &empty, &empty);
                }
                else
                {
                    fp510.AddCheckLine(&empty, &name, &amount, &price, 0, 0, 0, &empty, 0, &empty, &empty, &empty);
                }
            }
            tDecimal* subTotal = atol != null ? atol.GetCheckSubTotal(&result) : fp510.GetCheckSubTotal(&result);
            // The subtotal is printed with two decimals in the invariant culture, so 3 appears as
            // 3.00.
            Console.WriteLine("subtotal " + subTotal->GetDouble().ToString("0.00", CultureInfo.InvariantCulture));
            // && skips CloseSession when CancelCheck fails; in SimulatedRegister, CloseSession
            // also fails while a check is still open, so the cancel has to come first.
            bool closed = atol != null ? atol.CancelCheck() && atol.CloseSession() : fp510.CancelCheck() && fp510.CloseSession();
            exitCode = closed ? 0 : 1;
        }
        // Cleanup runs whether or not the device opened: the wrapper first, then its handle, and
        // pos last because root points inside the pos block.
        wrapper.Dispose();
        if (model == "atol")
        {
            Module1.FreeAtol10Handle(root);
        }
        else
        {
            Module1.FreeEcrHandle((EcrRoot*)root);
        }
        Module1.delete(pos);
        return exitCode;
    }
}
