/*
 * Checks how the manager hands business object and channel values to module callbacks through
 * object, attribute and callback observers. A test gets an object id, asks the manager for the
 * object's observer and one attribute observer, and attaches a Recorder. It then watches which
 * values the Recorder logs as the data objects change. Whether the business object still observes
 * a value shows when that chain is torn down. Values are scaled and trimmed on the way out, and a
 * callback may detach inside an update without breaking the delivery in progress.
 */
using System;
using System.Globalization;
using System.Linq;
using CWBaseDefinitions;
using CWGenericBase;
using SDKTYPELIBLib;
using XPComponent.CustomSDK1Manager;
using Xunit;

namespace XPComponent.Tests
{
  public class ObserverTests
  {
    [Fact]
    public void GetObjectIdFindsObjectsOfTheBusinessObjectAndOfAChannel()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;

      // DTM2FDT access finds Tag, which Host adds only to the offline data set, and the id keeps
      // the access mode it was asked with.
      ISDKDDObjectID tag = manager.GetObjectID(enumSDKAccessType.enumSDKAccessTypeDTM2FDT, "Tag");
      Assert.Equal(Host.TagId, tag.ID);
      Assert.Equal(enumSDKAccessType.enumSDKAccessTypeDTM2FDT, tag.AccessMode);
      Assert.Equal(Host.LevelId, manager.GetObjectID(enumSDKAccessType.enOutput, "Level").ID);
      // With enOutput the lookup misses Tag, returns null and traces the failure.
      Assert.Null(manager.GetObjectID(enumSDKAccessType.enOutput, "Tag"));
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("GetObjectID: Failed to find Tag"));

      TestChannel channel = new TestChannel(host);
      // The overload taking a channel searches only that channel's objects, so Level is not found
      // there.
      ISDKDDObjectID flow = host.Manager.GetObjectID(channel, enumSDKAccessType.enOutput, "Flow");
      Assert.Equal(TestChannel.FlowId, flow.ID);
      // Observing through the module's manager delivers the flow's 12.5f twice on attach.
      Assert.Equal(new object[] { 12.5f, 12.5f }, Recorder.Observe(manager, flow, enumSDKStdAttributeObserver.SDKOBS_VALUE).Values);
      Assert.Null(host.Manager.GetObjectID(channel, enumSDKAccessType.enOutput, "Level"));
    }

    [Fact]
    public void ValueChangesReachEnabledCallbacksUntilTheLastIsDisabled()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      CWGenericDataType level = host.BO.GetObject(DATASET.DS_DEVICE, Host.LevelId);

      Recorder values = Recorder.Observe(manager, manager.GetObjectID(enumSDKAccessType.enOutput, "Level"), enumSDKStdAttributeObserver.SDKOBS_VALUE);
      // 41f is Level's value in Host's device data set, so enOutput reads that set; attaching
      // delivers the current value at once.
      Assert.Equal(41f, values.Values.Last());
      Assert.True(host.BO.IsObservingValue(DATASET.DS_DEVICE, Host.LevelId));
      level.Value = 55f;
      Assert.Equal(55f, values.Values.Last());

      // a callback detached while enabled no longer counts as enabled
      Recorder other = new Recorder().Attach(values.Observer);
      other.Observer.Detach(other.Handle);
      // Disabling the only enabled callback stops the updates, and the business object stops
      // observing Level.
      values.Observer.Disable(values.Handle);
      int count = values.Values.Length;
      level.Value = 60f;
      Assert.Equal(count, values.Values.Length);
      Assert.False(host.BO.IsObservingValue(DATASET.DS_DEVICE, Host.LevelId));
    }

    [Theory]
    [InlineData(DATATYPES.DATATYPE_BYTE, (byte)10, "5.0", typeof(decimal))]
    [InlineData(DATATYPES.DATATYPE_UINT, (ushort)300, "150.0", typeof(decimal))]
    [InlineData(DATATYPES.VT_UNSIGNED32, 3000000000u, "1500000000.0", typeof(decimal))]
    [InlineData(DATATYPES.DATATYPE_SHORT, (short)-20, "-10.0", typeof(decimal))]
    [InlineData(DATATYPES.DATATYPE_FLOAT, 2.5f, "1.25", typeof(float))]
    [InlineData(DATATYPES.DATATYPE_ASCIISTRING, "ab**", "ab", typeof(string))]
    public void ValuesAndRangesAreScaledAndStringsTrimmed(DATATYPES type, object raw, string expected, Type expectedType)
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      CWGenericDataType item = new CWGenericDataType(50, "Item", type, raw);
      if (type == DATATYPES.DATATYPE_ASCIISTRING)
      {
        // Strings are padded to four characters with '*' and come back with the padding trimmed:
        // "ab**" becomes "ab".
        item.PaddingSize = 4;
        item.PaddingChar = '*';
      }
      else
        item.ScalingFactor = 0.5;
      // Both range ends equal the raw value, so the scaled upper range must equal the scaled
      // value. String ranges come back unscaled and untrimmed.
      item.Ranges = new object[] { raw, raw };
      host.BO.AddObject(DATASET.DS_DEVICE, item);
      ISDKDDObjectID id = manager.GetObjectID(enumSDKAccessType.enOutput, "Item");

      object value = Recorder.Observe(manager, id, enumSDKStdAttributeObserver.SDKOBS_VALUE).Values.Last();
      object[] ranges = (object[])Recorder.Observe(manager, id, enumSDKStdAttributeObserver.SDKOBS_RANGES).Values.Last();

      Assert.IsType(expectedType, value);
      Assert.Equal(expected, Convert.ToString(value, CultureInfo.InvariantCulture));
      if (type == DATATYPES.DATATYPE_ASCIISTRING)
        Assert.Equal(raw, ranges[1]);
      else
        Assert.Equal(value, ranges[1]);
    }

    [Fact]
    public void EachAttributeObserverDeliversItsAttribute()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      ISDKDDObjectID id = manager.GetObjectID(enumSDKAccessType.enOutput, "Level");
      // Each attribute gets its own recorder, all on the same Level object.
      Func<enumSDKStdAttributeObserver, Recorder> observe = attribute => Recorder.Observe(manager, id, attribute);
      Recorder unit = observe(enumSDKStdAttributeObserver.SDKOBS_QNTYUNIT), status = observe(enumSDKStdAttributeObserver.SDKOBS_STATUS),
        validity = observe(enumSDKStdAttributeObserver.SDKOBS_VALIDITY), handling = observe(enumSDKStdAttributeObserver.SDKOBS_HANDLING),
        ranges = observe(enumSDKStdAttributeObserver.SDKOBS_RANGES), enums = observe(enumSDKStdAttributeObserver.SDKOBS_VALIDENUMITEMS),
        icon = observe(enumSDKStdAttributeObserver.SDKOBS_ICON), available = observe(enumSDKStdAttributeObserver.SDKOBS_AVAILABLE),
        custom = observe(enumSDKStdAttributeObserver.SDKOBS_CUSTOM01), menu = observe(enumSDKStdAttributeObserver.SDKOBS_MENUITEMS);
      Assert.Equal("m", unit.Values.Last());
      Assert.Equal(new object[] { 0f, 100f }, (object[])ranges.Values.Last());
      // No standard observer exists for orientation, so the manager returns null.
      Assert.Null(manager.GetObjectObserver(id).GetStdAttributeObserver(enumSDKStdAttributeObserver.SDKOBS_ORIENTATION));

      CWGenericDataType level = host.BO.GetObject(DATASET.DS_DEVICE, Host.LevelId);
      // Each change below reaches only its own attribute's recorder.
      level.Unit = "cm";
      level.Status = OBJECT_STATUS.OS_ERROR;
      level.Validity = false;
      level.Handling = HANDLING.HNDL_READ;
      level.Ranges = new object[] { 1f, 2f };
      level.ValidEnums = new[] { 4, 5 };
      level.IconIndex = 3;
      level.Available = false;

      Assert.Equal("cm", unit.Values.Last());
      Assert.Equal(OBJECT_STATUS.OS_ERROR, status.Values.Last());
      Assert.Equal(false, validity.Values.Last());
      Assert.Equal(HANDLING.HNDL_READ, handling.Values.Last());
      Assert.Equal(new object[] { 1f, 2f }, (object[])ranges.Values.Last());
      Assert.Equal(new[] { 4, 5 }, (int[])enums.Values.Last());
      Assert.Equal(3, icon.Values.Last());
      // Setting Available to false shows up on custom01 as false. The available observer only ever
      // delivers true, and the menu items observer delivers nothing.
      Assert.Equal(false, custom.Values.Last());
      Assert.All(available.Values, value => Assert.Equal(true, value));
      Assert.Empty(menu.Values);
    }

    // A module's callback that detaches itself when it sees the given value.
    class DetachingRecorder : Recorder
    {
      /// <summary>
      /// The value that makes the recorder leave. It is compared with Equals, so the boxed type
      /// must match too: 99f, not 99.
      /// </summary>
      public object LeaveOn = 99f;

      /// <summary>
      /// Records first, so the value that triggers the detach is still logged.
      /// </summary>
      public override void Update(int hCallback, object Value)
      {
        base.Update(hCallback, Value);
        if (Equals(Value, LeaveOn))
          Observer.Detach(Handle);
      }
    }

    [Fact]
    public void ACallbackThatDetachesDuringAnUpdateIsRemovedAfterIt()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      ISDKObserver observer = manager.GetObjectObserver(manager.GetObjectID(enumSDKAccessType.enOutput, "Level")).GetStdAttributeObserver(enumSDKStdAttributeObserver.SDKOBS_VALUE);
      // Three callbacks share one value observer: leaving goes on 99f, staying never goes, and
      // last goes on 80f.
      Recorder leaving = new DetachingRecorder().Attach(observer), staying = new Recorder().Attach(observer);
      Recorder last = new DetachingRecorder { LeaveOn = 80f }.Attach(observer);
      CWGenericDataType level = host.BO.GetObject(DATASET.DS_DEVICE, Host.LevelId);

      // On 99f, leaving logs the value and detaches during the update while the others still
      // receive it; 70f then reaches only staying and last.
      level.Value = 99f;
      level.Value = 70f;

      Assert.Equal(99f, leaving.Values.Last());
      Assert.Equal(new object[] { 99f, 70f }, staying.Values.Skip(staying.Values.Length - 2));
      observer.Detach(staying.Handle);
      // Last is still attached, so the business object keeps observing.
      Assert.True(host.BO.IsObservingValue(DATASET.DS_DEVICE, Host.LevelId));
      // the last callback leaves inside an update: the data object stops calling the observer
      level.Value = 80f;
      Assert.Equal(80f, last.Values.Last());
      Assert.Null(level.ValueGUIDelegates);
      Assert.False(host.BO.IsObservingValue(DATASET.DS_DEVICE, Host.LevelId));
    }

    [Fact]
    public void ACallbackThatDetachesDuringShowObjectIsRemovedAfterIt()
    {
      Host host = new Host();
      ISDKManager manager = host.Start<TestModule>("M").Manager;
      ISDKDDObjectID id = manager.GetObjectID(enumSDKAccessType.enOutput, "Level");
      ISDKObjectObserver objectObserver = manager.GetObjectObserver(id);
      Recorder values = Recorder.Observe(manager, id, enumSDKStdAttributeObserver.SDKOBS_VALUE);
      // custom01 sends its first update through ShowObject as the callback is enabled
      new DetachingRecorder { LeaveOn = true }.Attach(objectObserver.GetStdAttributeObserver(enumSDKStdAttributeObserver.SDKOBS_CUSTOM01));
      DetachingRecorder available = new DetachingRecorder();
      available.Attach(objectObserver.GetStdAttributeObserver(enumSDKStdAttributeObserver.SDKOBS_AVAILABLE));
      // LeaveOn is set only after Attach, so nothing sent while attaching makes this recorder
      // leave.
      available.LeaveOn = true;

      // ShowObject pushes Level's attributes to the callbacks still attached, and the available
      // recorder receives true and detaches inside it.
      host.Manager.ShowObject(enumSDKAccessType.enOutput, host.BO.GetObject(DATASET.DS_DEVICE, Host.LevelId));
      // Detaching the value recorder leaves the object observer with no callbacks.
      values.Observer.Detach(values.Handle);

      // with no callback left the object observer has left the manager, which builds a new one
      Assert.NotSame(objectObserver, manager.GetObjectObserver(id));
    }
  }
}
