using System;
using System.IO;

// Builds the native values the host passes, through Module1's own functions.
static unsafe class Native
{
    public static tWString Text(string value)
    {
        tWString text;
        fixed (char* chars = value)
        {
            Module1.ConstructWString(&text, chars);
        }
        return text;
    }

    public static tDecimal Number(double value)
    {
        tDecimal number = default;
        number.SetDouble(value);
        return number;
    }

    // Runs the action and returns what it wrote to standard output: a register's paper tape.
    public static string Tape(Action action)
    {
        TextWriter saved = Console.Out;
        StringWriter tape = new StringWriter();
        Console.SetOut(tape);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(saved);
        }
        return tape.ToString();
    }
}
