/*
 * Drives the manager's DD processing, DD information and user interaction interfaces through a
 * module started on a fresh Host. It then checks what reached the business object, the DTM, its
 * dialog and its events. Every call goes through the manager that Start handed to the module. Each
 * test builds its own Host, so no state passes between tests. The theory pairs the
 * SDK_ACCESS_OFFLINE access type with DATASET.OFFLINE and enOutput with DATASET.ONLINE.
 */
using System;
using System.IO;
using System.Linq;
using CWBaseDefinitions;
using CWGenericBase;
using SDKTYPELIBLib;
using XPComponent.CustomSDK1Manager;
using Xunit;

namespace XPComponent.Tests
{
  public class DDTests
  {
    /// <summary>
    /// The names follow the data set each access type reaches in these tests, not the enum member
    /// names: Online stands for enOutput.
    /// </summary>
    const enumSDKAccessType Offline = enumSDKAccessType.SDK_ACCESS_OFFLINE, Online = enumSDKAccessType.enOutput;

    [Fact]
    public void MenuCallsReachTheBusinessObjectWithTheirDataSet()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      // Host adds Menu and Level with the same ids to both of its data sets, so these ids match
      // Host.MenuId and Host.LevelId whichever access type is used.
      ISDKDDObjectID menu = manager.GetObjectID(Offline, "Menu"), level = manager.GetObjectID(Offline, "Level");

      manager.DDProcessing.StartMenu(menu, null);
      // Entering the element records both ids on the business object, and the menu's data set
      // follows the access type of the ids passed, here offline.
      manager.DDProcessing.EnterMenuObject(menu, level, null);
      Assert.Equal(Host.MenuId, host.BO.OpenMenu);
      Assert.Equal(Host.LevelId, host.BO.OpenMenuElement);
      Assert.Equal(DATASET.OFFLINE, host.BO.MenuDataSet);
      // Exiting the element resets only OpenMenuElement to 0. ExitMenu is then given an id fetched
      // with the online access type, and MenuDataSet switches to ONLINE with it. The data set
      // therefore tracks the latest call, not the one that opened the menu.
      manager.DDProcessing.ExitMenuObject(menu, level, null);
      Assert.Equal(0, host.BO.OpenMenuElement);
      manager.DDProcessing.ExitMenu(manager.GetObjectID(Online, "Menu"), null);
      Assert.Equal(0, host.BO.OpenMenu);
      Assert.Equal(DATASET.ONLINE, host.BO.MenuDataSet);
    }

    [Theory]
    [InlineData(enumSDKAccessType.SDK_ACCESS_OFFLINE, DATASET.OFFLINE)]
    [InlineData(enumSDKAccessType.enOutput, DATASET.ONLINE)]
    public void ExecuteMenuObjectWritesValidValuesAndShowsTheStoredOneForInvalid(enumSDKAccessType access, DATASET dataSet)
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      ISDKDDObjectID menu = manager.GetObjectID(access, "Menu"), level = manager.GetObjectID(access, "Level");
      // Records each value the level's value observer delivers. The log is cleared before the
      // refused write, so only what follows that write is counted.
      Recorder values = Recorder.Observe(manager, level, enumSDKStdAttributeObserver.SDKOBS_VALUE);
      CWGenericDataType item = host.BO.GetObject(dataSet, Host.LevelId);

      // The string "50" is accepted, stored as the float 50f and sent to the observer.
      manager.DDProcessing.ExecuteMenuObject(menu, level, "50", null);
      Assert.Equal(50f, item.Value);
      Assert.Equal(50f, values.Values.Last());
      values.Clear();

      // 150 lies outside the 0 to 100 range Host gives Level, so pre-validation fails. The stored
      // 50f stays, the observer is sent that stored value exactly once so the GUI shows it again,
      // and the failure is traced.
      manager.DDProcessing.ExecuteMenuObject(menu, level, 150, null);

      Assert.Equal(50f, item.Value);
      Assert.Equal(new object[] { 50f }, values.Values);
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("PreValidateGUIValue failed"));
    }

    [Fact]
    public void ExecuteMenuObjectOfAChannelElementGoesThroughTheChannel()
    {
      Host host = new Host();
      TestChannel channel = new TestChannel(host);
      TestModule module = new TestModule();
      // The module is started as the channel's GUI, so its manager is the SDKChannelWrapper built
      // here, and ids and writes resolve in the channel's data set.
      host.Manager.StartChannelActiveX(channel, new SDKChannelWrapper(channel, host.Manager), "Chan", 300, "C1", module);
      ISDKDDObjectID menu = module.Manager.GetObjectID(Online, "Menu"), flow = module.Manager.GetObjectID(Online, "Flow");
      Recorder values = Recorder.Observe(module.Manager, flow, enumSDKStdAttributeObserver.SDKOBS_VALUE);

      module.Manager.DDProcessing.ExecuteMenuObject(menu, flow, 30, null);
      Assert.Equal(30f, channel.DataSet[TestChannel.FlowId].Value);
      values.Clear();

      // The channel refuses 500: the flow keeps 30f and the observer gets that stored value back
      // once, as with the business object.
      module.Manager.DDProcessing.ExecuteMenuObject(menu, flow, 500, null);

      Assert.Equal(30f, channel.DataSet[TestChannel.FlowId].Value);
      Assert.Equal(new object[] { 30f }, values.Values);
    }

    [Fact]
    public void DDInformationDescribesTheDtm()
    {
      Host host = new Host();
      host.Dtm.DtmDeviceName = "Level gauge";
      host.Dtm.SystemTag = "LT-101";
      host.Dtm.Parameter.Version = "1.2.0";
      // 1040 maps to "it", and after the change below 2057 maps to "en". The identifier is read
      // from the DTM on each access, not fixed when DDInformation is fetched.
      host.Dtm.LanguageId = 1040;
      ISDKDDInformation3 info = (ISDKDDInformation3)host.Start<TestModule>("M").Manager.DDInformation;

      Assert.Equal("it", info.LanguageIdentifier);
      Assert.Equal(Host.DataPath, info.DataPath);
      // CompilationTime is the last write time of the assembly holding CWBaseDTM, formatted by
      // ToString in the current culture.
      Assert.Equal(File.GetLastWriteTime(typeof(CWBaseDTM).Assembly.Location).ToString(), info.CompilationTime);
      Assert.Equal(252, info.ManufacturerID);
      // Description, instance id and version come from DtmDeviceName, SystemTag and
      // Parameter.Version as set above.
      Assert.Equal("Level gauge", info.DtmDescription);
      Assert.Equal("LT-101", info.DtmInstanceID);
      Assert.Equal("1.2.0", info.DtmVersion);
      Assert.Equal("0.0.0.0", info.DDLVersion);
      host.Dtm.LanguageId = 2057;
      Assert.Equal("en", info.LanguageIdentifier);
    }

    [Fact]
    public void MessageBoxMapsTypesButtonsAndAnswers()
    {
      Host host = new Host();
      ISDKUserInteraction ui = (ISDKUserInteraction)host.Start<TestModule>("M").Manager;
      // Pairs each SDK message box type with the host type it must become. The loop below keeps
      // the button group at Ok, so only the type varies.
      var types = new[] {
        Tuple.Create(enumSDKMessageBoxTypes.enumSDKMessageBoxTypesInformation, MSGBOXTYPE.MT_INFORMATION),
        Tuple.Create(enumSDKMessageBoxTypes.enumSDKMessageBoxTypesWarning, MSGBOXTYPE.MT_WARNING),
        Tuple.Create(enumSDKMessageBoxTypes.enumSDKMessageBoxTypesError, MSGBOXTYPE.MT_ERROR),
        Tuple.Create(enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion, MSGBOXTYPE.MT_QUESTION) };
      // Pairs each button group with its host group; the second loop keeps the type at Question.
      var groups = new[] {
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOk, MSGBOXBTNGROUP.MBG_OK),
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOkCancel, MSGBOXBTNGROUP.MBG_OK_CANCEL),
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNo, MSGBOXBTNGROUP.MBG_YES_NO),
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNoCancel, MSGBOXBTNGROUP.MBG_YES_NO_CANCEL),
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupRetryAbortIgnore, MSGBOXBTNGROUP.MBG_RETRY_ABORT_IGNORE),
        Tuple.Create(enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupAbortRetryIgnore, MSGBOXBTNGROUP.MBG_ABORT_RETRY_IGNORE) };
      var ok = enumSDKMessageBoxButton.enumSDKMessageBoxButtonOk;

      foreach (var type in types)
      {
        ui.MessageBox("M", "text", type.Item1, enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOk, ok);
        Assert.Equal(type.Item2, host.Dtm.Dialog.LastType);
      }
      foreach (var group in groups)
      {
        ui.MessageBox("M", "text", enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion, group.Item1, ok);
        Assert.Equal(group.Item2, host.Dtm.Dialog.LastButtons);
      }
      // The host answers the default it was given: every button comes back as itself.
      foreach (enumSDKMessageBoxButton button in Enum.GetValues(typeof(enumSDKMessageBoxButton)))
        Assert.Equal(button, ui.MessageBox("M", "text", enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion, enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNo, button));
      Assert.Equal("text", host.Dtm.Dialog.LastText);
    }

    [Fact]
    public void ProgressErrorsPrivateDialogsAndInputBoxReachTheHost()
    {
      Host host = new Host();
      ISDKUserInteraction ui = (ISDKUserInteraction)host.Start<TestModule>("M").Manager;
      // Seeded with a non-null value, so the null asserted at the end proves that InputBox wrote
      // the out parameter.
      object result = "unset";

      ui.ProgressBar("M", "Reading", 40, true);
      ui.ErrorMessage("M", "Device busy");
      // The flag is set after the calls above and PrivateDialogEnabled still reports it, so the
      // manager reads it from the DTM when asked.
      host.Dtm.IsPrivateDialogEnabled = true;

      Assert.Equal("Reading", host.Dtm.Events.ProgressTitle);
      Assert.Equal(40, host.Dtm.Events.ProgressValue);
      Assert.True(host.Dtm.Events.ProgressShown);
      Assert.Equal("Device busy", host.Dtm.Events.LastErrorMessage);
      Assert.True(ui.PrivateDialogEnabled());
      // InputBox answers Undefined despite the Ok default passed, and gives null as its result.
      Assert.Equal(enumSDKMessageBoxButton.enumSDKMessageBoxButtonUndefined,
        ui.InputBox("M", "Name?", enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion, enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOkCancel, enumSDKMessageBoxButton.enumSDKMessageBoxButtonOk, "x", out result));
      Assert.Null(result);
    }
  }
}
