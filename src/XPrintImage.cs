/*
 * Prints one image file on a named or default printer through System.Drawing.Printing. PrintImage
 * stores the file name in a static field and starts Print, which raises the PrintPage handler.
 * That handler loads the file and draws it at the top-left of the page.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Printing;

class XPrintImage
{
    /// <summary>
    /// Set by PrintImage just before printing and read by PrintPage; this is the only link between
    /// the two.
    /// </summary>
    public static string m_stImageName = null;

    // Реализация
    public XPrintImage()
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintImage(tWString *stImageName, tWString *stPrinterName)
    {
        PrintDocument pd = null;
        string stPrinter;

        try
        {
            stPrinter = new string(stPrinterName->GetWString());
            m_stImageName = new string(stImageName->GetWString());

            pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintPage);
            // An empty printer name leaves the system default printer in place; a named printer
            // that PrinterSettings rejects returns false without printing.
            if (string.IsNullOrEmpty(stPrinter) == false)
            {
                pd.PrinterSettings.PrinterName = stPrinter;
                if (pd.PrinterSettings.IsValid == false)
                    return false;
            }
            pd.Print();
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            // Runs on every exit, including the early return for an invalid printer.
            if (pd != null)
                pd.Dispose();
        }

        return true;
    }

    public void PrintPage(object o, PrintPageEventArgs e)
    {
        // A load or draw error stops the print, and PrintImage returns false.
        Image img = Image.FromFile(m_stImageName);
        PointF loc = new PointF(0f, 0f);
        // Drawn at the origin at the image's own size with no scaling. HasMorePages is never set,
        // so printing ends after this page.
        e.Graphics.DrawImage(img, loc);
        img.Dispose();
    }
}
