// Stand-in for the port library's interface: the members the SPI, RX8 and MiniProg3 commands call.
namespace PortLibrary
{
    /// <summary>The protocols that the commands speak.</summary>
    public enum enum_Interfaces
    {
        I2C,
        SPI,
        RX8
    }

    public interface IPort
    {
        int SPI_DataTransfer(int mode, byte[] dataIn, out object dataOut, out string error);

        int USB2IIC_DataTransfer(byte[] dataIn, out object dataOut, out string error);

        int RX8_ReadData(out object dataOut, out string error);
    }
}
