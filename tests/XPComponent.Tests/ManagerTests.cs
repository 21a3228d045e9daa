/*
 * Exercises XPCustomManager's module life cycle on a fresh Host per test. It covers starts by
 * type, as GUI functions and as channel GUIs, unique naming, RequestModule, DestroyModule and
 * ReleaseComponent, and function and prog id lookup. TestModule and BusyModule record the calls
 * they receive, and those records are what the tests assert on. Setting the DTM's CurrentState and
 * LanguageId drives the state and language notifications. GoOnline matters: a function the host
 * registers counts as handled only after the DTM enters FS_GOINGONLINE.
 */
using System;
using System.Linq;
using CWBaseDefinitions;
using CWGenericBase;
using SDKTYPELIBLib;
using XPComponent.CustomSDK1Manager;
using Xunit;

namespace XPComponent.Tests
{
  public class ManagerTests
  {
    const enumSDKQueryDisconnectResult Ok = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk;
    const enumSDKQueryDisconnectResult NotOk = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultNotOk;

    [Fact]
    public void InitializeHooksTheDtmEventsAndReleaseDisconnectsModules()
    {
      Host host = new Host();
      TestModule module = host.Start<TestModule>("Trend");

      // 1031 reaches the module as "de", and FS_PHYSICALDEVICEONLINE as PhysicalDeviceOnline,
      // through the DTM events hooked when Host initialised the manager.
      host.Dtm.LanguageId = 1031;
      host.Dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEONLINE;
      // TestModule answers Ok, so release asks once and then disconnects it.
      host.Manager.ReleaseComponent();

      Assert.Equal("de", module.Languages.Last());
      Assert.Equal(enumSDKConnectionState.enumSDKConnectionStatePhysicalDeviceOnline, module.States.Last());
      Assert.Equal(1, module.QueryDisconnectCalls);
      Assert.True(module.Disconnected);
    }

    [Fact]
    public void ReleaseGivesUpAfterTenRetriesAndDisconnects()
    {
      Host host = new Host();
      BusyModule module = host.Start<BusyModule>("Busy");

      // BusyModule answers RetryLater every time. Release asks ten times in all and then
      // disconnects the module anyway.
      host.Manager.ReleaseComponent();

      Assert.Equal(10, module.QueryDisconnectCalls);
      Assert.True(module.Disconnected);
    }

    [Fact]
    public void GetFunctionsAddsOneUserFunctionPerGuiTemplate()
    {
      Host host = new Host().GoOnline();
      FunctionInfo functions = new FunctionInfo();

      // Once online, the manager adds function 100 and function 101. Function 100 is the offline
      // parameterization with private dialog and print features and init string page=1. Function
      // 101 is device online with the private dialog feature only.
      host.Manager.GetFunctions(ref functions);

      FunctionInfo.FunctionEntry offline = functions.GetFunctionEntry(100);
      Assert.Equal("Parameterization", offline.Label);
      Assert.Equal(STATUS.FDT_S_FUNC_OFFLINE, offline.Status);
      Assert.Equal(DATASET.DS_OFFLINE, offline.DataSet);
      Assert.Equal(FEATURE.FDT_FEATURE_PRIVATE_DIALOG | FEATURE.FDT_FEATURE_PRINT_FUNC, offline.Features);
      Assert.Equal("page=1", offline.InitString);
      FunctionInfo.FunctionEntry online = functions.GetFunctionEntry(101);
      Assert.Equal(STATUS.FDT_S_FUNC_DEVICEONLINE, online.Status);
      Assert.Equal(DATASET.DS_DEVICE, online.DataSet);
      Assert.Equal(FEATURE.FDT_FEATURE_PRIVATE_DIALOG, online.Features);
      // Exactly two entries: the manager adds only its own functions to the empty FunctionInfo.
      Assert.Equal(2, functions.Entries.Count);

      // Going online a second time loads the same templates again, not twice.
      host.Dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEOFFLINE;
      host.GoOnline();
      functions = new FunctionInfo();
      host.Manager.GetFunctions(ref functions);
      Assert.Equal(2, functions.Entries.Count);
    }

    [Fact]
    public void ProgIdsComeFromTheConfigurationThenTheHostsFunctions()
    {
      Host host = new Host();
      host.Dtm.Functions.AddUserFunction("Host", "Host", "", 200, STATUS.FDT_S_FUNC_OFFLINE, FEATURE.FDT_FEATURE_PRIVATE_DIALOG, "Host.Prog", "", DATASET.DS_OFFLINE);
      // Before going online the manager does not claim 200, yet GetInnerProgID already falls back
      // to the host's entry for it.
      Assert.False(host.Manager.IsHandlingFunction(200));
      Assert.Equal("Host.Prog", host.Manager.GetInnerProgID(200));

      host.GoOnline();

      Assert.True(host.Manager.IsHandlingFunction(200));
      Assert.Equal("Host.Prog", host.Manager.GetInnerProgID(200));
      // 101 has the inner prog id SampleSDK.Diagnosis and no outer prog id or guid.
      Assert.Equal("SampleSDK.Diagnosis", host.Manager.GetInnerProgID(101));
      Assert.Null(host.Manager.GetOuterProgID(101));
      Assert.Null(host.Manager.GetOuterGuid(101));
      // A control counts as handled when it is an ISDKModule; a plain object does not.
      Assert.True(host.Manager.IsHandlingControl(new TestModule()));
      Assert.False(host.Manager.IsHandlingControl(new object()));
      // An id known neither to the manager nor to the host throws NullReferenceException instead
      // of returning null.
      Assert.Throws<NullReferenceException>(() => host.Manager.GetInnerProgID(999));
    }

    [Fact]
    public void GuiModulesGetUniqueNamesStateLanguageAndTheirInitString()
    {
      Host host = new Host().GoOnline();
      // Registers function 100 with prog id Prog and init string page=2; the modules started below
      // receive that init string.
      host.Dtm.Functions.AddUserFunction("P", "P", "", 100, STATUS.FDT_S_FUNC_OFFLINE, FEATURE.FDT_FEATURE_PRIVATE_DIALOG, "Prog", "page=2", DATASET.DS_OFFLINE);
      // FS_PHYSICALDEVICEOFFLINE reaches new modules as enumSDKConnectionStateOffline.
      host.Dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEOFFLINE;
      TestModule first = new TestModule(), second = new TestModule();

      // Each start names the module after the prog id plus a two-digit counter: Prog01, then
      // Prog02.
      Assert.True(host.Manager.StartActiveXModule("Prog", 100, "I1", first));
      Assert.True(host.Manager.StartActiveXModule("Prog", 100, "I2", second));
      // An object that is not an ISDKModule is refused with false, and the InvalidCastException is
      // only traced.
      Assert.False(host.Manager.StartActiveXModule("Prog", 100, "I3", new object()));

      Assert.Equal("Prog01", first.ModuleId);
      Assert.Equal("Prog02", second.ModuleId);
      Assert.Equal(100, second.FunctionId);
      Assert.Equal("page=2", second.InitString);
      Assert.Same(host.Manager, second.Manager);
      // A new module gets the current state and the current language once each, at start.
      Assert.Equal(new[] { enumSDKConnectionState.enumSDKConnectionStateOffline }, second.States.ToArray());
      Assert.Equal(new[] { "en" }, second.Languages);
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("InvalidCastException"));

      // Closing I1 disconnects its module and frees Prog01, which the next start takes again
      // instead of Prog03.
      Assert.True(host.Manager.CloseActiveXModule(100, "I1"));
      Assert.True(first.Disconnected);
      TestModule reused = new TestModule();
      host.Manager.StartActiveXModule("Prog", 100, "I4", reused);
      Assert.Equal("Prog01", reused.ModuleId);
    }

    [Fact]
    public void ChannelModulesGetTheChannelWrapperAsTheirManager()
    {
      Host host = new Host();
      TestChannel channel = new TestChannel(host);
      TestModule module = new TestModule();

      // Channel modules keep the prog id as their name with no counter, and they get the wrapper
      // instead of the manager.
      Assert.True(host.Manager.StartChannelActiveX(channel, new SDKChannelWrapper(channel, host.Manager), "Chan.Prog", 300, "C1", module));

      Assert.Equal("Chan.Prog", module.ModuleId);
      Assert.Equal(300, module.FunctionId);
      Assert.IsType<SDKChannelWrapper>(module.Manager);
      SDKObjectID id = (SDKObjectID)module.Manager.GetObjectID(enumSDKAccessType.enOutput, "Flow");
      Assert.Equal(TestChannel.FlowId, id.ID);
      // The wrapper knows only the channel's objects, so an unknown name gives null.
      Assert.Null(module.Manager.GetObjectID(enumSDKAccessType.enOutput, "Unknown"));

      // The channel now shows its objects through the manager.
      Recorder values = Recorder.Observe(module.Manager, id, enumSDKStdAttributeObserver.SDKOBS_VALUE);
      // Observing delivers 12.5f twice before any change. After Clear, the channel's own
      // ShowObject delivers the value once more through the manager.
      Assert.Equal(new object[] { 12.5f, 12.5f }, values.Values);
      values.Clear();
      channel.ShowObject(DATASET.ONLINE, TestChannel.FlowId);
      Assert.Equal(new object[] { 12.5f }, values.Values);

      host.Manager.CloseChannelActiveX(300, "C1");
      Assert.True(module.Disconnected);
    }

    [Fact]
    public void SdkModulesStartByTypeOnceAndByProgIdNotUnderMono()
    {
      Host host = new Host();
      TestModule module = host.Start<TestModule>("Trend", "samples=5");

      // A module started by type has an empty id and function id -1, and receives the init string
      // and the manager itself.
      Assert.Equal("", module.ModuleId);
      Assert.Equal(-1, module.FunctionId);
      Assert.Equal("samples=5", module.InitString);
      Assert.Same(host.Manager, module.Manager);
      // Starting the same name again gives back the running instance.
      Assert.Same(module, host.Start<TestModule>("Trend"));

      // Starting by prog id fails with false, and the NotImplementedException is only traced.
      Assert.False(host.Manager.StartModule("Other", "SampleSDK.Trend", "", 0));
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("NotImplementedException"));
    }

    [Fact]
    public void DestroyModuleAsksTheOtherModulesFirst()
    {
      Host host = new Host();
      TestModule trend = host.Start<TestModule>("Trend");
      BusyModule busy = host.Start<BusyModule>("Busy");

      // Destroying Trend first asks every other module. Busy refuses, so the result is NotOk and
      // Trend stays connected.
      Assert.Equal(NotOk, host.Manager.DestroyModule("Trend"));
      Assert.Equal(new[] { "Trend" }, busy.DestroyQueries);
      Assert.False(trend.Disconnected);

      // Trend agrees to Busy's destruction, so Busy is disconnected. A second destroy of the same
      // name returns NotOk.
      Assert.Equal(Ok, host.Manager.DestroyModule("Busy"));
      Assert.Equal(new[] { "Busy" }, trend.DestroyQueries);
      Assert.True(busy.Disconnected);
      Assert.Equal(NotOk, host.Manager.DestroyModule("Busy"));
    }

    [Fact]
    public void DestroyingAGuiModuleClosesItThroughTheHost()
    {
      Host host = new Host().GoOnline();
      // OpenGui goes through the host's ActiveX request, and the module is named after function
      // 100's prog id with counter 01.
      TestModule gui = host.OpenGui(100);
      Assert.Equal("SampleSDK.Parameterization01", gui.ModuleId);
      Assert.Single(host.Dtm.ActiveX.OpenRequests);

      // Destroying the GUI module closes it through the host and removes its open request.
      Assert.Equal(Ok, host.Manager.DestroyModule("SampleSDK.Parameterization01"));

      Assert.Empty(host.Dtm.ActiveX.OpenRequests);
    }

    [Fact]
    public void RequestModuleOpensGuisGivesStartedModulesAndStartsConfiguredOnes()
    {
      Host host = new Host().GoOnline();
      TestModule trend = host.Start<TestModule>("Running");
      AsyncStatus gui = new AsyncStatus(), started = new AsyncStatus(), configured = new AsyncStatus(), unknown = new AsyncStatus();

      // Diagnosis is a GUI function: the manager raises an ActiveX open request for 101 and leaves
      // Result null.
      host.Manager.RequestModule("Diagnosis", gui);
      host.Manager.RequestModule("Running", started);
      // Trend is known but not running. The manager tries to start it by prog id, which fails, so
      // the status is set to error.
      host.Manager.RequestModule("Trend", configured);
      // An unknown id leaves the status object at its defaults.
      host.Manager.RequestModule("Unknown", unknown);

      Assert.Equal(101, host.Dtm.ActiveX.OpenRequests.Values.Single());
      Assert.Null(gui.Result);
      Assert.Same(trend, started.Result);
      Assert.Equal(enumSDKAsyncStatus.enumSDKAsyncStatusSuccess, started.Status);
      Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR, configured.Status);
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("NotImplementedException"));
      Assert.Null(unknown.Result);
      Assert.Equal(default(enumSDKAsyncStatus), unknown.Status);

      // With no configuration loaded an unknown id leaves the status object untouched too.
      AsyncStatus unconfigured = new AsyncStatus();
      new Host().Manager.RequestModule("Unknown", unconfigured);
      Assert.Null(unconfigured.Result);
      Assert.Equal(default(enumSDKAsyncStatus), unconfigured.Status);
    }

    [Fact]
    public void StateAndLanguageReachEveryStartedModule()
    {
      Host host = new Host().GoOnline();
      TestModule gui = host.OpenGui(100);
      TestModule sdk = host.Start<TestModule>("Trend");
      // Clearing drops the notifications sent at start, leaving only those caused by the changes
      // below.
      gui.States.Clear();
      sdk.States.Clear();

      // Four state changes give three notifications. The FS_ONLINE that follows
      // FS_PHYSICALDEVICEOFFLINE sends nothing, while the last FS_ONLINE, after
      // FS_PHYSICALDEVICEONLINE, sends Online.
      host.Dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEOFFLINE;
      host.Dtm.CurrentState = FDT_STATE.FS_ONLINE;
      host.Dtm.CurrentState = FDT_STATE.FS_PHYSICALDEVICEONLINE;
      host.Dtm.CurrentState = FDT_STATE.FS_ONLINE;
      host.Dtm.LanguageId = 1036;

      enumSDKConnectionState[] expected = {
        enumSDKConnectionState.enumSDKConnectionStateOffline,
        enumSDKConnectionState.enumSDKConnectionStatePhysicalDeviceOnline,
        enumSDKConnectionState.enumSDKConnectionStateOnline };
      Assert.Equal(expected, gui.States.ToArray());
      Assert.Equal(expected, sdk.States.ToArray());
      // 1036 arrives as "fr" at both the GUI module and the SDK module.
      Assert.Equal("fr", gui.Languages.Last());
      Assert.Equal("fr", sdk.Languages.Last());
    }
  }
}
