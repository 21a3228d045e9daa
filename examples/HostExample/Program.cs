/*
 * Runs a DTM host in one process. It builds a DTM with a user function, a business object holding
 * a Menu and a Level object, a Modbus device with two preset holding registers, and a channel
 * carrying a Flow object, then hands them to an XPCustomManager registered as a component before
 * going online. SampleModule is the SDK module the manager starts: it looks up object ids through
 * the ISDKManager it is given, observes Level's value and unit, and polls an asynchronous Modbus
 * read. Main then drives the module through DD processing, the channel's GUI connector, and a
 * state and language change, and finally destroys the module and releases the manager, in that
 * order.
 */
using System;
using System.IO;
using System.Threading;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;
using XPComponent.CustomSDK1Manager;

namespace HostExample
{
  // A device's channel, as its DTM writes one.
  class SampleChannel : XPCustomGUIChannel
  {
    /// <summary>
    /// Passes the fixed name "Channel 1" and false as the async flag, then adds Flow (id 7, float
    /// 12.5) to the channel's own DataSet, apart from the business object's sets.
    /// </summary>
    public SampleChannel(CWBaseDTM dtm, CWBaseComm comm, CWBaseBusinessObject bo)
      : base("Channel 1", dtm, comm, bo, false)
    {
      DataSet.Add(new CWGenericDataType(7, "Flow", DATATYPES.DATATYPE_FLOAT, 12.5f));
    }
  }

  /// <summary>
  /// One object serves as both the Modbus request and its async status: the caller fills the
  /// command and register fields, passes it twice to AsynchronousTransaction, and reads ReplyData,
  /// ErrorCode and Status back from it; Main also reads Result from it to get the started module.
  /// </summary>
  class Request : ISDKMODBUSProtocol, ISDKAsyncStatus
  {
    public int CommandType { get; set; }
    public int MEIType { get; set; }
    public int SubFunction { get; set; }
    public int RegisterStart { get; set; }
    public int RegisterQuantity { get; set; }
    public object RequestData { get; set; }
    public object ReplyData { get; set; }
    public int ErrorCode { get; set; }
    public object Result { get; set; }
    public enumSDKAsyncStatus Status { get; set; }
  }

  // A sample SDK module: looks up the level, observes its value and unit, reads two registers.
  public class SampleModule : ISDKModule, ISDKObserverCallback
  {
    /// <summary>
    /// Kept from Initialize so Main can reach the ISDKManager this module was given, by casting a
    /// Request's Result back to SampleModule.
    /// </summary>
    public ISDKManager Manager;

    public void Initialize(string strModuleID, int iFunctionId, string strInitialization, ISDKManager SDKManager)
    {
      Manager = SDKManager;
      Console.WriteLine("module '{0}': initialised for function {1} by {2}", strModuleID, iFunctionId, SDKManager.GetType().Name);
      // Any function id other than -1 takes the short path: only the Flow id is looked up and
      // printed, with no observers and no Modbus read.
      if (iFunctionId != -1)
      {
        Console.WriteLine("module: the channel's Flow has id {0}", Manager.GetObjectID(enumSDKAccessType.enOutput, "Flow").ID);
        return;
      }
      ISDKDDObjectID level = Manager.GetObjectID(enumSDKAccessType.enOutput, "Level");
      Console.WriteLine("module: Level has id {0}", level.ID);
      ISDKObjectObserver observer = Manager.GetObjectObserver(level);
      // Each observer is attached with the attribute's own enum value as its callback handle,
      // which is how Update tells value from unit; the handle Attach returns is what Enable
      // receives.
      foreach (enumSDKStdAttributeObserver attribute in new[] { enumSDKStdAttributeObserver.SDKOBS_VALUE, enumSDKStdAttributeObserver.SDKOBS_QNTYUNIT })
      {
        ISDKObserver attributeObserver = observer.GetStdAttributeObserver(attribute);
        attributeObserver.Enable(attributeObserver.Attach((int)attribute, this));
      }

      // Reads holding registers 0 and 1, which Main presets to 1234 and 5678.
      Request read = new Request { CommandType = (int)enumSDKModBusCommandType.SDK_MODBUS_READHOLDINGREGISTER, RegisterStart = 0, RegisterQuantity = 2 };
      ISDKCommServer comm = Manager.CreateCommunicationObject();
      // The same object goes in as request and as status holder, so the loop below sees Status
      // change on it.
      comm.AsynchronousTransaction(read, read);
      // Waits in 10 ms steps while the status is working; ReplyData and ErrorCode are read only
      // after that.
      while (read.Status == enumSDKAsyncStatus.SDK_ASYNC_STATUS_WORKING)
        Thread.Sleep(10);
      Console.WriteLine("module: Modbus read {0}: registers {1}, error code {2}", read.Status, string.Join(", ", (ushort[])read.ReplyData), read.ErrorCode);
    }

    public void Update(int hCallback, object Value)
    {
      // hCallback is the handle given to Attach, so casting it back to the observer enum tells
      // which attribute changed; anything other than the value is printed as the unit.
      Console.WriteLine("module: {0} is {1}", (enumSDKStdAttributeObserver)hCallback == enumSDKStdAttributeObserver.SDKOBS_VALUE ? "value" : "unit", Value);
    }

    /// <summary>
    /// The remaining callbacks only print, agree to destroy and disconnect, keep no persistent
    /// data, and report idle and print work as not handled.
    /// </summary>
    public void OnConnectionStatusChange(string strBusID, enumSDKConnectionState enStatus) { Console.WriteLine("module: connection {0}", enStatus); }
    public void OnLanguageIDChange(string strNewLanguageID) { Console.WriteLine("module: language {0}", strNewLanguageID); }
    public enumSDKQueryDisconnectResult QueryDestroyModule(string strModuleID) { return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk; }
    public enumSDKQueryDisconnectResult QueryDisconnect() { return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk; }
    public void Disconnect() { Console.WriteLine("module: disconnected"); }
    public object GetPersistentData() { return null; }
    public void SetPersistentData(object oData) { }
    public bool OnIdle(int iCount) { return false; }
    public bool OnPrint(ref object oPrintData, int iType) { return false; }
    public bool OnFdtPrint(ref string strXmlDocument) { return false; }
    public object GetModuleKey() { return null; }
  }

  static class Program
  {
    static int Main(string[] args)
    {
      // The data path is the first argument if one is given, else a data folder beside the
      // executable.
      string dataPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
      CWBaseDTM dtm = new CWBaseDTM(dataPath);
      // Function 300 is the one opened later through the channel's GUI connector.
      dtm.Functions.AddUserFunction("Channel", "Channel", "", 300, STATUS.FDT_S_FUNC_OFFLINE, FEATURE.FDT_FEATURE_PRIVATE_DIALOG, "Sample.Channel", "", DATASET.DS_OFFLINE);
      CWCustomBusinessObject bo = new CWCustomBusinessObject(dtm);
      // Menu and Level both go into the device data set, DS_DEVICE (1), where the DD call below
      // looks them up by name.
      bo.AddObject(DATASET.DS_DEVICE, new CWGenericDataType(1, "Menu", DATATYPES.DATATYPE_ASCIISTRING, ""));
      CWGenericDataType level = new CWGenericDataType(2, "Level", DATATYPES.DATATYPE_FLOAT, 41f);
      level.Unit = "m";
      // Level starts at 41 m within 0 to 100, so the 55.5 written later lies inside the range.
      level.Ranges = new object[] { 0f, 100f };
      bo.AddObject(DATASET.DS_DEVICE, level);
      // 16 holding and 8 input registers; the byte array is the identity the device reports.
      ModbusDevice device = new ModbusDevice(16, 8, new byte[] { 0x0E, 0x01 });
      device.HoldingRegisters[0] = 1234;
      device.HoldingRegisters[1] = 5678;
      CWBaseComm comm = new CWBaseComm(device);
      SampleChannel channel = new SampleChannel(dtm, comm, bo);

      XPCustomManager manager = new XPCustomManager();
      // The manager gets the same DTM, comm, business object and tracer as the channel, and is
      // registered with the DTM's components before the state moves to going-online.
      manager.InitializeComponent(dtm, comm, bo, dtm.Tracer);
      dtm.Components.Register(manager);
      dtm.CurrentState = FDT_STATE.FS_GOINGONLINE;
      Console.WriteLine("host: online, SDKConf.xml from {0} loaded: {1}", dataPath, manager.IsHandlingFunction(100));

      FunctionInfo functions = new FunctionInfo();
      // GetFunctions fills the FunctionInfo passed by ref; each entry is then printed.
      manager.GetFunctions(ref functions);
      foreach (FunctionInfo.FunctionEntry entry in functions.Entries)
        Console.WriteLine("host: function {0} \"{1}\" {2} {3} -> {4}", entry.FunctionId, entry.Label, entry.Status, entry.Features, entry.ProgID);

      // The module is started from its type under the id "Sample", and the same id is used to
      // request it; the Request's Result is cast back to SampleModule to get the ISDKManager it
      // received in Initialize.
      Console.WriteLine("host: start module by type: {0}", ((ICompModuleProvider2)manager).StartModule("Sample", typeof(SampleModule), "", 0));
      Request started = new Request();
      manager.RequestModule("Sample", started);
      ISDKManager moduleManager = ((SampleModule)started.Result).Manager;

      Console.WriteLine("host: DD processing writes 55.5 to Level");
      // Executes the Menu object with Level as its element and 55.5 as the value, through the
      // module's DD processing.
      moduleManager.DDProcessing.ExecuteMenuObject(moduleManager.GetObjectID(enumSDKAccessType.enOutput, "Menu"), moduleManager.GetObjectID(enumSDKAccessType.enOutput, "Level"), 55.5, null);

      Console.WriteLine("host: open channel function 300");
      // The invoke id "Invoke1" ties the init, control-created and release calls together; a new
      // SampleModule is passed as the created inner control.
      CWBASEINTERFACESLib.ICWGUIConnector connector = channel.GetGuiConnector();
      connector.OnInit("Invoke1", "300");
      connector.OnInnerControlCreated("Invoke1", new SampleModule());

      // GetRootMenus may return null, which is printed as an empty list.
      Console.WriteLine("host: label of Setup: \"{0}\", root menus: {1}", manager.GetResourceLabel("MENU", "Setup"), string.Join(", ", manager.GetRootMenus("Device") ?? new string[0]));

      dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEOFFLINE;
      dtm.LanguageId = 1031;
      // The Setup label is read again after the state and the language id have both changed.
      Console.WriteLine("host: label of Setup now \"{0}\"", manager.GetResourceLabel("MENU", "Setup"));

      // Teardown runs in this order: destroy the module, release the GUI invoke, then release the
      // manager component.
      Console.WriteLine("host: destroy module: {0}", manager.DestroyModule("Sample"));
      connector.OnPrepareToRelease("Invoke1");
      manager.ReleaseComponent();
      Console.WriteLine("host: component released");
      return 0;
    }
  }
}
