/// <summary>
/// Forwards report calls from native code to a managed report engine. Each method turns its
/// tWString pointer arguments into managed strings through GetWString before calling the shared
/// report.
/// </summary>
internal class _SWFastReportNet
{
	public unsafe XContext* m_pContext;
	public unsafe _SWFastReportNet()
	{
		m_Report = new SWFastReportNet.SWFastReport();
		m_pContext = null;
	}

	public void Clear()
	{
		m_Report.Clear();
	}

	public unsafe void SetFileName(tWString* stFileName)
	{
		m_Report.SetFileName(new string(stFileName->GetWString()));
	}

	public unsafe void AddDataSetForDesign(tWString* stDataSetName, tWString* stColumns)
	{
		m_Report.AddDataSetForDesign(new string(stDataSetName->GetWString()), new string(stColumns->GetWString()));
	}

	public void Show()
	{
		m_Report.Show();
	}

	public unsafe void Save(tWString* stFileName, int iExportFormatType)
	{
		m_Report.Save(new string(stFileName->GetWString()), iExportFormatType);
	}

	public unsafe void Print(tWString* stPrinterName, int iCopies)
	{
		m_Report.Print(new string(stPrinterName->GetWString()), iCopies);
	}

	public void Design()
	{
		m_Report.Design();
	}

	/// <summary>
	/// Static, so every instance shares one report, and each construction replaces it for all of
	/// them.
	/// </summary>
	public static SWFastReportNet.SWFastReport m_Report = null;
}
