// Stand-in for the DTM framework's communication module (CWGenericBase) and for the Modbus device
// on the bus: a transaction handed to CWBaseComm is answered by a plain Modbus device (holding and
// input registers, identity bytes, a comm event counter) after a bus delay, on its own thread.
using System;
using System.Threading;

namespace CWGenericBase
{
  public enum MODBUS_COMMAND
  {
    UNSENT,
    LOCALSPECIFIC,
    RHOLDREG,
    RIREG,
    WHOLDREG,
    WMHOLDREG,
    RMHOLDREG,
    GETMODICODENTITY,
    GETCOMMCOUNTER,
  }

  // Named by the bypass's block callback; this comm module runs no transaction blocks.
  public class TransactionBlock
  {
  }

  public enum TBLOCK_STATE
  {
  }

  public class BaseContextInfo
  {
  }

  public class BaseTransactionInfo
  {
    public BaseContextInfo ContextInfo { get; protected set; }
  }

  public class ModBusTransactionInfo : BaseTransactionInfo
  {
    // MEI type of the Modbus "read device identification" request.
    public const byte MEI_READ_DEVICE_ID = 0x0E;

    // An encapsulated request: MEI type 14 asks for the identity, another byte is the
    // sub-function of a multiple read whose data lists the register addresses.
    public ModBusTransactionInfo(TransactionBlock Block, byte Address, byte SubCode, byte[] Data, BaseContextInfo Context)
    {
      ModbusCommandType = SubCode == MEI_READ_DEVICE_ID ? MODBUS_COMMAND.GETMODICODENTITY : MODBUS_COMMAND.RMHOLDREG;
      DataRequest = Data;
      ContextInfo = Context;
    }

    public ModBusTransactionInfo(TransactionBlock Block, MODBUS_COMMAND Command, byte Address, UInt16 RegisterStart, UInt16 RegisterQuantity, byte[] Data, BaseContextInfo Context)
    {
      ModbusCommandType = Command;
      this.RegisterStart = RegisterStart;
      this.RegisterQuantity = RegisterQuantity;
      DataRequest = Data;
      ContextInfo = Context;
    }

    public MODBUS_COMMAND ModbusCommandType { get; private set; }
    public UInt16 RegisterStart { get; private set; }
    public UInt16 RegisterQuantity { get; private set; }
    public byte[] DataRequest { get; private set; }
    public byte[] DataResponse { get; set; }
    public int ModbusErrorCode { get; set; }
  }

  public abstract class CWBaseCommunicationBypass
  {
    protected CWBaseCommunicationBypass(CWBaseComm CommModule)
    {
      this.CommModule = CommModule;
    }

    public CWBaseComm CommModule { get; private set; }

    public abstract void OnTransactionResponse(BaseTransactionInfo TBaseInfo);
    public abstract void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
  }

  public class CWBaseComm
  {
    public CWBaseComm(ModbusDevice Device)
    {
      this.Device = Device;
      BusAddress = 1;
      BusDelay = 20;
    }

    public int BusAddress { get; set; }
    // The device on the bus; none means every request is refused.
    public ModbusDevice Device { get; set; }
    // Milliseconds before the device answers.
    public int BusDelay { get; set; }

    // Sends the request and returns at once; the device answers later through the bypass.
    public bool TransactionRequest(BaseTransactionInfo TInfo, CWBaseCommunicationBypass Bypass)
    {
      ModbusDevice device = Device;
      ModBusTransactionInfo request = TInfo as ModBusTransactionInfo;
      if (device == null || request == null)
        return false;
      int delay = BusDelay;
      ThreadPool.QueueUserWorkItem(delegate
      {
        Thread.Sleep(delay);
        device.Answer(request);
        Bypass.OnTransactionResponse(request);
      });
      return true;
    }
  }

  public class ModbusDevice
  {
    // Modbus exception codes
    public const int ILLEGAL_FUNCTION = 1;
    public const int ILLEGAL_DATA_ADDRESS = 2;

    public ModbusDevice(int HoldingCount, int InputCount, byte[] Identity)
    {
      HoldingRegisters = new UInt16[HoldingCount];
      InputRegisters = new UInt16[InputCount];
      this.Identity = Identity;
    }

    public UInt16[] HoldingRegisters { get; private set; }
    public UInt16[] InputRegisters { get; private set; }
    public byte[] Identity { get; private set; }
    // Counts the requests completed without an exception, the counter read aside.
    public UInt16 EventCounter { get; private set; }

    internal void Answer(ModBusTransactionInfo t)
    {
      lock (this)
      {
        UInt16[] reply = new UInt16[0];
        byte[] identity = null;
        UInt16[] values;
        int error = 0;
        switch (t.ModbusCommandType)
        {
          case MODBUS_COMMAND.RHOLDREG:
            error = Read(HoldingRegisters, t.RegisterStart, t.RegisterQuantity, ref reply);
            break;
          case MODBUS_COMMAND.RIREG:
            error = Read(InputRegisters, t.RegisterStart, t.RegisterQuantity, ref reply);
            break;
          case MODBUS_COMMAND.WHOLDREG:
          case MODBUS_COMMAND.WMHOLDREG:
            values = BaseFunctions.ConvertByteArrayToUInt16Array(t.DataRequest);
            if (t.RegisterStart + values.Length > HoldingRegisters.Length)
              error = ILLEGAL_DATA_ADDRESS;
            else
            {
              Array.Copy(values, 0, HoldingRegisters, t.RegisterStart, values.Length);
              reply = values;
            }
            break;
          case MODBUS_COMMAND.RMHOLDREG:
            values = BaseFunctions.ConvertByteArrayToUInt16Array(t.DataRequest);
            if (Array.Exists(values, address => address >= HoldingRegisters.Length))
              error = ILLEGAL_DATA_ADDRESS;
            else
              reply = Array.ConvertAll(values, address => HoldingRegisters[address]);
            break;
          case MODBUS_COMMAND.GETCOMMCOUNTER:
            reply = new UInt16[] { 0, EventCounter };
            break;
          case MODBUS_COMMAND.GETMODICODENTITY:
            identity = (byte[])Identity.Clone();
            break;
          default:
            error = ILLEGAL_FUNCTION;
            break;
        }
        // The identity goes out as its bytes, every other reply as big-endian registers.
        t.DataResponse = identity ?? BaseFunctions.ConvertUInt16ArrayToByteArray(reply);
        t.ModbusErrorCode = error;
        if (error == 0 && t.ModbusCommandType != MODBUS_COMMAND.GETCOMMCOUNTER)
          EventCounter++;
      }
    }

    private static int Read(UInt16[] registers, int start, int quantity, ref UInt16[] reply)
    {
      if (start + quantity > registers.Length)
        return ILLEGAL_DATA_ADDRESS;
      reply = new UInt16[quantity];
      Array.Copy(registers, start, reply, 0, quantity);
      return 0;
    }
  }

  public static class BaseFunctions
  {
    // Big-endian: the high byte of each register first.
    public static UInt16[] ConvertByteArrayToUInt16Array(byte[] data)
    {
      UInt16[] result = new UInt16[data.Length / 2];
      for (int i = 0; i < result.Length; i++)
        result[i] = (UInt16)((data[2 * i] << 8) | data[2 * i + 1]);
      return result;
    }

    public static byte[] ConvertUInt16ArrayToByteArray(UInt16[] data)
    {
      byte[] result = new byte[data.Length * 2];
      for (int i = 0; i < data.Length; i++)
      {
        result[2 * i] = (byte)(data[i] >> 8);
        result[2 * i + 1] = (byte)data[i];
      }
      return result;
    }

    // Mono has no Win32 windows, so no window is ever found.
    public static IntPtr FindWindow(string ClassName, string WindowName)
    {
      return IntPtr.Zero;
    }
  }
}
