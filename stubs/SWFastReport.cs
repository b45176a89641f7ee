// Stand-in for the maker's report engine (SWFastReportNet.SWFastReport), which cannot be had here.
// It keeps the template and the data sets; Save writes a text file naming them, and Show, Design
// and Print say on standard output what they would do.
using System;
using System.Collections.Generic;
using System.IO;

namespace SWFastReportNet
{
    public class SWFastReport
    {
        private string m_stFileName = "";
        private readonly List<KeyValuePair<string, string[]>> m_DataSets = new List<KeyValuePair<string, string[]>>();

        public void SetFileName(string stFileName)
        {
            m_stFileName = stFileName;
        }

        public void AddDataSetForDesign(string stDataSetName, string stColumns)
        {
            m_DataSets.Add(new KeyValuePair<string, string[]>(stDataSetName, stColumns.Split(';')));
        }

        public void Clear()
        {
            m_stFileName = "";
            m_DataSets.Clear();
        }

        private string Describe()
        {
            string stText = "template " + m_stFileName + Environment.NewLine;
            foreach (KeyValuePair<string, string[]> dataSet in m_DataSets)
                stText += "data set " + dataSet.Key + ": " + string.Join(", ", dataSet.Value) + Environment.NewLine;
            return stText;
        }

        public void Save(string stFileName, int iExportFormatType)
        {
            File.WriteAllText(stFileName, "export format " + iExportFormatType + Environment.NewLine + Describe());
        }

        public void Show()
        {
            Console.Write("report: show " + Describe());
        }

        public void Design()
        {
            Console.Write("report: design " + Describe());
        }

        public void Print(string stPrinterName, int iCopies)
        {
            Console.Write("report: print " + iCopies + " copies on " + (stPrinterName == "" ? "the default printer" : stPrinterName) + ", " + Describe());
        }
    }
}
