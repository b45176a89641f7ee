// Stand-in for the ATOL 10 register driver (Atol10_Net.Atol10N), which cannot be had here:
// a simulated register (SimulatedRegister) with the members XAtol10Net calls.
using System;
using Stubs;

namespace Atol10_Net
{
    public class Atol10N : SimulatedRegister
    {
        public Atol10N() : base("ATOL10")
        {
        }

        public bool OpenCheck(uint iType, string stCustomerAddress, string stCustomerName, string stCustomerINN)
        {
            return OpenCheck(iType, stCustomerAddress + " " + stCustomerName + " " + stCustomerINN);
        }

        // The tag 1162 bytes, when there are any, go on the tape in hex after the line.
        public bool AddCheckLine(string stSectionID, string stCode, string stName, double dAmount, double dPrice, int iTax, int iPaymentTypeSign,
            int iPaymentItemSign, byte[] arrTag1162, int iSupplierSign, string stSupplierINN, string stSupplierName, string stSupplierPhone)
        {
            if (!AddCheckLine(stCode, stName, dAmount, dPrice))
                return false;
            if (arrTag1162 != null)
                Print("tag 1162 " + BitConverter.ToString(arrTag1162));
            return true;
        }

        public bool PrintText(string stText, int iFontNumber, bool bDoubleWH)
        {
            return Printed(stText);
        }
    }
}
