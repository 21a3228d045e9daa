using System;
using System.IO;
using CWBaseDefinitions;
using CWGenericBase;
using XPComponent.CustomSDK1Manager;
using Xunit;

// The host calls the manager from one thread, and the observers' handle counters are static and
// not synchronized: test classes run one after the other, as the host's calls do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XPComponent.Tests
{
  // The host's part, as a DTM sets up the manager: DTM, business object, comm module with its
  // device, the manager initialised and registered with the DTM's components.
  internal class Host
  {
    public static readonly string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

    public readonly CWBaseDTM Dtm;
    public readonly CWCustomBusinessObject BO;
    public readonly ModbusDevice Device;
    public readonly CWBaseComm Comm;
    public readonly XPCustomManager Manager = new XPCustomManager();

    // Objects of the business object: a menu and a level in both data sets, a tag offline only.
    public const int MenuId = 1, LevelId = 2, TagId = 3;

    public Host(string dataPath = null)
    {
      Dtm = new CWBaseDTM(dataPath ?? DataPath);
      BO = new CWCustomBusinessObject(Dtm);
      foreach (DATASET dataSet in new[] { DATASET.DS_OFFLINE, DATASET.DS_DEVICE })
      {
        BO.AddObject(dataSet, new CWGenericDataType(MenuId, "Menu", DATATYPES.DATATYPE_ASCIISTRING, ""));
        CWGenericDataType level = new CWGenericDataType(LevelId, "Level", DATATYPES.DATATYPE_FLOAT, dataSet == DATASET.DS_OFFLINE ? 40f : 41f);
        level.Ranges = new object[] { 0f, 100f };
        level.Unit = "m";
        BO.AddObject(dataSet, level);
      }
      BO.AddObject(DATASET.DS_OFFLINE, new CWGenericDataType(TagId, "Tag", DATATYPES.DATATYPE_ASCIISTRING, "TAG-1"));
      Device = new ModbusDevice(16, 8, new byte[] { 0x0E, 0x01, 0x42 });
      Comm = new CWBaseComm(Device);
      Manager.InitializeComponent(Dtm, Comm, BO, Dtm.Tracer);
      Dtm.Components.Register(Manager);
    }

    public Host GoOnline()
    {
      Dtm.CurrentState = FDT_STATE.FS_GOINGONLINE;
      return this;
    }

    // Starts an SDK module by type, as a module or the host does, and gives the running instance.
    public T Start<T>(string name, string init = "") where T : TestModule
    {
      Assert.True(((ICompModuleProvider2)Manager).StartModule(name, typeof(T), init, 0));
      AsyncStatus status = new AsyncStatus();
      Manager.RequestModule(name, status);
      return (T)status.Result;
    }

    // Opens a GUI function as the frame does: the host's ActiveX request, then the GUI connector.
    public TestModule OpenGui(int functionId)
    {
      string invokeId = "";
      Dtm.ActiveX.OpenActiveXRequest(functionId, ref invokeId);
      TestModule module = new TestModule();
      Dtm.Components.OnInit(invokeId, functionId.ToString());
      Dtm.Components.OnInnerControlCreated(invokeId, module);
      return module;
    }

    // A data path holding the shipped schema and the given SDKConf.xml.
    public static string DataPathWith(string sdkConf)
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.Copy(Path.Combine(DataPath, "SDKConf.xsd"), Path.Combine(dir, "SDKConf.xsd"));
      File.WriteAllText(Path.Combine(dir, "SDKConf.xml"), sdkConf);
      return dir;
    }
  }
}
