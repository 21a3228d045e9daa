// Stand-in for the DTM framework's data model (CWGenericBase): data objects with their attribute
// delegates, data sets, the business object and the channel base classes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CWBASEINTERFACESLib;
using CWBaseDefinitions;

namespace CWGenericBase
{
  public delegate void ValueChanged(object newValue);
  public delegate void UnitChanged(string newValue);
  public delegate void StatusChanged(OBJECT_STATUS newValue);
  public delegate void ValidityChanged(bool newValue);
  public delegate void RangeChanged(object[] newValue);
  public delegate void ValidEnumsChanged(int[] newValue);
  public delegate void HandlingChanged(HANDLING newValue);
  public delegate void IconChanged(int newValue);
  public delegate void AvailableChanged(bool newValue);

  // A device variable. Setting an attribute calls the delegates registered for it.
  public class CWGenericDataType
  {
    private object _Value;
    private string _Unit = "";
    private OBJECT_STATUS _Status = OBJECT_STATUS.OS_NOT_SET;
    private bool _Validity = true;
    private object[] _Ranges;
    private int[] _ValidEnums;
    private HANDLING _Handling = HANDLING.HNDL_READWRITE;
    private int _IconIndex;
    private bool _Available = true;

    private UnitChanged _UnitDelegates;
    private StatusChanged _StatusDelegates;
    private ValidityChanged _ValidityDelegates;
    private RangeChanged _RangeDelegates;
    private ValidEnumsChanged _ValidEnumsDelegates;
    private HandlingChanged _HandlingDelegates;
    private IconChanged _IconDelegates;
    private AvailableChanged _AvailableDelegates;

    public ValueChanged ValueGUIDelegates;

    public CWGenericDataType(int ID, string Name, DATATYPES DataType, object Value)
    {
      this.ID = ID;
      this.Name = Name;
      this.DataType = DataType;
      _Value = Value;
    }

    public int ID { get; private set; }
    public string Name { get; private set; }
    public DATATYPES DataType { get; private set; }
    public object ScalingFactor { get; set; }
    public int PaddingSize { get; set; }
    public char PaddingChar { get; set; }

    // A value type is handed out as a copy, as a typed store boxes it on each read.
    public object Value
    {
      get { return RuntimeHelpers.GetObjectValue(_Value); }
      set { _Value = value; if (ValueGUIDelegates != null) ValueGUIDelegates(value); }
    }

    public string Unit
    {
      get { return _Unit; }
      set { _Unit = value; if (_UnitDelegates != null) _UnitDelegates(value); }
    }

    public OBJECT_STATUS Status
    {
      get { return _Status; }
      set { _Status = value; if (_StatusDelegates != null) _StatusDelegates(value); }
    }

    public bool Validity
    {
      get { return _Validity; }
      set { _Validity = value; if (_ValidityDelegates != null) _ValidityDelegates(value); }
    }

    // {min, max}
    public object[] Ranges
    {
      get { return _Ranges; }
      set { _Ranges = value; if (_RangeDelegates != null) _RangeDelegates(value); }
    }

    public int[] ValidEnums
    {
      get { return _ValidEnums; }
      set { _ValidEnums = value; if (_ValidEnumsDelegates != null) _ValidEnumsDelegates(value); }
    }

    public HANDLING Handling
    {
      get { return _Handling; }
      set { _Handling = value; if (_HandlingDelegates != null) _HandlingDelegates(value); }
    }

    public int IconIndex
    {
      get { return _IconIndex; }
      set { _IconIndex = value; if (_IconDelegates != null) _IconDelegates(value); }
    }

    public bool Available
    {
      get { return _Available; }
      set { _Available = value; if (_AvailableDelegates != null) _AvailableDelegates(value); }
    }

    public void AddUnitDelegate(UnitChanged d) { _UnitDelegates += d; }
    public void RemoveUnitDelegate(UnitChanged d) { _UnitDelegates -= d; }
    public void AddStatusDelegate(StatusChanged d) { _StatusDelegates += d; }
    public void RemoveStatusDelegate(StatusChanged d) { _StatusDelegates -= d; }
    public void AddValidityDelegate(ValidityChanged d) { _ValidityDelegates += d; }
    public void RemoveValidityDelegate(ValidityChanged d) { _ValidityDelegates -= d; }
    public void AddRangeDelegate(RangeChanged d) { _RangeDelegates += d; }
    public void RemoveRangeDelegate(RangeChanged d) { _RangeDelegates -= d; }
    public void AddValidEnumsDelegate(ValidEnumsChanged d) { _ValidEnumsDelegates += d; }
    public void RemoveValidEnumsDelegate(ValidEnumsChanged d) { _ValidEnumsDelegates -= d; }
    public void AddHandlingDelegate(HandlingChanged d) { _HandlingDelegates += d; }
    public void RemoveHandlingDelegate(HandlingChanged d) { _HandlingDelegates -= d; }
    public void AddIconDelegate(IconChanged d) { _IconDelegates += d; }
    public void RemoveIconDelegate(IconChanged d) { _IconDelegates -= d; }
    public void AddAvailableDelegate(AvailableChanged d) { _AvailableDelegates += d; }
    public void RemoveAvailableDelegate(AvailableChanged d) { _AvailableDelegates -= d; }

    // False when the value can't be read as this object's type or lies outside its ranges;
    // else the value is converted to the object's type.
    internal bool PreValidate(ref object newValue)
    {
      object converted;
      try
      {
        switch (DataType)
        {
          case DATATYPES.DATATYPE_BYTE: converted = Convert.ToByte(newValue); break;
          case DATATYPES.DATATYPE_UINT: converted = Convert.ToUInt16(newValue); break;
          case DATATYPES.DATATYPE_INT: converted = Convert.ToInt32(newValue); break;
          case DATATYPES.DATATYPE_SHORT: converted = Convert.ToInt16(newValue); break;
          case DATATYPES.DATATYPE_FLOAT: converted = Convert.ToSingle(newValue); break;
          default: converted = Convert.ToString(newValue); break;
        }
      }
      catch (FormatException) { return false; }
      catch (OverflowException) { return false; }
      catch (InvalidCastException) { return false; }

      if (_Ranges != null && _Ranges.Length == 2 && DataType != DATATYPES.DATATYPE_ASCIISTRING)
      {
        double d = Convert.ToDouble(converted);
        if (d < Convert.ToDouble(_Ranges[0]) || d > Convert.ToDouble(_Ranges[1]))
          return false;
      }
      newValue = converted;
      return true;
    }
  }

  // Data objects keyed by their id.
  public class CWDataSet : KeyedCollection<int, CWGenericDataType>
  {
    protected override int GetKeyForItem(CWGenericDataType item)
    {
      return item.ID;
    }

    public int GetIdByName(string Name)
    {
      foreach (CWGenericDataType item in this)
        if (item.Name == Name)
          return item.ID;
      return 0;
    }

    public CWGenericDataType Find(int ID)
    {
      return Contains(ID) ? this[ID] : null;
    }
  }

  public abstract class CWBaseBusinessObject
  {
    protected CWBaseBusinessObject(CWBaseDTM DTMModule)
    {
      this.DTMModule = DTMModule;
    }

    public CWBaseDTM DTMModule { get; private set; }
    public CWTracer Tracer { get { return DTMModule.Tracer; } }
    public string DtmDataPath { get { return DTMModule.DtmDataPath; } }

    public abstract int GetIdByName(DATASET DataSet, string Name);
    public abstract bool PreValidateGUIValue(DATASET DataSet, int ID, ref object NewValue);
    public abstract void WriteGUIValue(DATASET DataSet, int ID, object NewValue);
    public abstract void ShowObject(DATASET DataSet, int ID);
    public abstract void StartMenu(DATASET DataSet, int MenuID);
    public abstract void EnterMenuObject(DATASET DataSet, int MenuID, int ElementID);
    public abstract void ExitMenuObject(DATASET DataSet, int MenuID, int ElementID);
    public abstract void ExitMenu(DATASET DataSet, int MenuID);
  }

  // The business object of a DTM: an offline (0) and an online (1) data set.
  public class CWCustomBusinessObject : CWBaseBusinessObject
  {
    private readonly CWDataSet[] _DataSets = { new CWDataSet(), new CWDataSet() };
    private readonly HashSet<int>[] _Observed = { new HashSet<int>(), new HashSet<int>() };

    public CWCustomBusinessObject(CWBaseDTM DTMModule)
      : base(DTMModule)
    {
    }

    // The open menu and element; 0 when none.
    public DATASET MenuDataSet { get; private set; }
    public int OpenMenu { get; private set; }
    public int OpenMenuElement { get; private set; }

    public void AddObject(DATASET DataSet, CWGenericDataType DataObject)
    {
      _DataSets[(int)DataSet].Add(DataObject);
    }

    public CWGenericDataType GetObject(DATASET DataSet, int ID)
    {
      return _DataSets[(int)DataSet].Find(ID);
    }

    public override int GetIdByName(DATASET DataSet, string Name)
    {
      return _DataSets[(int)DataSet].GetIdByName(Name);
    }

    public override bool PreValidateGUIValue(DATASET DataSet, int ID, ref object NewValue)
    {
      CWGenericDataType item = GetObject(DataSet, ID);
      return item != null && item.PreValidate(ref NewValue);
    }

    public override void WriteGUIValue(DATASET DataSet, int ID, object NewValue)
    {
      CWGenericDataType item = GetObject(DataSet, ID);
      if (item != null)
        item.Value = NewValue;
    }

    // Sends the stored value to the value delegates again.
    public override void ShowObject(DATASET DataSet, int ID)
    {
      CWGenericDataType item = GetObject(DataSet, ID);
      if (item != null && item.ValueGUIDelegates != null)
        item.ValueGUIDelegates(item.Value);
    }

    public void StartObserveValue(DATASET DataSet, int ID)
    {
      _Observed[(int)DataSet].Add(ID);
    }

    public void StopObserveValue(DATASET DataSet, int ID)
    {
      _Observed[(int)DataSet].Remove(ID);
    }

    public bool IsObservingValue(DATASET DataSet, int ID)
    {
      return _Observed[(int)DataSet].Contains(ID);
    }

    public override void StartMenu(DATASET DataSet, int MenuID)
    {
      MenuDataSet = DataSet;
      OpenMenu = MenuID;
    }

    public override void EnterMenuObject(DATASET DataSet, int MenuID, int ElementID)
    {
      MenuDataSet = DataSet;
      OpenMenuElement = ElementID;
    }

    public override void ExitMenuObject(DATASET DataSet, int MenuID, int ElementID)
    {
      MenuDataSet = DataSet;
      OpenMenuElement = 0;
    }

    public override void ExitMenu(DATASET DataSet, int MenuID)
    {
      MenuDataSet = DataSet;
      OpenMenu = 0;
    }
  }

  public class CWChannel : IDisposable
  {
    public CWChannel(string ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, bool bAsyncMode, params string[] SupportedProtocols)
    {
      this.DTMModule = DTMModule;
    }

    public CWBaseDTM DTMModule { get; private set; }
    public bool Disposed { get; private set; }

    // How the host gets the channel's GUI connector.
    public ICWGUIConnector GetGuiConnector()
    {
      return HandlerICWGuiConnector_GetGuiConnector();
    }

    protected virtual ICWGUIConnector HandlerICWGuiConnector_GetGuiConnector()
    {
      return null;
    }

    protected virtual void OnRelease()
    {
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool Disposing)
    {
      Disposed = true;
    }
  }

  // A channel with its own data objects.
  public class CWCustomChannel : CWChannel
  {
    public CWCustomChannel(string ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, bool bAsyncMode, params string[] SupportedProtocols)
      : base(ChannelName, DTMModule, CommModule, BOModule, bAsyncMode, SupportedProtocols)
    {
      DataSet = new CWDataSet();
    }

    public CWDataSet DataSet { get; private set; }

    public int GetIdByName(string Name)
    {
      return DataSet.GetIdByName(Name);
    }

    public CWGenericDataType GetObject(DATASET DataSet, int ID)
    {
      return this.DataSet.Find(ID);
    }

    public bool PreValidateGUIValue(DATASET DataSet, int ID, ref object NewValue)
    {
      CWGenericDataType item = this.DataSet.Find(ID);
      return item != null && item.PreValidate(ref NewValue);
    }

    public bool WriteGUIValue(DATASET DataSet, int ID, object NewValue)
    {
      return WriteValue(DataSet, ID, NewValue);
    }

    public virtual bool WriteValue(DATASET DataSet, int ID, object NewValue)
    {
      CWGenericDataType item = this.DataSet.Find(ID);
      if (item == null)
        return false;
      item.Value = NewValue;
      return true;
    }
  }
}
