// Stand-in: the simulated fiscal register behind the two driver stand-ins (Atol10N, EcrFP510).
// The real drivers and devices cannot be had here. This keeps a register's state in memory and
// prints what the device would print to standard output, a line each, prefixed with the device's
// name: that is its paper tape.
using System;
using System.Text;

namespace Stubs
{
    /// <summary>
    /// The flags enforce a call order. Init must get a positive port and baud rate. OpenSession
    /// refuses if a session is already open. OpenCheck needs an open session and no open check.
    /// Lines, adjustments and cancelling need an open check. CloseSession refuses while a check is
    /// open.
    /// </summary>
    public class SimulatedRegister
    {
        private readonly string m_stDevice;
        private bool m_bConnected, m_bSessionOpen, m_bCheckOpen, m_bDrawerOpen;
        private int m_iSessionNo, m_iCheckNo, m_iSessionChecks;
        private uint m_iCheckType;
        private double m_dCheckTotal, m_dDrawer, m_dCashIn, m_dCashOut;

        protected SimulatedRegister(string stDevice)
        {
            m_stDevice = stDevice;
        }

        protected void Print(string stLine)
        {
            Console.WriteLine(m_stDevice + ": " + stLine);
        }

        // Prints the line and answers true while the device is connected.
        protected bool Printed(string stLine)
        {
            if (m_bConnected)
                Print(stLine);
            return m_bConnected;
        }

        public bool Init(int iPort, int iBaudRate)
        {
            m_bConnected = iPort > 0 && iBaudRate > 0;
            return m_bConnected;
        }

        public bool IsValid()
        {
            return m_bConnected;
        }

        public void DisposeEcr()
        {
            m_bConnected = false;
        }

        public void RegisterOperator(string stOperatorName, string stINN)
        {
            Printed("operator " + stOperatorName + " INN " + stINN);
        }

        public bool OpenSession()
        {
            if (!m_bConnected || m_bSessionOpen)
                return false;
            m_bSessionOpen = true;
            m_iSessionChecks = 0;
            return Printed("session " + ++m_iSessionNo + " opened");
        }

        public bool PrintXReport()
        {
            return Printed("X report: " + Totals());
        }

        public bool CloseSession()
        {
            if (!m_bConnected || !m_bSessionOpen || m_bCheckOpen)
                return false;
            m_bSessionOpen = false;
            return Printed("Z report, session " + m_iSessionNo + " closed: " + Totals());
        }

        private string Totals()
        {
            return "receipts " + m_iSessionChecks + ", cash in " + m_dCashIn + ", cash out " + m_dCashOut + ", in drawer " + m_dDrawer;
        }

        public bool OpenCheck(uint iType, string stCustomerAddress)
        {
            if (!m_bConnected || !m_bSessionOpen || m_bCheckOpen)
                return false;
            m_bCheckOpen = true;
            m_iCheckType = iType;
            m_dCheckTotal = 0;
            m_iSessionChecks++;
            return Printed("receipt " + ++m_iCheckNo + " type " + iType + " opened " + stCustomerAddress);
        }

        public bool AddCheckLine(string stCode, string stName, double dAmount, double dPrice)
        {
            if (!m_bConnected || !m_bCheckOpen)
                return false;
            m_dCheckTotal += dAmount * dPrice;
            return Printed(stCode + " " + stName + " " + dAmount + " x " + dPrice + " = " + dAmount * dPrice);
        }

        // A discount comes positive and a charge negative: both are taken off the total.
        public bool AddAdjustment(string stDescription, double dValue)
        {
            if (!m_bConnected || !m_bCheckOpen)
                return false;
            m_dCheckTotal -= dValue;
            return Printed(stDescription + " " + -dValue);
        }

        public bool CancelCheck()
        {
            if (!m_bConnected || !m_bCheckOpen)
                return false;
            m_bCheckOpen = false;
            m_dCheckTotal = 0;
            return Printed("receipt " + m_iCheckNo + " cancelled");
        }

        public bool CheckIsClosed()
        {
            return !m_bCheckOpen;
        }

        public int GetCheckNO()
        {
            return m_iCheckNo;
        }

        public double GetCheckTotal()
        {
            return m_dCheckTotal;
        }

        public bool GetCheckInfo(ref int iCheckNo, ref int iReceiptType, ref double dAmount, ref double dRevenue)
        {
            iCheckNo = m_iCheckNo;
            iReceiptType = (int)m_iCheckType;
            dAmount = m_dCheckTotal;
            dRevenue = 0;
            return m_bConnected;
        }

        public bool GetStatus(ref int iSessionRecords, ref int iSessionNo, ref bool bSessionOpen, ref int iCheckNo, ref bool bCheckOpen)
        {
            iSessionRecords = m_iSessionChecks;
            iSessionNo = m_iSessionNo;
            bSessionOpen = m_bSessionOpen;
            iCheckNo = m_iCheckNo;
            bCheckOpen = m_bCheckOpen;
            return m_bConnected;
        }

        public bool CreditCash(double dSum)
        {
            if (!m_bConnected || dSum <= 0)
                return false;
            m_dDrawer += dSum;
            m_dCashIn += dSum;
            return Printed("cash in " + dSum);
        }

        public bool DebitCash(double dSum)
        {
            if (!m_bConnected || dSum <= 0 || dSum > m_dDrawer)
                return false;
            m_dDrawer -= dSum;
            m_dCashOut += dSum;
            return Printed("cash out " + dSum);
        }

        // 1 cash in the drawer, 2 cash put in, 3 cash taken out; 0 for any other register.
        public double GetRegister(ushort iIndex)
        {
            return iIndex == 1 ? m_dDrawer : iIndex == 2 ? m_dCashIn : iIndex == 3 ? m_dCashOut : 0;
        }

        public bool Cut()
        {
            return Printed("cut");
        }

        public bool PrintQRCode(string stLine)
        {
            return Printed("QR " + stLine);
        }

        public bool PrintBarCode(string stBarCode, int iBarCodeType)
        {
            return Printed("barcode " + iBarCodeType + " " + stBarCode);
        }

        public bool OpenDrawer()
        {
            m_bDrawerOpen = m_bConnected;
            return Printed("drawer opened");
        }

        public int GetDrawerStatus()
        {
            return m_bDrawerOpen ? 1 : 0;
        }
    }
}
