class XSerialPort
{
}
