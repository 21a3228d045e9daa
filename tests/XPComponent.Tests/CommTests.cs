/*
 * Tests the SDK comm server that a started module gets from its manager's
 * CreateCommunicationObject. Send starts module "M" on a host, attaches with no client and passes
 * a request to AsynchronousTransaction. Modbus requests are expected to reach the host's simulated
 * device and end with status done and Result true, with the device's reply and error code written
 * back into the request object. Requests that cannot be carried out end in the error status, and
 * HART requests are expected to leave the status untouched.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;
using Xunit;

namespace XPComponent.Tests
{
  /// <summary>
  /// Settable form of the Modbus request, so tests can fill every field by initializer and read
  /// back the ReplyData and ErrorCode that the server writes.
  /// </summary>
  public class ModbusRequest : ISDKMODBUSProtocol
  {
    public int CommandType { get; set; }
    public int MEIType { get; set; }
    public int SubFunction { get; set; }
    public int RegisterStart { get; set; }
    public int RegisterQuantity { get; set; }
    public object RequestData { get; set; }
    public object ReplyData { get; set; }
    public int ErrorCode { get; set; }
  }

  /// <summary>
  /// Has no members; only its type decides how the server treats it.
  /// </summary>
  public class HartRequest : ISDKHProtocol
  {
  }

  public class CommTests
  {
    /// <summary>
    /// 0 is no named enumSDKAsyncStatus value (the named ones are -1, 1 and 2), so it marks a
    /// status nobody has written.
    /// </summary>
    const enumSDKAsyncStatus Unset = (enumSDKAsyncStatus)0;

    // A module's request for each command type, answered by the device on the bus.
    [Theory]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_READHOLDINGREGISTER, 2, 3, null, "20,30,40", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_READHOLDINGREGISTER, 15, 3, null, "", 2)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_READINPUTREGISTER, 1, 2, "", "101,102", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_WRITEHOLDINGREGISTER, 5, 1, "77", "77", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_WRITEMULTIPLEHOLDING, 0, 3, "1,2,3", "1,2,3", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_READMULTIPLEHOLDING, 0, 0, "0,5", "0,50", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_GETMODBUSIDENTITY, 0, 0, "1,0", "14,1,66", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_GETCOMMEVENTCOUNTER, 0, 0, "", "0,0", 0)]
    [InlineData(enumSDKModBusCommandType.SDK_MODBUS_ADRESSEDVENDORCOMMAND, 0, 1, null, "", 1)]
    public void EachCommandTypeReachesTheDeviceAndEndsDone(enumSDKModBusCommandType command, int start, int quantity, string request, string reply, int error)
    {
      // Each row gives the command, register start, register quantity, request values (null for
      // none), expected reply and expected error code. With holding register i set to i*10 and
      // input register i to 100+i, reading 3 holding registers from 2 gives 20,30,40, and reading
      // 2 input registers from 1 gives 101,102. Reading the holding registers listed as 0 and 5
      // gives 0,50. Error codes go into the request, yet every row, including those with codes 1
      // and 2, expects the transaction itself to end done.
      Host host = new Host();
      for (int i = 0; i < host.Device.HoldingRegisters.Length; i++)
        host.Device.HoldingRegisters[i] = (ushort)(i * 10);
      for (int i = 0; i < host.Device.InputRegisters.Length; i++)
        host.Device.InputRegisters[i] = (ushort)(100 + i);
      ModbusRequest data = new ModbusRequest { CommandType = (int)command, RegisterStart = start, RegisterQuantity = quantity, MEIType = 14, SubFunction = 3 };
      if (request != null)
      {
        // An empty request string still gives an empty, non-null array. The identity request is
        // sent as bytes and every other request as ushort values, matching the reply types checked
        // below.
        ushort[] values = request.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(ushort.Parse).ToArray();
        data.RequestData = command == enumSDKModBusCommandType.SDK_MODBUS_GETMODBUSIDENTITY ? (object)values.Select(v => (byte)v).ToArray() : values;
      }

      AsyncStatus status = Send(host, data);

      Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_STATUS_DONE, Await(status));
      Assert.Equal(true, status.Result);
      Assert.Equal(command == enumSDKModBusCommandType.SDK_MODBUS_GETMODBUSIDENTITY ? typeof(byte[]) : typeof(ushort[]), data.ReplyData.GetType());
      Assert.Equal(reply, string.Join(",", ((Array)data.ReplyData).Cast<object>()));
      Assert.Equal(error, data.ErrorCode);
    }

    [Fact]
    public void RefusedUnknownOrMalformedRequestsAndRepliesWithoutDataEndInError()
    {
      Host host = new Host();
      // These statuses are checked without Await, so each error is expected to be set before the
      // sending call returns.
      AsyncStatus unknown = Send(host, new ModbusRequest { CommandType = 99 });
      // A write whose request data is a string instead of a ushort array counts as malformed.
      AsyncStatus wrongData = Send(host, new ModbusRequest { CommandType = (int)enumSDKModBusCommandType.SDK_MODBUS_WRITEHOLDINGREGISTER, RequestData = "77" });
      // the comm module hands back a request that got no reply
      AsyncStatus noReply = new AsyncStatus();
      SDKCommServer server = (SDKCommServer)host.Start<TestModule>("M").Manager.CreateCommunicationObject();
      // Calls the server's response handler directly with a transaction that carries no reply
      // data, under a context holding the noReply status.
      server.OnTransactionResponse(new ModBusTransactionInfo(null, MODBUS_COMMAND.RHOLDREG, 1, 0, 1, null,
        new SDKCommServer.CommServerContextInfo(noReply, new ModbusRequest(), SDKCommServer.DIRECT_PROTOCOL.MODBUS)));
      // With the comm module's device removed, the next request is refused.
      host.Comm.Device = null;
      AsyncStatus refused = Send(host, new ModbusRequest { CommandType = (int)enumSDKModBusCommandType.SDK_MODBUS_READHOLDINGREGISTER, RegisterQuantity = 1 });

      Assert.All(new[] { unknown, wrongData, noReply, refused }, status => Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR, status.Status));
    }

    [Fact]
    public void HartRequestsLeaveTheStatusAsItWas()
    {
      Assert.Equal(Unset, Send(new Host(), new HartRequest()).Status);
    }

    private static AsyncStatus Send(Host host, object data)
    {
      // Each call starts module "M" again and takes a fresh comm object, which is attached with no
      // client.
      ISDKCommServer server = host.Start<TestModule>("M").Manager.CreateCommunicationObject();
      Assert.IsType<SDKCommServer>(server);
      server.Attach(null);
      AsyncStatus status = new AsyncStatus();
      server.AsynchronousTransaction(status, data);
      return status;
    }

    private static enumSDKAsyncStatus Await(AsyncStatus status)
    {
      // Polls every 5 ms for at most 5 seconds and returns the last status, so a reply that never
      // comes fails the caller's Assert instead of hanging the test.
      Stopwatch watch = Stopwatch.StartNew();
      while (status.Status != enumSDKAsyncStatus.SDK_ASYNC_STATUS_DONE && watch.ElapsedMilliseconds < 5000)
        Thread.Sleep(5);
      return status.Status;
    }
  }
}
