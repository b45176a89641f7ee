/*
 * Exercises printing and report output. XPrintImage sends an image file to a named print queue,
 * and _SWFastReportNet saves a text description of its template, export format and design data
 * sets, then prints copies. A root that holds a GCHandle gives back its managed object. The image
 * test waits for the queue to write a PDF under HOME.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

public unsafe class PrintAndReportTests
{
    // The cups-pdf queue that .ci/run and the README add; its PDF files land in ~/PDF.
    const string Queue = "PDF";

    [Fact]
    public void ImagePrintsOnTheNamedQueueAndNotOnAnUnknownPrinter()
    {
        // Writes a solid 120x60 PNG so that the print has a real file to send.
        string image = Path.Combine(Path.GetTempPath(), "slip-image.png");
        using (Bitmap bitmap = new Bitmap(120, 60))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Blue);
            }
            bitmap.Save(image, ImageFormat.Png);
        }
        string output = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        // Files older than this time are ignored, which keeps output from earlier runs out. The
        // one second of slack covers file time stamps that do not fall exactly on this moment.
        DateTime before = DateTime.Now.AddSeconds(-1);
        tWString imageName = Native.Text(image), queue = Native.Text(Queue), unknown = Native.Text("NoSuchPrinter");
        tWString missing = Native.Text(image + ".missing");

        // Only a known queue combined with an existing file succeeds. An unknown printer or a
        // missing file returns false.
        Assert.True(new XPrintImage().PrintImage(&imageName, &queue));
        Assert.False(new XPrintImage().PrintImage(&imageName, &unknown));
        Assert.False(new XPrintImage().PrintImage(&missing, &queue));

        string pdf = null;
        // The PDF may appear after the call returns, so the loop polls every half second up to 60
        // times, about 30 seconds.
        for (int i = 0; i < 60 && pdf == null; i++)
        {
            Thread.Sleep(500);
            pdf = Directory.Exists(output) ? Directory.GetFiles(output, "*.pdf").FirstOrDefault(f => File.GetLastWriteTime(f) >= before) : null;
        }
        Assert.NotNull(pdf);
        // The PDF must contain an image object.
        Assert.Contains("/Subtype/Image", File.ReadAllText(pdf));
    }

    [Fact]
    public void ReportSavesTheTemplateFormatAndDataSets()
    {
        string saved = Path.GetTempFileName();
        _SWFastReportNet report = new _SWFastReportNet();
        tWString template = Native.Text("receipt.frx"), goods = Native.Text("Goods"), goodsColumns = Native.Text("Name;Price");
        tWString cash = Native.Text("Cash"), cashColumns = Native.Text("Sum"), file = Native.Text(saved), queue = Native.Text(Queue);
        tWString* printer = &queue;

        report.SetFileName(&template);
        report.AddDataSetForDesign(&goods, &goodsColumns);
        report.AddDataSetForDesign(&cash, &cashColumns);
        // Each data set is saved with its semicolon-separated columns written as a comma-separated
        // list.
        report.Save(&file, 3);
        string text = File.ReadAllText(saved);
        Assert.Contains("template receipt.frx", text);
        Assert.Contains("export format 3", text);
        Assert.Contains("data set Goods: Name, Price", text);
        Assert.Contains("data set Cash: Sum", text);

        // Clear drops the data sets, so the next save no longer names Goods.
        report.Clear();
        report.Save(&file, 3);
        Assert.DoesNotContain("Goods", File.ReadAllText(saved));
        // Print writes to standard output, which Native.Tape captures. The printer pointer sits in
        // a local because the lambda cannot take an address.
        Assert.Contains("print 2 copies on " + Queue, Native.Tape(() => report.Print(printer, 2)));
    }

    [Fact]
    public void ARootGivesItsObjectAndIsFreed()
    {
        XPrintImage printImage = new XPrintImage();
        PrintImageRoot root;
        *(int*)&root = GCHandle.ToIntPtr(GCHandle.Alloc(printImage)).ToInt32();

        // The root's first int holds the handle. Get resolves it to the same object, and Free must
        // zero it.
        Assert.Same(printImage, Module1.GetPrintImage(&root));
        Module1.FreePrintImageHandle(&root);
        Assert.Equal(0, *(int*)&root);
    }
}
