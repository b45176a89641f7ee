// Stand-in for the FP510 register driver (FP510FN.EcrFP510), which cannot be had here:
// a simulated register (SimulatedRegister) with the members XEcrFP510 calls.
using System;
using System.IO;
using System.Text;
using Stubs;

namespace FP510FN
{
    public class EcrFP510 : SimulatedRegister
    {
        public EcrFP510() : base("FP510")
        {
        }

        public bool AddCheckLine(string stCode, string stName, double dAmount, double dPrice, int iTax, int iPaymentTypeSign,
            int iPaymentItemSign, string stBarcode, int iSupplierSign, string stSupplierINN, string stSupplierName, string stSupplierPhone)
        {
            return AddCheckLine(stCode, stName, dAmount, dPrice);
        }

        public bool PrintText(string stText)
        {
            return Printed(stText);
        }

        // Prints the file's lines, read in code page 866 when bOEM, else 1251.
        public bool PrintFile(string stFileName, bool bOEM)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(stFileName, Encoding.GetEncoding(bOEM ? 866 : 1251));
            }
            catch (Exception)
            {
                return false;
            }
            foreach (string stLine in lines)
            {
                if (!Printed(stLine))
                    return false;
            }
            return IsValid();
        }
    }
}
