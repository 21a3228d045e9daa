/*
 * Tests the channel's GUI connector and the CSDKChannelProxy that it places between an SDK module
 * and the host's manager. The frame's call order is replayed on the connector: OnInit with a GUI
 * id and function id, GetInnerControlGUID, OnInnerControlCreated with the module, then
 * SetGuiInformer, OnError and OnPrepareToRelease. After each call the tests check what reached the
 * module, the DTM's components and its tracer. Other tests check that two channels on one host
 * keep their observers apart and that the proxy forwards calls both ways. They also check what the
 * connector and proxy give when the DTM's components or the inner module are missing.
 */
using System.Linq;
using CWBASEINTERFACESLib;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;
using XPComponent.CustomSDK1Manager;
using Xunit;

namespace XPComponent.Tests
{
  public class ChannelTests
  {
    /// <summary>
    /// Has no members of its own; the tests only check that this same instance ends up stored under
    /// its GUI id.
    /// </summary>
    class Informer : ICWGUIInformer
    {
    }

    /// <summary>
    /// Builds an online host whose function list holds function 300, which the connector calls
    /// below pass as the string "300". Its prog id "Chan.Prog" and init string "mode=1" are what
    /// GetInnerControlGUID and the module are expected to receive.
    /// </summary>
    static Host HostWithChannelFunction()
    {
      Host host = new Host().GoOnline();
      host.Dtm.Functions.AddUserFunction("Channel", "Channel", "", 300, STATUS.FDT_S_FUNC_OFFLINE, FEATURE.FDT_FEATURE_PRIVATE_DIALOG, "Chan.Prog", "mode=1", DATASET.DS_OFFLINE);
      return host;
    }

    [Fact]
    public void TheChannelsGuiConnectorWrapsSdkModulesAndHandsThemToTheManager()
    {
      Host host = HostWithChannelFunction();
      TestChannel channel = new TestChannel(host);
      ICWGUIConnector2 connector = (ICWGUIConnector2)channel.GetGuiConnector();
      TestModule module = new TestModule();
      Informer informer = new Informer();

      Assert.True(connector.OnInit("G1", "300"));
      Assert.Equal("Chan.Prog", connector.GetInnerControlGUID("G1", "300"));
      // Handing over the module wires it up: the test expects its manager to be a CSDKChannelProxy
      // and its module id to be the function's prog id followed by "01".
      connector.OnInnerControlCreated("G1", module);
      connector.SetGuiInformer("G1", informer);
      connector.OnError("G1", "frame error");

      Assert.IsType<CSDKChannelProxy>(module.Manager);
      Assert.Equal("Chan.Prog01", module.ModuleId);
      Assert.Equal("mode=1", module.InitString);
      Assert.Same(informer, host.Dtm.Components.Informers["G1"]);
      // OnError is expected to be traced with the GUI id in front of the frame's text.
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("G1: frame error"));

      // Preparing the release is expected to disconnect the inner module.
      Assert.True(connector.OnPrepareToRelease("G1"));
      Assert.True(module.Disconnected);

      ISDKModule proxy = (ISDKModule)module.Manager;
      Assert.Equal("key", proxy.GetModuleKey());
      // Once the channel is disposed, the proxy is expected no longer to reach the module, so the
      // key that was "key" becomes null.
      channel.Dispose();
      Assert.True(channel.Disposed);
      Assert.Null(proxy.GetModuleKey());
    }

    [Fact]
    public void WithoutComponentsEachConnectorCallIsTracedAndGivesItsDefault()
    {
      Host host = HostWithChannelFunction();
      // With the DTM's components set to null, each of the six connector calls below is expected
      // to trace "Invalid GUIConector" once and return false, an empty string or nothing; that is
      // where the count of 6 comes from.
      host.Dtm.Components = null;
      ICWGUIConnector2 connector = (ICWGUIConnector2)new TestChannel(host).GetGuiConnector();
      TestModule module = new TestModule();

      Assert.False(connector.OnInit("G1", "300"));
      Assert.Equal("", connector.GetInnerControlGUID("G1", "300"));
      connector.OnInnerControlCreated("G1", module);
      Assert.False(connector.OnPrepareToRelease("G1"));
      connector.OnError("G1", "frame error");
      connector.SetGuiInformer("G1", new Informer());

      // No proxy was wired, so the module never gets a manager.
      Assert.Null(module.Manager);
      Assert.Equal(6, host.Dtm.Tracer.Lines.Count(line => line.Contains("Invalid GUIConector")));
    }

    // Each channel opened through its own GUI connector gets the manager.
    [Fact]
    public void AChannelOpenedThroughItsGuiConnectorShowsItsObjectToItsOwnObserversOnly()
    {
      Host host = HostWithChannelFunction();
      TestChannel[] channels = { new TestChannel(host), new TestChannel(host) };
      TestModule[] modules = { new TestModule(), new TestModule() };
      Recorder[] values = new Recorder[2];
      // Each channel gets its own GUI id (G0, G1) and its own module, and each module's manager
      // gets a value observer on its own Flow object.
      for (int i = 0; i < 2; i++)
      {
        ICWGUIConnector connector = channels[i].GetGuiConnector();
        connector.OnInit("G" + i, "300");
        connector.OnInnerControlCreated("G" + i, modules[i]);
        values[i] = Recorder.Observe(modules[i].Manager, modules[i].Manager.GetObjectID(enumSDKAccessType.enOutput, "Flow"), enumSDKStdAttributeObserver.SDKOBS_VALUE);
      }

      // Channel 1's recorder is cleared before the write, so any value it holds afterwards would
      // have come from channel 0.
      values[1].Clear();
      Assert.True(channels[0].WriteValue(DATASET.ONLINE, TestChannel.FlowId, 20f));
      Assert.Equal(20f, values[0].Values.Last());
      values[0].Clear();

      ISDKManager manager = modules[0].Manager;
      // Executing the Flow menu object with 500 through channel 0 is expected to report 20 again
      // to channel 0's observer and nothing to channel 1's.
      manager.DDProcessing.ExecuteMenuObject(manager.GetObjectID(enumSDKAccessType.enOutput, "Menu"), manager.GetObjectID(enumSDKAccessType.enOutput, "Flow"), 500, null);

      Assert.Equal(new object[] { 20f }, values[0].Values);
      Assert.Empty(values[1].Values);
    }

    [Fact]
    public void TheProxyPassesModuleCallsInwardAndManagerCallsToTheHost()
    {
      Host host = HostWithChannelFunction();
      TestChannel channel = new TestChannel(host);
      TestModule module = new TestModule();
      CSDKChannelProxy proxy = new CSDKChannelProxy(host.Dtm, module, channel);
      // The proxy is built directly here and handed to the host's manager as the ActiveX control
      // for function 300 with invoke id G1, without a GUI connector.
      host.Manager.StartActiveXModule("Chan.Prog", 300, "G1", proxy);

      proxy.OnLanguageIDChange("de");
      proxy.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);
      Assert.Equal("de", module.Languages.Last());
      Assert.Equal(enumSDKConnectionState.enumSDKConnectionStateOnline, module.States.Last());
      // The persistent data carries the module id Chan.Prog01 that the start gave the inner
      // module, which shows the call was forwarded to it.
      Assert.Equal("data of Chan.Prog01", proxy.GetPersistentData());
      Assert.True(proxy.OnIdle(1));
      Assert.Equal(enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk, proxy.QueryDestroyModule("X"));
      Assert.Equal(new[] { "X" }, module.DestroyQueries);

      ISDKManager manager = module.Manager;
      // On the manager side the proxy serves as DDProcessing itself, while DDInformation is the
      // host manager's own object.
      Assert.Same(proxy, manager.DDProcessing);
      Assert.Same(host.Manager.DDInformation, manager.DDInformation);
      Assert.IsType<SDKCommServer>(manager.CreateCommunicationObject());
      manager.DDProcessing.StartMenu(manager.GetObjectID(enumSDKAccessType.enOutput, "Menu"), null);
      Assert.Equal(Host.MenuId, host.BO.OpenMenu);
      // The host's dialog answers with the default button, so Yes comes from the default passed
      // in; the text is expected to reach the DTM's dialog.
      Assert.Equal(enumSDKMessageBoxButton.enumSDKMessageBoxButtonYes, ((ISDKUserInteraction)manager).MessageBox("M", "Sure?",
        enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion, enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNo, enumSDKMessageBoxButton.enumSDKMessageBoxButtonYes));
      Assert.Equal("Sure?", host.Dtm.Dialog.LastText);

      // A name the host doesn't know is looked up on the channel, and its object reads the channel.
      ISDKDDObjectID flow = manager.GetObjectID(enumSDKAccessType.enOutput, "Flow");
      Assert.Equal(TestChannel.FlowId, flow.ID);
      // 12.5 is the value the channel is expected to give for Flow.
      Assert.Equal(12.5f, Recorder.Observe(manager, flow, enumSDKStdAttributeObserver.SDKOBS_VALUE).Values.Last());
      Assert.Null(manager.GetObjectID(enumSDKAccessType.enOutput, "Unknown"));
    }

    [Fact]
    public void WithoutAnInnerModuleTheProxyGivesDefaults()
    {
      // The host stays offline here, and the proxy has no inner module.
      Host host = new Host();
      CSDKChannelProxy proxy = new CSDKChannelProxy(host.Dtm, null, new TestChannel(host));
      object printData = null;
      string document = "";

      proxy.Initialize("P", 1, "", host.Manager);

      Assert.Null(proxy.GetModuleKey());
      Assert.Null(proxy.GetPersistentData());
      Assert.False(proxy.OnIdle(1));
      Assert.False(proxy.OnPrint(ref printData, 0));
      Assert.False(proxy.OnFdtPrint(ref document));
      // Cast 0 is enumSDKQueryDisconnectResultOk, the first member of that enum.
      Assert.Equal((enumSDKQueryDisconnectResult)0, proxy.QueryDisconnect());
      // PrivateDialogEnabled is expected to follow the DTM's IsPrivateDialogEnabled flag, since
      // there is no module to ask.
      Assert.False(proxy.PrivateDialogEnabled());
      host.Dtm.IsPrivateDialogEnabled = true;
      Assert.True(proxy.PrivateDialogEnabled());
    }
  }
}
