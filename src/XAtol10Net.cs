/*
 * Wraps one Atol10N device object behind methods that take native string and decimal pointers.
 * Each method turns those pointers into managed strings and doubles, forwards the call, and
 * returns the device's result. The object sits in a static field, so every instance of this class
 * drives the same device, and constructing or disposing any instance tears it down for all of
 * them. Callers get the object from the constructor or Init, and Init connects it on a port and
 * baud rate. Check, cash and print methods also need IsValid to be true, while session and report
 * methods only need the object to exist. A missing or invalid device shows up as false, -1 or a
 * zero decimal.
 */
using System;
using System.Runtime.InteropServices;
using Atol10_Net;

class XAtol10Net : IDisposable
{
    /// <summary>
    /// Static, so shared by all instances; it is null after DisposeEcr until the constructor or
    /// Init creates a new object.
    /// </summary>
    public static Atol10N m_ATOL10 = null;

    //Реализация

    //-------------------------инит и деинит------------------------
    public XAtol10Net()
    {
        // Each construction shuts down the shared device object and replaces it with a new Atol10N.
        DisposeEcr();
        m_ATOL10 = new Atol10N();
    }

    private void ShutdownEcr()
    {
        DisposeEcr();
    }

    /// <summary>
    /// Calls the device's own DisposeEcr first, then Dispose when the object implements
    /// IDisposable, and clears the field either way; a second call finds null and does nothing
    /// more.
    /// </summary>
    public void DisposeEcr()
    {
        if (m_ATOL10 != null)
        {
            m_ATOL10.DisposeEcr();
            IDisposable cRef = m_ATOL10 as IDisposable;
            if (cRef != null)
                cRef.Dispose();
        }
        m_ATOL10 = null;
    }

    //--------------------------------------------------------------
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Init(int iPort, int iBaudRate)
    {
        // Recreates the device object after DisposeEcr cleared it, so Init alone is enough to
        // start again without building a new wrapper; port and baud rate pass straight to the
        // device.
        if (m_ATOL10 == null)
            m_ATOL10 = new Atol10N();
        return m_ATOL10 != null ? m_ATOL10.Init(iPort, iBaudRate) : false;
    }

    /// <summary>
    /// U1 marshals the bool as a single byte for the native caller. No object gives false;
    /// otherwise the device decides, and the check, cash and print methods below, apart from
    /// GetCheckStatus, test this before acting.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsValid()
    {
        return m_ATOL10 != null ? m_ATOL10.IsValid() : false;
    }

    /// <summary>
    /// Needs the device object, from the constructor or Init. Without it this does nothing and the
    /// session and report calls below return false.
    /// </summary>
    unsafe public void RegisterOperator(tWString* stOperatorName, tWString* stINN)
    {
        // The device receives managed copies of both strings, not the caller's pointers.
        if (m_ATOL10 != null)
            m_ATOL10.RegisterOperator(new string(stOperatorName->GetWString()), new string(stINN->GetWString()));
    }

    /// <summary>
    /// Session and report calls test only that the object exists, not IsValid, unlike the check and
    /// cash methods.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool OpenSession()
    {
        return m_ATOL10 != null ? m_ATOL10.OpenSession() : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool CloseSession()
    {
        return m_ATOL10 != null ? m_ATOL10.CloseSession() : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool PrintXReport()
    {
        return m_ATOL10 != null ? m_ATOL10.PrintXReport() : false;
    }

    /// <summary>
    /// This method and the next two call the device object directly with no null test, so it must
    /// already exist.
    /// </summary>
    unsafe public int GetSessionNO(bool *bSessionOpenStatus)
    {
        // bSessionOpenStatus is written only on success, so when -1 comes back it still holds
        // whatever the caller stored there.
        int iSessionNo = 0;
        bool bSessionOpen = false, bCheckOpen = false;
        int iSessionRecords = 0, iCheckNo = 0;
        // GetStatus fills all five outputs: the session-open state goes to bSessionOpenStatus and
        // the session number is returned. The result is -1 when the status read fails.
        if (m_ATOL10.GetStatus(ref iSessionRecords, ref iSessionNo, ref bSessionOpen, ref iCheckNo, ref bCheckOpen))
        {
            *bSessionOpenStatus = bSessionOpen;
            return iSessionNo;
        }
        return  -1;
    }

    public int GetCheckNO()
    {
        // Reads the same five-field status as GetSessionNO but keeps only the check number,
        // returning -1 when the read fails.
        int iCheckNo = 0;
        bool bSessionOpen = false, bCheckOpen = false;
        int iSessionRecords = 0, iSessionNo = 0;
        if (m_ATOL10.GetStatus(ref iSessionRecords, ref iSessionNo, ref bSessionOpen, ref iCheckNo, ref bCheckOpen))
            return iCheckNo;
        return -1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool GetCheckStatus()
    {
        // The device's closed flag is inverted, so true means a check is currently open.
        return !m_ATOL10.CheckIsClosed();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool CreditCash(tDecimal *dSum)
    {
        // The decimal is converted to a double before it reaches the device; with no valid device
        // nothing is sent and false comes back.
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;
        return m_ATOL10.CreditCash(dSum->GetDouble());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool DebitCash(tDecimal* dSum)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;
        return m_ATOL10.DebitCash(dSum->GetDouble());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenCheck(uint iType, tWString* stCustomerAddress, tWString* stCustomerName, tWString* stCustomerINN)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;
        // iType passes through unchanged, and each of the three customer strings is copied into a
        // managed string.
        return m_ATOL10.OpenCheck(iType, new string(stCustomerAddress->GetWString()), new string(stCustomerName->GetWString()), new string(stCustomerINN->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool CancelCheck()
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;
        return m_ATOL10.CancelCheck();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddCheckLine(tWString *stSectionID, tWString* stCode, tWString* stName, tDecimal* dAmount, tDecimal* dPrice, int iTax, int iPaymentTypeSign,
        int iPaymentItemSign, tAString *stTag1162, int iSupplierSign, tWString* stSupplierINN, tWString* stSupplierName,
        tWString* stSupplierPhone)
    {

        // IsValid already covers the null case, so m_ATOL10 is non-null for the calls below.
        if (IsValid() == false)
            return false;

        // Tag 1162 travels as raw bytes: null when empty, otherwise a byte array.
        byte[] arrTag1162 = null;
        // The length is read as the first four bytes of the stTag1162 structure. Zero or a
        // negative value leaves arrTag1162 null.
        int iLenTag = *(Int32*)stTag1162;
        if (iLenTag > 0)
        {
            // The array is sized by Len(), and the copy fills its first iLenTag bytes from the
            // GetAString() buffer; for example, iLenTag 6 copies six bytes.
            arrTag1162 = new byte[stTag1162->Len()];
            Marshal.Copy((IntPtr)stTag1162->GetAString(), arrTag1162, 0, iLenTag);
        }

        // Every other argument is forwarded in its original order after the same string and double
        // conversions.
        return m_ATOL10.AddCheckLine(new string(stSectionID->GetWString()), new string(stCode->GetWString()), new string(stName->GetWString()), dAmount->GetDouble(), dPrice->GetDouble(), iTax, iPaymentTypeSign,
            iPaymentItemSign, arrTag1162, iSupplierSign, new string(stSupplierINN->GetWString()),
            new string(stSupplierName->GetWString()), new string(stSupplierPhone->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddDiscount(tWString* stDescription, tDecimal* dValue)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        // Discounts and charges share AddAdjustment and differ only in sign. The absolute value
        // goes through here, so an input of -5 or 5 both give an adjustment of +5.
        return m_ATOL10.AddAdjustment(new string(stDescription->GetWString()), Math.Abs(dValue->GetDouble()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool AddCharge(tWString* stDescription, tDecimal* dValue)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        // The absolute value is negated, so an input of 5 or -5 both become -5 for the device.
        return m_ATOL10.AddAdjustment(new string(stDescription->GetWString()), Math.Abs(dValue->GetDouble()) * -1);
    }

    /// <summary>
    /// Writes into the caller's pResult and returns that same pointer, so the result can be used
    /// inline.
    /// </summary>
    unsafe public tDecimal* GetCheckSubTotal(tDecimal* pResult)
    {
        double dAmount = 0, dRevenue = 0;
        int iReceiptType = 0, iCheckNo = 0;

        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
        {
            // Zero is written both for a missing device and for a failed read, so the value alone
            // cannot tell these apart from a real zero subtotal.
            pResult->SetDouble(0);
            return pResult;
        }

        // GetCheckInfo also reports the check number, receipt type and revenue, but only dAmount
        // is kept as the subtotal.
        if (m_ATOL10.GetCheckInfo(ref iCheckNo, ref iReceiptType, ref dAmount, ref dRevenue) == false)
        {
            pResult->SetDouble(0);
            return pResult;
        }

        pResult->SetDouble(dAmount);
        return pResult;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintString(tWString * stText, int iFontNumber, [MarshalAs(UnmanagedType.U1)]bool bDoubleWH)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        // The font number and the double width and height flag pass unchanged to PrintText.
        return m_ATOL10.PrintText(new string(stText->GetWString()), iFontNumber, bDoubleWH);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Cut()
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        return m_ATOL10.Cut();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintQRCode(tWString* stLine)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        return m_ATOL10.PrintQRCode(new string(stLine->GetWString()));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool PrintBarCode(tWString* stBarCode, int iBarCodeType)
    {
        if (m_ATOL10 == null || m_ATOL10.IsValid() == false)
            return false;

        return m_ATOL10.PrintBarCode(new string(stBarCode->GetWString()), iBarCodeType);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool OpenDrawer()
    {
        // && short-circuits, so IsValid is called only when the object exists.
        return m_ATOL10 != null && m_ATOL10.IsValid() ? m_ATOL10.OpenDrawer() : false;
    }

    //--------------------------------------------------------------
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Only the disposing path releases the device. Since the field is static, this drops the
        // device for every instance, not just this one.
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
