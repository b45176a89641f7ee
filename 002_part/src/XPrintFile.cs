class XPrintFile
{
}
