/*
 * Sits between a GUI inner control and the manager that hosts it, and reads the SDK module
 * configuration. XPCustomGUIChannel answers GUI connector calls by forwarding them to
 * DTMModule.Components. When the inner control it is told about is an ISDKModule, it wraps that
 * control in a CSDKChannelProxy and passes the proxy on instead. Initialize on the proxy stores
 * the real manager and hands the module the proxy as its manager, so later calls from the module
 * pass back through the proxy, and manager-forwarding calls need Initialize to have run first.
 * Value writes on the channel are reported to its XPCustomManager. CWXPConfigReader validates
 * SDKConf.xml against SDKConf.xsd from a DTM directory and answers ProgID and module template
 * queries by XPath.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using CWBASEINTERFACESLib;
using SDKTYPELIBLib;
using ZenbeFen.JobManager;
using CWGenericBase;
using XPComponent.CustomSDK1Manager;

namespace CWGenericXPBase
{
  /// <summary>
  /// One object plays both roles: to the framework it is the module, through the ISDKModule members
  /// that go to _InnerControl, and to the module it is the manager, through the ISDKManager,
  /// processing, interaction and online members that go to _SDKManager.
  /// </summary>
  public class CSDKChannelProxy : SDKTYPELIBLib.ISDKManager, SDKTYPELIBLib.ISDKDDProcessing, SDKTYPELIBLib.ISDKUserInteraction, SDKTYPELIBLib.ISDKOnlineRequest, SDKTYPELIBLib.ISDKModule
  {
    private CWBaseDTM _DTMModule = null;
    /// <summary>
    /// The wrapped module; every ISDKModule member checks it for null and then returns the type's
    /// default (the enum's zero value, false or null) without doing anything.
    /// </summary>
    private SDKTYPELIBLib.ISDKModule _InnerControl = null;
    private XPCustomGUIChannel _Channel = null;
    /// <summary>
    /// Stays null until Initialize runs; the ISDKManager members dereference it without a check, so
    /// they must only be called after Initialize.
    /// </summary>
    private SDKTYPELIBLib.ISDKManager _SDKManager = null;
    /// <summary>
    /// Cache for internalDDProcessing, filled on first use and cleared by ReleaseComponents.
    /// </summary>
    private SDKTYPELIBLib.ISDKDDProcessing _DDProcessing = null;

    public CSDKChannelProxy(CWBaseDTM DTMModule, SDKTYPELIBLib.ISDKModule InnerControl, XPCustomGUIChannel Channel)
    {
      _DTMModule = DTMModule;
      _InnerControl = InnerControl;
      _Channel = Channel;
    }

    /// <summary>
    /// Drops every reference so the proxy no longer keeps the module, channel or manager alive; the
    /// channel's Dispose calls it. Afterwards module calls return defaults, while
    /// manager-forwarding calls would hit the null manager.
    /// </summary>
    public void ReleaseComponents()
    {
      _DTMModule = null;
      _InnerControl = null;
      _Channel = null;
      _SDKManager = null;
      _DDProcessing = null;
    }


    //--- SDKTYPELIBLib.ISDKManager Members

    public SDKTYPELIBLib.ISDKCommServer CreateCommunicationObject()
    {
      // The ISDKManager members forward straight to the stored manager, with GetObjectID adding a
      // fallback; DDProcessing, LockGUI, Print and UnlockGUI behave differently, as noted at each.
      return _SDKManager.CreateCommunicationObject();
    }

    public SDKTYPELIBLib.ISDKDDInformation DDInformation
    {
      get
      {
        return _SDKManager.DDInformation;
      }
    }

    /// <summary>
    /// Returns the proxy, not the manager's processor, so the module's DD processing calls also
    /// pass through this class, which forwards them via internalDDProcessing.
    /// </summary>
    public SDKTYPELIBLib.ISDKDDProcessing DDProcessing
    {
      get
      {
        return this;
      }
    }


    /// <summary>
    /// Fetches the manager's DDProcessing only on first access and keeps it; that first access must
    /// come after Initialize has set _SDKManager.
    /// </summary>
    private SDKTYPELIBLib.ISDKDDProcessing internalDDProcessing
    {
      get
      {
        if (_DDProcessing == null)
          _DDProcessing = _SDKManager.DDProcessing;
        return _DDProcessing;
      }
    }

    public SDKTYPELIBLib.enumSDKQueryDisconnectResult DestroyModule(string moduleID)
    {
      return _SDKManager.DestroyModule(moduleID);
    }

    public void FdtPrint(string xmlDocument, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      _SDKManager.FdtPrint(xmlDocument, pAsyncStatus);
    }

    public string GetInstanceRelatedPath()
    {
      return _SDKManager.GetInstanceRelatedPath();
    }

    /// <summary>
    /// The manager gets the first chance; the channel's own values are tried only when it returns
    /// null. Example: the manager gives null for "Level" and GetIdByName("Level") returns 17, so
    /// the caller gets a new SDKObjectID with ID 17, the requested access type and this channel.
    /// </summary>
    public SDKTYPELIBLib.ISDKDDObjectID GetObjectID(SDKTYPELIBLib.enumSDKAccessType enAccessType, string strVarName)
    {
      SDKTYPELIBLib.ISDKDDObjectID result = _SDKManager.GetObjectID(enAccessType, strVarName);
      if (result == null)
      {
        // try CWNET object
        int ValueId = _Channel.GetIdByName(strVarName);
        // Zero stands for "no value of that name on the channel", and the null result from the
        // manager is returned unchanged.
        if (ValueId != 0)
        {
          XPComponent.CustomSDK1Manager.SDKObjectID objID = new XPComponent.CustomSDK1Manager.SDKObjectID();
          objID.AccessMode = enAccessType;
          objID.ID = ValueId;
          objID.Channel = _Channel;
          result = objID;
        }
      }
      return result;
    }

    public SDKTYPELIBLib.ISDKObjectObserver GetObjectObserver(SDKTYPELIBLib.ISDKDDObjectID pDDObject)
    {
      return _SDKManager.GetObjectObserver(pDDObject);
    }

    public string GetProjectRelatedPath()
    {
      return _SDKManager.GetProjectRelatedPath();
    }

    /// <summary>
    /// LockGUI, Print and UnlockGUI are empty here, so when a module calls them through the proxy
    /// nothing reaches the manager.
    /// </summary>
    public void LockGUI()
    {
    }

    public void Print(object PrintData, int lType, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
    }

    public void RequestModule(string moduleID, SDKTYPELIBLib.ISDKAsyncStatus pSDKAsyncObject)
    {
      _SDKManager.RequestModule(moduleID, pSDKAsyncObject);
    }

    public void UnlockGUI()
    {
    }


    //--- SDKTYPELIBLib.ISDKDDProcessing Members

    public void StartMenu(SDKTYPELIBLib.ISDKDDObjectID pMenuID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      // All ISDKDDProcessing members forward unchanged to the manager's processor through
      // internalDDProcessing.
      internalDDProcessing.StartMenu(pMenuID, pAsyncStatus);
    }

    public void EnterMenuObject(SDKTYPELIBLib.ISDKDDObjectID pMenuID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.EnterMenuObject(pMenuID, pElementID, pAsyncStatus);
    }

    public void ExecuteMenuObject(SDKTYPELIBLib.ISDKDDObjectID pMenuID, SDKTYPELIBLib.ISDKDDObjectID pElementID, object NewValue, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExecuteMenuObject(pMenuID, pElementID, NewValue, pAsyncStatus);
    }

    public void ExitMenuObject(SDKTYPELIBLib.ISDKDDObjectID pMenuID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitMenuObject(pMenuID, pElementID, pAsyncStatus);
    }

    public void ExitMenu(SDKTYPELIBLib.ISDKDDObjectID pMenuID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitMenu(pMenuID, pAsyncStatus);
    }

    public void StartWriteAsOne(SDKTYPELIBLib.ISDKDDObjectID pWriteAsOneID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.StartWriteAsOne(pWriteAsOneID, pAsyncStatus);
    }

    public void ExitWriteAsOne(SDKTYPELIBLib.ISDKDDObjectID pWriteAsOneID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitWriteAsOne(pWriteAsOneID, pAsyncStatus);
    }

    public void ExitWriteAsOneObject(SDKTYPELIBLib.ISDKDDObjectID pWriteAsOneID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitWriteAsOneObject(pWriteAsOneID, pElementID, pAsyncStatus);
    }

    public void ExecuteEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID pEditDisplayID, SDKTYPELIBLib.ISDKDDObjectID pElementID, object NewValue, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExecuteEditDisplayObject(pEditDisplayID, pElementID, NewValue, pAsyncStatus);
    }

    public SDKTYPELIBLib.ISDKDDObjectID GetDDObjectIDFromName(SDKTYPELIBLib.enumSDKAccessType AccessMode, string ObjectName)
    {
      return internalDDProcessing.GetDDObjectIDFromName(AccessMode, ObjectName);
    }

    public void EnterRecordObject(SDKTYPELIBLib.ISDKDDObjectID pRecordID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.EnterRecordObject(pRecordID, pElementID, pAsyncStatus);
    }

    public void ExitRecordObject(SDKTYPELIBLib.ISDKDDObjectID pRecordID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitRecordObject(pRecordID, pElementID, pAsyncStatus);
    }

    public void ExecuteRecordObject(SDKTYPELIBLib.ISDKDDObjectID pRecordID, SDKTYPELIBLib.ISDKDDObjectID pElementID, object NewValue, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExecuteRecordObject(pRecordID, pElementID, NewValue, pAsyncStatus);
    }

    public SDKTYPELIBLib.ISDKDDObjectID GetDDObjectIDFromID(SDKTYPELIBLib.enumSDKAccessType AccessMode, int ID)
    {
      return internalDDProcessing.GetDDObjectIDFromID(AccessMode, ID);
    }

    public void ExitRecord(SDKTYPELIBLib.ISDKDDObjectID pRecordID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitRecord(pRecordID, pAsyncStatus);
    }

    public void StartRecord(SDKTYPELIBLib.ISDKDDObjectID pRecordID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.StartRecord(pRecordID, pAsyncStatus);
    }

    public void ExitEditDisplay(SDKTYPELIBLib.ISDKDDObjectID pEditDisplayID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitEditDisplay(pEditDisplayID, pAsyncStatus);
    }

    public void ExitEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID pEditDisplayID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExitEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus);
    }

    public void EnterEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID pEditDisplayID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.EnterEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus);
    }

    public void ExecuteWriteAsOneObject(SDKTYPELIBLib.ISDKDDObjectID pWriteAsOneID, SDKTYPELIBLib.ISDKDDObjectID pElementID, object NewValue, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.ExecuteWriteAsOneObject(pWriteAsOneID, pElementID, NewValue, pAsyncStatus);
    }

    public void StartEditDisplay(SDKTYPELIBLib.ISDKDDObjectID pEditDisplayID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.StartEditDisplay(pEditDisplayID, pAsyncStatus);
    }

    public void EnterWriteAsOneObject(SDKTYPELIBLib.ISDKDDObjectID pWriteAsOneID, SDKTYPELIBLib.ISDKDDObjectID pElementID, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      internalDDProcessing.EnterWriteAsOneObject(pWriteAsOneID, pElementID, pAsyncStatus);
    }


    //--- SDKTYPELIBLib.ISDKUserInteraction Members

    public enumSDKMessageBoxButton MessageBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault)
    {
      // The user-interaction members treat ISDKUserInteraction as optional on the manager. When
      // the type check fails, including while _SDKManager is still null before Initialize, they do
      // nothing or return zero, false or null.
      enumSDKMessageBoxButton result = 0;
      if (_SDKManager is SDKTYPELIBLib.ISDKUserInteraction)
        result = ((SDKTYPELIBLib.ISDKUserInteraction)_SDKManager).MessageBox(moduleID, bstrText, enType, enButtons, enDefault);
      return result;
    }

    public void ProgressBar(string moduleID, string bstrTitle, short sValue, bool bShow)
    {
      if (_SDKManager is SDKTYPELIBLib.ISDKUserInteraction)
        ((SDKTYPELIBLib.ISDKUserInteraction)_SDKManager).ProgressBar(moduleID, bstrTitle, sValue, bShow);
    }

    public void ErrorMessage(string moduleID, string bstrErrorText)
    {
      if (_SDKManager is SDKTYPELIBLib.ISDKUserInteraction)
        ((SDKTYPELIBLib.ISDKUserInteraction)_SDKManager).ErrorMessage(moduleID, bstrErrorText);
    }

    public bool PrivateDialogEnabled()
    {
      bool result = false;
      if (_SDKManager is SDKTYPELIBLib.ISDKUserInteraction)
        result = ((SDKTYPELIBLib.ISDKUserInteraction)_SDKManager).PrivateDialogEnabled();
      return result;
    }

    public enumSDKMessageBoxButton InputBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, object varDefault, out object varResult)
    {
      // An out parameter must be set on every path; callers see null when the manager cannot show
      // an input box.
      varResult = null;
      enumSDKMessageBoxButton result = 0;
      if (_SDKManager is SDKTYPELIBLib.ISDKUserInteraction)
        result = ((SDKTYPELIBLib.ISDKUserInteraction)_SDKManager).InputBox(moduleID, bstrText, enType, enButtons, enDefault, varDefault, out varResult);
      return result;
    }


    //--- SDKTYPELIBLib.ISDKOnlineRequest Members

    public void RequestOnlineConnection(System.String bstrModuleId, bool bRequestsOnlineConnection, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      // The request is dropped without notice when the manager does not also implement
      // ISDKOnlineRequest.
      if (_SDKManager is SDKTYPELIBLib.ISDKOnlineRequest)
        ((SDKTYPELIBLib.ISDKOnlineRequest)_SDKManager).RequestOnlineConnection(bstrModuleId, bRequestsOnlineConnection, pAsyncStatus);
    }


    //--- SDKTYPELIBLib.ISDKModule Members

    public void OnConnectionStatusChange(string strBusID, enumSDKConnectionState enStatus)
    {
      // Framework notifications reach the real module only through these null-checked forwards.
      if (_InnerControl != null)
        _InnerControl.OnConnectionStatusChange(strBusID, enStatus);
    }

    public enumSDKQueryDisconnectResult QueryDestroyModule(string strModuleID)
    {
      enumSDKQueryDisconnectResult result = 0;
      if (_InnerControl != null)
        result = _InnerControl.QueryDestroyModule(strModuleID);
      return result;
    }

    public void Disconnect()
    {
      if (_InnerControl != null)
        _InnerControl.Disconnect();
    }

    public void SetPersistentData(object oData)
    {
      if (_InnerControl != null)
        _InnerControl.SetPersistentData(oData);
    }

    public enumSDKQueryDisconnectResult QueryDisconnect()
    {
      enumSDKQueryDisconnectResult result = 0;
      if (_InnerControl != null)
        result = _InnerControl.QueryDisconnect();
      return result;
    }

    public bool OnIdle(int iCount)
    {
      bool result = false;
      if (_InnerControl != null)
        result = _InnerControl.OnIdle(iCount);
      return result;
    }

    public bool OnPrint(ref object oPrintData, int iType)
    {
      bool result = false;
      if (_InnerControl != null)
        result = _InnerControl.OnPrint(ref oPrintData, iType);
      return result;
    }

    public object GetModuleKey()
    {
      object result = null;
      if (_InnerControl != null)
        result = _InnerControl.GetModuleKey();
      return result;
    }

    public void Initialize(string strModuleID, int iFunctionId, string strInitialization, SDKTYPELIBLib.ISDKManager SDKManager)
    {
      // The manager is stored before the inner module is initialized, because the module may call
      // back into the proxy during its own Initialize.
      _SDKManager = SDKManager;
      // The "as" cast yields null for a manager that is not an XPCustomManager, and that null also
      // clears any manager the channel held before.
      _Channel.XPManager = SDKManager as XPCustomManager;
      // Passing this instead of SDKManager makes the module treat the proxy as its manager, which
      // is what routes its later calls through the overrides above.
      if (_InnerControl != null)
        _InnerControl.Initialize(strModuleID, iFunctionId, strInitialization, this);
    }

    public object GetPersistentData()
    {
      object result = null;
      if (_InnerControl != null)
        result = _InnerControl.GetPersistentData();
      return result;
    }

    public void OnLanguageIDChange(string strNewLanguageID)
    {
      if (_InnerControl != null)
        _InnerControl.OnLanguageIDChange(strNewLanguageID);
    }

    public bool OnFdtPrint(ref string strXmlDocument)
    {
      bool result = false;
      if (_InnerControl != null)
        result = _InnerControl.OnFdtPrint(ref strXmlDocument);
      return result;
    }


  }

  /// <summary>
  /// Abstract channel that answers GUI connector requests with itself and forwards each
  /// ICWGUIConnector and ICWGUIConnector2 call to DTMModule.Components. If that is null, it writes
  /// an error trace when a tracer exists and returns false or an empty string.
  /// </summary>
  public abstract class XPCustomGUIChannel : CWCustomChannel, ICWGUIConnector, CWBASEINTERFACESLib.ICWGUIConnector2
  {
    /// <summary>
    /// Null means no observer is attached; every ShowObject path and WriteValue check it before
    /// reporting.
    /// </summary>
    private XPCustomManager m_XPManager = null;
    /// <summary>
    /// Holds only the most recent proxy from OnInnerControlCreated; a later SDK inner control
    /// replaces it, and only the held one is released in Dispose.
    /// </summary>
    private CSDKChannelProxy _SDKChannelProxy = null;

    public XPCustomGUIChannel(string ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, bool bAsyncMode, params string[] SupportedProtocols)
      : base(ChannelName, DTMModule, CommModule, BOModule, bAsyncMode, SupportedProtocols)
    {
    }

    public XPCustomGUIChannel(string ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, bool bAsyncMode)
      : base(ChannelName, DTMModule, CommModule, BOModule, bAsyncMode)
    {
    }

    // The manager that shows this channel's objects to its observers; set by
    // XPCustomManager.StartChannelActiveX and, on the GUI connector's path, by CSDKChannelProxy.Initialize.
    internal XPCustomManager XPManager
    {
      set { m_XPManager = value; }
    }

    /// <summary>
    /// The true flag turns any call to OnRelease into a compile error, so derived classes must put
    /// their release work in a Dispose override.
    /// </summary>
    [ObsoleteAttribute("That function is not supported any longer. Override Dispose function instead.", true)]
    protected override void OnRelease()
    {
    }

    /// <summary>
    /// The Disposed check makes repeated calls do nothing. The proxy's own references are cleared
    /// only when Disposing is true, following the usual pattern of touching other managed objects
    /// only on explicit disposal.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
      if (!Disposed)
      {
        if (Disposing)
          if (_SDKChannelProxy != null)
            _SDKChannelProxy.ReleaseComponents();
        _SDKChannelProxy = null;

        this.m_XPManager = null;

        // The base class runs last, after this class has dropped its references, and only on the
        // first call.
        base.Dispose(Disposing);
      }
    }

    /// <summary>
    /// The manager is told only when the base write succeeded. INPUT_DATA maps to enInput and every
    /// other dataset to enOutput; for example, a successful write of id 5 to INPUT_DATA sends
    /// ShowObject(this, enInput, DataSet[5]).
    /// </summary>
    public override bool WriteValue(CWBaseDefinitions.DATASET enDataSet, int ValueId, object newValue)
    {
      bool result = base.WriteValue(enDataSet, ValueId, newValue);
      if (result && (m_XPManager != null))
        m_XPManager.ShowObject(this, (enDataSet == CWBaseDefinitions.DATASET.INPUT_DATA ? SDKTYPELIBLib.enumSDKAccessType.enInput : SDKTYPELIBLib.enumSDKAccessType.enOutput), this.DataSet[ValueId]);
      return result;
    }

    /// <summary>
    /// Returning the channel itself puts its forwarding and its proxy wrapping on the connector
    /// path.
    /// </summary>
    protected override ICWGUIConnector HandlerICWGuiConnector_GetGuiConnector()
    {
      return this;
    }

    /// <summary>
    /// For callers that already hold the data object and access type; nothing is sent when no
    /// manager is set.
    /// </summary>
    public void ShowObject(SDKTYPELIBLib.enumSDKAccessType AccessType, CWGenericBase.CWGenericDataType changedObject)
    {
      if (m_XPManager != null)
        m_XPManager.ShowObject(this, AccessType, changedObject);
    }

    /// <summary>
    /// Unknown ids and a missing manager are skipped without notice, yet the result is always true,
    /// so callers cannot learn from it whether anything was shown.
    /// </summary>
    public virtual bool ShowObject(CWBaseDefinitions.DATASET enDataSet, int ValueId)
    {
      if (m_XPManager != null)
        if (this.DataSet.Contains(ValueId))
          if (enDataSet == CWBaseDefinitions.DATASET.INPUT_DATA)
            m_XPManager.ShowObject(this, SDKTYPELIBLib.enumSDKAccessType.enInput, this.DataSet[ValueId]);
          else
            m_XPManager.ShowObject(this, SDKTYPELIBLib.enumSDKAccessType.enOutput, this.DataSet[ValueId]);
      return true;
    }

    public bool OnInit(string strInvokeId, string strFunctionCall)
    {
      bool result = false;
      // Components is read again on every call rather than cached, so each call uses whatever the
      // DTM module holds at that moment.
      CWBASEINTERFACESLib.ICWGUIConnector guiConnector = DTMModule.Components;
      if (guiConnector != null)
        result = guiConnector.OnInit(strInvokeId, strFunctionCall);
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "OnInit: Invalid GUIConector");
      return result;
    }

    public System.String GetInnerControlGUID(string strInvokeId, string strFunctionCall)
    {
      // The empty string is what callers receive when there is no connector to ask.
      System.String result = string.Empty;
      CWBASEINTERFACESLib.ICWGUIConnector guiConnector = DTMModule.Components;
      if (guiConnector != null)
        result = guiConnector.GetInnerControlGUID(strInvokeId, strFunctionCall);
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "GetInnerControlGUID: Invalid GUIConector");
      return result;
    }

    public void OnInnerControlCreated(string strInvokeId, object oInner)
    {
      CWBASEINTERFACESLib.ICWGUIConnector guiConnector = DTMModule.Components;
      if (guiConnector != null)
      {
        // the following is a work around for CW2.9 dtms to support existing SDKModules
        object wrapObject = null;
        // An SDK module is replaced by a proxy bound to this channel before the connector sees it;
        // any other control is passed on unchanged.
        if (oInner is SDKTYPELIBLib.ISDKModule) // need to be wrapped and have a reference to SDKChannel
        {
          // Kept in a field so that Dispose can release the proxy's references.
          _SDKChannelProxy = new CSDKChannelProxy(this.DTMModule, (SDKTYPELIBLib.ISDKModule)oInner, this);
          wrapObject = _SDKChannelProxy;
        }
        else
          wrapObject = oInner;
        guiConnector.OnInnerControlCreated(strInvokeId, wrapObject);
      }
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "OnInnerControlCreated: Invalid GUIConector");
    }

    public bool OnPrepareToRelease(string strInvokeId)
    {
      bool result = false;
      CWBASEINTERFACESLib.ICWGUIConnector guiConnector = DTMModule.Components;
      if (guiConnector != null)
        result = guiConnector.OnPrepareToRelease(strInvokeId);
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "OnPrepareToRelease: Invalid GUIConector");
      return result;
    }

    public void OnError(string strInvokeId, string strMessage)
    {
      CWBASEINTERFACESLib.ICWGUIConnector guiConnector = DTMModule.Components;
      if (guiConnector != null)
        guiConnector.OnError(strInvokeId, strMessage);
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "OnError: Invalid GUIConector");
    }

    public void SetGuiInformer(System.String strInvokeId, CWBASEINTERFACESLib.ICWGUIInformer pInformer)
    {
      // Same forwarding as the other connector methods, but through the ICWGUIConnector2 view of
      // Components.
      CWBASEINTERFACESLib.ICWGUIConnector2 guiConnector = DTMModule.Components;
      if (guiConnector != null)
        guiConnector.SetGuiInformer(strInvokeId, pInformer);
      else if (DTMModule.Tracer != null)
        DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, "SetGuiInformer: Invalid GUIConector2");
    }

  }

}

namespace XPComponent.CustomSDK1Manager
{
  // A help class to create SDKObjects
  public class SDKChannelWrapper : SDKTYPELIBLib.ISDKManager
  {
    /// <summary>
    /// Every member forwards to m_XPManager, and only GetObjectID also passes m_Channel, so name
    /// lookups are scoped to this channel. Unlike the proxy, LockGUI, UnlockGUI and Print do reach
    /// the manager here.
    /// </summary>
    XPCustomManager m_XPManager;
    CWGenericXPBase.XPCustomGUIChannel m_Channel;

    public SDKChannelWrapper(CWGenericXPBase.XPCustomGUIChannel Channel, XPCustomManager XPManager)
    {
      m_Channel = Channel;
      m_XPManager = XPManager;
    }

    public SDKTYPELIBLib.ISDKDDProcessing DDProcessing
    {
      get
      {
        return m_XPManager.DDProcessing;
      }
    }

    #region ISDKManager Members

    public void FdtPrint(string xmlDocument, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      m_XPManager.FdtPrint(xmlDocument, pAsyncStatus);
    }

    public SDKTYPELIBLib.ISDKCommServer CreateCommunicationObject()
    {
      return m_XPManager.CreateCommunicationObject();
    }

    public void UnlockGUI()
    {
      m_XPManager.UnlockGUI();
    }

    public SDKTYPELIBLib.ISDKDDObjectID GetObjectID(SDKTYPELIBLib.enumSDKAccessType enAccessType, string bstrVarName)
    {
      return m_XPManager.GetObjectID(m_Channel, enAccessType, bstrVarName);
    }

    public SDKTYPELIBLib.ISDKDDInformation DDInformation
    {
      get
      {
        return m_XPManager.DDInformation;
      }
    }

    public void RequestModule(string moduleID, SDKTYPELIBLib.ISDKAsyncStatus pSDKAsyncObject)
    {
      m_XPManager.RequestModule(moduleID, pSDKAsyncObject);
    }

    public void Print(object PrintData, int lType, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
    {
      m_XPManager.Print(PrintData, lType, pAsyncStatus);
    }

    public string GetInstanceRelatedPath()
    {
      return m_XPManager.GetInstanceRelatedPath();
    }

    public string GetProjectRelatedPath()
    {
      return m_XPManager.GetProjectRelatedPath();
    }

    public void LockGUI()
    {
      m_XPManager.LockGUI();
    }

    public SDKTYPELIBLib.ISDKObjectObserver GetObjectObserver(SDKTYPELIBLib.ISDKDDObjectID pDDObject)
    {
      return m_XPManager.GetObjectObserver(pDDObject);
    }

    public SDKTYPELIBLib.enumSDKQueryDisconnectResult DestroyModule(string moduleID)
    {
      return m_XPManager.DestroyModule(moduleID);
    }

    #endregion
  }

  internal class SDKJobSingleUpdate : clsAsyncJob
  {
    /// <summary>
    /// Module information and payload are set once by the constructor and exposed read-only to the
    /// executor delegate.
    /// </summary>
    private SDKObserver.ModuleInfoType _ModuleData;
    private object _Data;
    public SDKObserver.ModuleInfoType ModuleData
    {
      get
      {
        return _ModuleData;
      }
    }
    public object Data
    {
      get
      {
        return _Data;
      }
    }
    public SDKJobSingleUpdate(SDKObserver.ModuleInfoType ModuleData, object Data, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor)
      : base(newJobTypeID, newJobTypeDescription, Executor)
    {
      _ModuleData = ModuleData;
      _Data = Data;
    }
    /// <summary>
    /// The short form fixes the job type id at 0 and the description at "SingleUpdate".
    /// </summary>
    public SDKJobSingleUpdate(SDKObserver.ModuleInfoType ModuleData, object Data, delAsyncJobExecute Executor)
      : this(ModuleData, Data, 0, "SingleUpdate", Executor)
    {
    }
  }

  public class CWXPConfigReader
  {
    /// <summary>
    /// Filled only when validation gets as far as loading; every query method reads it, so
    /// LoadSDKConfig has to have been called first.
    /// </summary>
    protected XmlDocument _xmlSDKConf;
    private bool m_bLoadedSuccessfully = false;
    private string c_strSDKConfName = "SDKConf.xml";
    private string c_strSDKConfSchemaName = "SDKConf.xsd";
    /// <summary>
    /// {0} in these XPath templates is filled with string.Replace, which puts the id verbatim
    /// between the double quotes.
    /// </summary>
    private string c_strSDKXPathProgId = "//GUI[@functionID=\"{0}\"]/ProgID";
    private string c_strSDKGUIProgIdByModuleId = "//GUI[@id=\"{0}\"]/ProgID/@value";
    private string c_strSDKProgIdByModuleId = "//SDKModule[@id=\"{0}\"]/ProgID/@value";
    private string c_strSDKXPathProgIdValue = "value";

    public CWXPConfigReader()
    {
    }

    public bool LoadedSuccessfully
    {
      get
      {
        return m_bLoadedSuccessfully;
      }
    }

    /// <summary>
    /// Trims trailing backslashes and appends exactly one, so "C:\Dtm\" and "C:\Dtm" both give
    /// "C:\Dtm\SDKConf.xml" and "C:\Dtm\SDKConf.xsd". An empty path or a missing config file
    /// returns false, and LoadedSuccessfully records the outcome of the latest call.
    /// </summary>
    public bool LoadSDKConfig(string strDtmPath)
    {
      bool result = false;
      if (strDtmPath != "")
      {
        string dirName = strDtmPath;
        dirName = dirName.TrimEnd('\\');
        dirName = dirName + "\\";
        string strSDKConf = dirName + c_strSDKConfName;
        string strSDKSchema = dirName + c_strSDKConfSchemaName;
        if (strSDKConf != null)
          if (System.IO.File.Exists(strSDKConf))
            if (validateSDKConfig(strSDKConf, strSDKSchema))
              result = true;
      }
      m_bLoadedSuccessfully = result;
      return result;
    }

    /// <summary>
    /// Opens the schema and then the config. If either open throws, it returns false after closing
    /// the schema when that one had opened; otherwise it loads the config through a
    /// schema-validating reader.
    /// </summary>
    private bool validateSDKConfig(string strFileName, string strSchemaName)
    {
      bool result = true;
      System.IO.FileStream fs = null;
      System.IO.FileStream sc = null;
      try
      {
        sc = System.IO.File.OpenRead(strSchemaName);
        fs = System.IO.File.OpenRead(strFileName);
      }
      catch
      {
        result = false;
        // the schema may have opened before the configuration failed
        if (sc != null)
          sc.Close();
      }
      if (result)
      {
        // XmlNodeType.Document tells the reader to parse the stream as one complete document.
        XmlValidatingReader vr = new XmlValidatingReader(fs, XmlNodeType.Document, null);
        // A resolver that holds nothing stops the reader from fetching external resources while
        // validating; a null one would make the validator skip the schema as well.
        vr.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver(System.Xml.Resolvers.XmlKnownDtds.None);
        System.Xml.Schema.XmlSchema theSchema;
        try
        {
          // read xml schema
          theSchema = System.Xml.Schema.XmlSchema.Read(sc, null);
          vr.Schemas.Add(theSchema);
          vr.ValidationType = ValidationType.Schema;
          _xmlSDKConf = new XmlDocument();
          // With ValidationType.Schema and no ValidationEventHandler attached, a document that
          // breaks the schema throws during Load instead of loading with warnings.
          _xmlSDKConf.Load(vr);
        }
        catch
        {
          result = false;
        }
        // The catch swallows every exception, so both streams are closed here on the success and
        // the failure path.
        fs.Close();
        sc.Close();
      }
      return result;
    }

    /// <summary>
    /// Each GUI element with an id becomes an SDKGUIModuleDataType keyed by that id, and elements
    /// without one are skipped. Missing optional children leave fields at their defaults, and flags
    /// are true only for the exact text "1". For example, &lt;GUI id="Main"
    /// functionID="3"&gt;&lt;IsOnline value="1"/&gt;&lt;/GUI&gt; gives nameModule "Main",
    /// functionId 3 and bIsOnline true.
    /// </summary>
    public bool GetModuleInfo(Hashtable GUITemplates, Hashtable SDKTemplates)
    {
      XmlNodeList nodeList;
      XmlNode node;
      nodeList = _xmlSDKConf.SelectNodes("//GUI");
      foreach (XmlNode nodeCurrent in nodeList)
      {
        node = nodeCurrent.SelectSingleNode("@id");
        if (node != null)
        {
          XPCustomManager.SDKGUIModuleDataType sDataType = new XPCustomManager.SDKGUIModuleDataType();
          sDataType.nameModule = node.InnerText;
          node = nodeCurrent.SelectSingleNode("@functionID");
          if (node != null)
            sDataType.functionId = Convert.ToInt32(node.InnerText);
          node = nodeCurrent.SelectSingleNode("ProgID/@value");
          if (node != null)
            sDataType.strProgID = node.InnerText;
          node = nodeCurrent.SelectSingleNode("Initialization/@value");
          if (node != null)
            sDataType.strInitString = node.InnerText;
          node = nodeCurrent.SelectSingleNode("Label/@value");
          if (node != null)
            sDataType.strLabel = node.InnerText;
          node = nodeCurrent.SelectSingleNode("IsOnline/@value");
          if (node != null)
            sDataType.bIsOnline = node.InnerText == "1";
          node = nodeCurrent.SelectSingleNode("IsPrintable/@value");
          if (node != null)
            sDataType.bIsPrintable = node.InnerText == "1";
          node = nodeCurrent.SelectSingleNode("RequiresOnline/@value");
          if (node != null)
            sDataType.bRequiresOnline = node.InnerText == "1";
          // Hashtable.Add throws ArgumentException on a duplicate key, so two GUI elements with
          // the same id stop the method at the second one.
          GUITemplates.Add(sDataType.nameModule, sDataType);
        }
      }
      // SDK modules go into their own table, keyed the same way, and only ProgID and
      // Initialization are read, so a GUI id and an SDKModule id may coincide.
      nodeList = _xmlSDKConf.SelectNodes("//SDKModule");
      foreach (XmlNode nodeCurrent in nodeList)
      {
        node = nodeCurrent.SelectSingleNode("@id");
        if (node != null)
        {
          XPCustomManager.SDKModuleDataType sDataType = new XPCustomManager.SDKModuleDataType();
          sDataType.nameModule = node.InnerText;
          node = nodeCurrent.SelectSingleNode("ProgID/@value");
          if (node != null)
            sDataType.strProgID = node.InnerText;
          node = nodeCurrent.SelectSingleNode("Initialization/@value");
          if (node != null)
            sDataType.strInitString = node.InnerText;
          SDKTemplates.Add(sDataType.nameModule, sDataType);
        }
      }
      // True is returned whatever was found, including when neither kind of element exists.
      return true;
    }

    /// <summary>
    /// Returns the value attribute of the ProgID under the first GUI whose functionID matches. An
    /// empty id or no match gives "", and the matched ProgID must carry a value attribute, since
    /// GetNamedItem's result is used directly.
    /// </summary>
    public string GetSDKProgId(string strFunctionId)
    {
      string result = "";
      if (strFunctionId != "")
      {
        string strXPath = c_strSDKXPathProgId;
        strXPath = strXPath.Replace("{0}", strFunctionId);
        XmlNode nodeProgId = _xmlSDKConf.SelectSingleNode(strXPath);
        if (nodeProgId != null)
        {
          nodeProgId = nodeProgId.Attributes.GetNamedItem(c_strSDKXPathProgIdValue);
          result = nodeProgId.Value;
        }
      }
      return result;
    }

    public string GetSDKProgIdByModuleId(string strModuleId)
    {
      string result = "";
      if (strModuleId != null)
      {
        string strXPath = c_strSDKGUIProgIdByModuleId;
        strXPath = strXPath.Replace("{0}", strModuleId);
        XmlNode nodeProgId = _xmlSDKConf.SelectSingleNode(strXPath);
        if (nodeProgId != null)
        {
          result = nodeProgId.Value;
        }
        else
        {
          strXPath = c_strSDKProgIdByModuleId;
          strXPath = strXPath.Replace("{0}", strModuleId);
          nodeProgId = _xmlSDKConf.SelectSingleNode(strXPath);
          if (nodeProgId != null)
          {
            result = nodeProgId.Value;
          }
        }
      }
      return result;
    }
  }
}
