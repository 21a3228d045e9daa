using System.Collections.Generic;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;

namespace XPComponent.Tests
{
  // A module's observer callback: attaches to one attribute observer and records the updates.
  public class Recorder : ISDKObserverCallback
  {
    private readonly List<object> _Values = new List<object>();
    public ISDKObserver Observer;
    public int Handle;

    public virtual void Update(int hCallback, object Value)
    {
      lock (_Values) _Values.Add(Value);
    }

    public object[] Values
    {
      get { lock (_Values) return _Values.ToArray(); }
    }

    public void Clear()
    {
      lock (_Values) _Values.Clear();
    }

    // Attaches this callback to the observer and enables it.
    public Recorder Attach(ISDKObserver observer)
    {
      Observer = observer;
      Handle = observer.Attach(0, this);
      observer.Enable(Handle);
      return this;
    }

    public static Recorder Observe(ISDKManager manager, ISDKDDObjectID id, enumSDKStdAttributeObserver attribute)
    {
      return new Recorder().Attach(manager.GetObjectObserver(id).GetStdAttributeObserver(attribute));
    }
  }

  // A device's channel, as its DTM writes one: a menu and a flow of its own.
  public class TestChannel : XPCustomGUIChannel
  {
    public const int FlowId = 7, MenuId = 8;

    internal TestChannel(Host host)
      : base("Channel", host.Dtm, host.Comm, host.BO, false)
    {
      CWGenericDataType flow = new CWGenericDataType(FlowId, "Flow", DATATYPES.DATATYPE_FLOAT, 12.5f);
      flow.Ranges = new object[] { 0f, 100f };
      DataSet.Add(flow);
      DataSet.Add(new CWGenericDataType(MenuId, "Menu", DATATYPES.DATATYPE_ASCIISTRING, ""));
    }
  }
}
