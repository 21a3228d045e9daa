using System;
using System.IO;
using CWBaseDefinitions;
using CWGenericBase;
using XPComponent.CustomSDK1Manager;
using Xunit;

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

    public Host(string dataPath = null)
    {
      Dtm = new CWBaseDTM(dataPath ?? DataPath);
      BO = new CWCustomBusinessObject(Dtm);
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
