/*
 * Wraps one EcrFP510 device object in the same way: each method turns native string and decimal
 * pointers into managed strings and doubles, forwards them, and returns the device's answer. The
 * object sits in a static field, so all instances share one device, and constructing or disposing
 * any of them resets it for all. Init recreates the object when it is missing. Check, cash,
 * register and print methods require IsValid, while session and report methods only require the
 * object to exist. Besides check handling, it reads registers, prints files and reports drawer
 * status.
 */
using System;
using System.Runtime.InteropServices;
using FP510FN;

class XEcrFP510 : IDisposable
{
    /// <summary>
    /// Static and shared by every instance; it is null after DisposeEcr until the constructor or
    /// Init runs again.
    /// </summary>
    public static EcrFP510 m_FP510 = null;

    //Реализация

    //-------------------------инит и деинит------------------------
    public XEcrFP510()
    {
        // Each construction shuts down the shared device object and replaces it with a new EcrFP510.
        DisposeEcr();
        m_FP510 = new EcrFP510();
    }

    private void ShutdownEcr()
    {
        DisposeEcr();
    }

    /// <summary>
    /// The device's DisposeEcr runs before Dispose, and the field is cleared even when it was
    /// already null, so repeated calls do nothing more.
    /// </summary>
    public void DisposeEcr()
    {
        if (m_FP510 != null)
        {
            m_FP510.DisposeEcr();
            IDisposable cRef = m_FP510 as IDisposable;
            if (cRef != null)
                cRef.Dispose();
        }
        m_FP510 = null;
    }

    //--------------------------------------------------------------
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Init(int iPort, int iBaudRate)
    {
        // Rebuilds the device object after DisposeEcr, so Init alone is enough to restart after a
        // shutdown.
        if (m_FP510 == null)
            m_FP510 = new EcrFP510();
        return m_FP510 != null ? m_FP510.Init(iPort, iBaudRate) : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsValid()
    {
        return m_FP510 != null ? m_FP510.IsValid() : false;
    }

    /// <summary>
    /// Needs the device object. Without it this does nothing and the session and report calls below
    /// return false.
    /// </summary>
    unsafe public void RegisterOperator(tWString* stOperatorName, tWString* stINN)
    {
        // Both strings are copied into managed strings before the device sees them.
        if (m_FP510 != null)
            m_FP510.RegisterOperator(new string(stOperatorName->GetWString()), new string(stINN->GetWString()));
    }

    /// <summary>
    /// Tests only that the object exists, not IsValid, as CloseSession and PrintXReport also do.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool OpenSession()
    {
        return m_FP510 != null ? m_FP510.OpenSession() : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool CloseSession()
    {
        return m_FP510 != null ? m_FP510.CloseSession() : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool PrintXReport()
    {
        return m_FP510 != null ? m_FP510.PrintXReport() : false;
    }

    /// <summary>
    /// Calls the device directly with no null or validity test and casts its int result to uint, so
    /// a device value of -1 would come back as 4294967295.
    /// </summary>
    public uint GetCheckNO()
    {
        return (uint)m_FP510.GetCheckNO();
    }

    /// <summary>
    /// iIndex selects the register on the device. The result is written into pResult, which is
    /// returned, and it is zero when no valid device exists.
    /// </summary>
    unsafe public tDecimal* GetRegister(tDecimal *pResult, UInt16 iIndex)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
        {
            pResult->SetDouble(0);
            return pResult;
        }
        pResult->SetDouble(m_FP510.GetRegister(iIndex));
        return pResult;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool CreditCash(tDecimal *dSum)
    {
        // The amount is converted to a double; with no valid device nothing is sent.
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;
        return m_FP510.CreditCash(dSum->GetDouble());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool DebitCash(tDecimal *dSum)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;
        return m_FP510.DebitCash(dSum->GetDouble());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenCheck(uint iType, tWString *stCustomerAddress, tWString *stCustomerName, tWString *stCustomerINN)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;
        return m_FP510.OpenCheck(iType, new string(stCustomerAddress->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool CancelCheck()
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;
        return m_FP510.CancelCheck();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddCheckLine(tWString *stCode, tWString *stName, tDecimal* dAmount, tDecimal* dPrice, 
        int iTax, int PaymentTypeSign, int iPaymentItemSign, tWString* stBarcode, 
        int iSupplierSign, tWString* stSupplierINN, tWString* stSupplierName, tWString* stSupplierPhone)
    {
        // IsValid covers the null case too. The barcode arrives as a string and is passed on as
        // one, alongside the converted amount, price and supplier fields.
        if (IsValid() == false)
            return false;

        return m_FP510.AddCheckLine(new string(stCode->GetWString()), new string(stName->GetWString()), dAmount->GetDouble(), dPrice->GetDouble(),
            iTax, PaymentTypeSign, iPaymentItemSign, new string(stBarcode->GetWString()), iSupplierSign, new string(stSupplierINN->GetWString()),
            new string(stSupplierName->GetWString()), new string(stSupplierPhone->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddDiscount(tWString *stDescription, tDecimal *dValue)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        // The absolute value makes the sign irrelevant, so -3 or 3 both give an adjustment of +3.
        return m_FP510.AddAdjustment(new string(stDescription->GetWString()), Math.Abs(dValue->GetDouble()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddCharge(tWString *stDescription, tDecimal *dValue)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        // The absolute value is negated, so 3 or -3 both reach AddAdjustment as -3.
        return m_FP510.AddAdjustment(new string(stDescription->GetWString()), Math.Abs(dValue->GetDouble()) * -1);
    }

    unsafe public tDecimal* GetCheckSubTotal(tDecimal *pResult)
    {
        // The result is written into pResult and the same pointer is returned. It is zero when no
        // valid device exists; otherwise it is the device's GetCheckTotal.
        if (m_FP510 == null || m_FP510.IsValid() == false)
        {
            pResult->SetDouble(0);
            return pResult;
        }
        pResult->SetDouble(m_FP510.GetCheckTotal());
        return pResult;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintString(tWString *stText)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        return m_FP510.PrintText(new string(stText->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintFile(tWString *stFileName, [MarshalAs(UnmanagedType.U1)] bool bOEM)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        // The bOEM flag is forwarded unchanged with the file name.
        return m_FP510.PrintFile(new string(stFileName->GetWString()), bOEM);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Cut()
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        return m_FP510.Cut();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintQRCode(tWString *stLine)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        return m_FP510.PrintQRCode(new string(stLine->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintBarCode(tWString *stBarCode, int iBarCodeType)
    {
        if (m_FP510 == null || m_FP510.IsValid() == false)
            return false;

        return m_FP510.PrintBarCode(new string(stBarCode->GetWString()), iBarCodeType);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool OpenDrawer()
    {
        // && short-circuits, so IsValid runs only when the object exists.
        return m_FP510 != null && m_FP510.IsValid() ? m_FP510.OpenDrawer() : false;
    }

    public int GetDrawerStatus()
    {
        // Returns 0 when no valid device exists, so that value alone does not show whether the
        // device was asked.
        return m_FP510 != null && m_FP510.IsValid() ? m_FP510.GetDrawerStatus() : 0;
    }

    //--------------------------------------------------------------
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Only the disposing path releases the device, and because the field is static this
        // affects every instance.
        if (disposing)
            DisposeEcr();
    }

    // Implement IDisposable. 
    // Do not make this method virtual.
    // A derived class should not be able to override this method. 
    public void Dispose()
    {
        Dispose(true);
        // Take yourself off of the Finalization queue 
        // to prevent finalization code for this object
        // from executing a second time.
        GC.SuppressFinalize(this);
    }
}
