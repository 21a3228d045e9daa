// Stand-in for the DTM framework (CWGenericBase): the DTM with its tracer, state, language,
// function list and the frame's parts (ActiveX requests, dialogs, events), and the component
// interfaces that the framework loads a component through.
using System;
using System.Collections.Generic;
using System.Globalization;
using CWBaseDefinitions;

namespace CWGenericBase
{
  public enum TRACE_MODULE
  {
    TM_GENERAL,
    TM_PUBLIC,
    TM_SERIAL,
    TRC_MOD_155,
    XPCustomSDK,
    BUSINESSOBJECT,
    FRAME,
  }

  public enum TRACE_LEVEL
  {
    INFO,
    TL_ERROR,
    ERROR,
    ECritical,
  }

  // Keeps every traced line in memory.
  public class CWTracer
  {
    private readonly List<string> _Lines = new List<string>();

    public CWTracer()
    {
      IsEnabled = true;
    }

    public bool IsEnabled { get; set; }

    public string[] Lines
    {
      get { lock (_Lines) return _Lines.ToArray(); }
    }

    public void Trace(TRACE_MODULE Module, TRACE_LEVEL Level, string Text)
    {
      lock (_Lines)
        _Lines.Add(Module + " " + Level + ": " + Text);
    }

    public void Error(TRACE_MODULE Module, TRACE_LEVEL Level, string Text)
    {
      Trace(Module, Level, Text);
    }

    public void Exception(TRACE_MODULE Module, Exception e)
    {
      Trace(Module, TRACE_LEVEL.ERROR, e.GetType().Name + ": " + e.Message);
    }

    public void Exception(TRACE_MODULE Module, string Text, Exception e)
    {
      Trace(Module, TRACE_LEVEL.ERROR, Text + ": " + e.GetType().Name + ": " + e.Message);
    }
  }

  public delegate void StateChanged(FDT_STATE oldState, FDT_STATE newState);
  public delegate void LanguageChanged(int langId);

  public class CWDtmDelegates
  {
    public StateChanged DelegateStateChanged;
    public LanguageChanged DelegateLanguageChanged;
  }

  public class CWDtmParameter
  {
    public string Version { get; set; }
  }

  public class FunctionInfo
  {
    public class FunctionEntry
    {
      public string Label;
      public int FunctionId;
      public STATUS Status;
      public FEATURE Features;
      public string ProgID;
      public string InitString;
      public DATASET DataSet;
    }

    public readonly List<FunctionEntry> Entries = new List<FunctionEntry>();

    public void AddUserFunction(string Label, string Name, string Description, int FunctionId, STATUS Status, FEATURE Features, string ProgID, string InitString, DATASET DataSet)
    {
      FunctionEntry entry = new FunctionEntry();
      entry.Label = Label;
      entry.FunctionId = FunctionId;
      entry.Status = Status;
      entry.Features = Features;
      entry.ProgID = ProgID;
      entry.InitString = InitString;
      entry.DataSet = DataSet;
      Entries.Add(entry);
    }

    public FunctionEntry GetFunctionEntry(int FunctionId)
    {
      return Entries.Find(entry => entry.FunctionId == FunctionId);
    }
  }

  // The frame's ActiveX requests: each open request gets an invoke id and is kept until closed.
  public class CWFrameActiveX
  {
    public readonly Dictionary<string, int> OpenRequests = new Dictionary<string, int>();
    private int _LastInvokeId;

    public bool OpenActiveXRequest(int FunctionId, ref string InvokeId)
    {
      InvokeId = "Invoke" + (++_LastInvokeId);
      OpenRequests.Add(InvokeId, FunctionId);
      return true;
    }

    public bool CloseActiveXRequest(string InvokeId)
    {
      return OpenRequests.Remove(InvokeId);
    }
  }

  // The frame's message box: no one answers here, so it gives the default button.
  public class CWFrameDialog
  {
    public string LastText;
    public MSGBOXTYPE LastType;
    public MSGBOXBTNGROUP LastButtons;

    public MSGBOXBTN FdtMessageBox(string Text, MSGBOXTYPE Type, MSGBOXBTNGROUP Buttons, MSGBOXBTN Default)
    {
      LastText = Text;
      LastType = Type;
      LastButtons = Buttons;
      return Default;
    }
  }

  public class CWFrameEvents
  {
    public string ProgressTitle;
    public short ProgressValue;
    public bool ProgressShown;
    public string LastErrorMessage;

    public void OnProgress(string Title, short Value, bool Show)
    {
      ProgressTitle = Title;
      ProgressValue = Value;
      ProgressShown = Show;
    }

    public void OnErrorMessage(string Text)
    {
      LastErrorMessage = Text;
    }
  }

  public class CWBaseDTM
  {
    private int _LanguageId = 1033;
    private FDT_STATE _CurrentState = FDT_STATE.FS_OFFLINE;

    public CWBaseDTM(string DtmDataPath)
    {
      this.DtmDataPath = DtmDataPath;
      Tracer = new CWTracer();
      Components = new CWComponents(this);
      JobManager = new ZenbeFen.JobManager.clsInvokeManager();
      Parameter = new CWDtmParameter();
      Delegates = new CWDtmDelegates();
      Functions = new FunctionInfo();
      ActiveX = new CWFrameActiveX();
      Dialog = new CWFrameDialog();
      Events = new CWFrameEvents();
    }

    public CWTracer Tracer { get; set; }
    public CWComponents Components { get; set; }
    public ZenbeFen.JobManager.clsInvokeManager JobManager { get; private set; }
    public string DtmDataPath { get; set; }
    public string DtmDeviceName { get; set; }
    public string SystemTag { get; set; }
    public CWDtmParameter Parameter { get; private set; }
    public CWDtmDelegates Delegates { get; private set; }
    public FunctionInfo Functions { get; private set; }
    public CWFrameActiveX ActiveX { get; private set; }
    public CWFrameDialog Dialog { get; private set; }
    public CWFrameEvents Events { get; private set; }
    public bool IsPrivateDialogEnabled { get; set; }

    public int LanguageId
    {
      get { return _LanguageId; }
      set
      {
        _LanguageId = value;
        if (Delegates.DelegateLanguageChanged != null)
          Delegates.DelegateLanguageChanged(value);
      }
    }

    public FDT_STATE CurrentState
    {
      get { return _CurrentState; }
      set
      {
        FDT_STATE oldState = _CurrentState;
        _CurrentState = value;
        if (Delegates.DelegateStateChanged != null)
          Delegates.DelegateStateChanged(oldState, value);
      }
    }

    public string GetLangStringFromLangId(int langId)
    {
      return new CultureInfo(langId & 0x3FF).TwoLetterISOLanguageName;
    }
  }

  public interface IComponent
  {
    void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, CWTracer Tracer);
    void ReleaseComponent();
  }

  public interface IPacResource
  {
    string GetResourceLabel(string strScope, string strVariableName);
    string GetResourceDescription(string strScope, string strVariableName);
    string GetResourceEnumItem(string strScope, string strVariableName, int iIndex);
    string[] GetRootMenus(string strScope);
    string[,] GetMenuElements(string strScope, string strMenuName);
    int[] GetEnumItems(string strObjectName);
  }

  public interface ICompModuleProvider
  {
    void GetFunctions(ref FunctionInfo FuncInfo);
    bool IsHandlingFunction(int functionId);
    string GetOuterProgID(int functionId);
    string GetOuterGuid(int functionId);
    string GetInnerProgID(int functionId);
    bool IsHandlingControl(object ctrlInner);
    bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner);
    bool CloseActiveXModule(int functionId, string strInvokeId);
    bool StartModule(string strModuleName, string strModuleProgID, string strInitString, long lFlags);
  }

  public interface ICompModuleProvider2 : ICompModuleProvider
  {
    bool StartModule(string strModuleName, Type moduletype, string strInitString, long lFlags);
  }
}
