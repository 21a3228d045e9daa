// Stand-in for the SDK type library (SDKTYPELIBLib), the COM interfaces between SDK modules and
// their manager. Only the members that the project's code implements or calls.
using System;

namespace SDKTYPELIBLib
{
  // One host value under the names of several SDK versions: 0 is the offline/static access,
  // 1 the online (device) access. SDKObserverManager indexes its tables with these values.
  public enum enumSDKAccessType
  {
    enInput = 0,
    SDK_ACCESS_OFFLINE = 0,
    enumSDKAccess_Static = 0,
    enumSDKAccessTypeDTM2FDT = 0,
    enOutput = 1,
  }

  public enum enumSDKConnectionState
  {
    enumSDKConnectionStateOffline,
    enumSDKConnectionStatePhysicalDeviceOnline,
    enumSDKConnectionStateOnline,
  }

  public enum enumSDKQueryDisconnectResult
  {
    enumSDKQueryDisconnectResultOk,
    enumSDKQueryDisconnectResultNotOk,
    enumSDKQueryDisconnectResultRetryLater,
  }

  public enum enumSDKAsyncStatus
  {
    SDK_ASYNC_STATUS_ERROR = -1,
    enumSDKAsyncStatusRunning = 1,
    SDK_ASYNC_STATUS_WORKING = 1,
    enumSDKAsyncStatusSuccess = 2,
    SDK_ASYNC_STATUS_DONE = 2,
  }

  public enum enumSDKMessageBoxTypes
  {
    enumSDKMessageBoxTypesInformation,
    enumSDKMessageBoxTypesWarning,
    enumSDKMessageBoxTypesError,
    enumSDKMessageBoxTypesQuestion,
  }

  public enum enumSDKMessageBoxButtonGroup
  {
    enumSDKMessageBoxButtonGroupOk,
    enumSDKMessageBoxButtonGroupOkCancel,
    enumSDKMessageBoxButtonGroupYesNo,
    enumSDKMessageBoxButtonGroupYesNoCancel,
    enumSDKMessageBoxButtonGroupRetryAbortIgnore,
    enumSDKMessageBoxButtonGroupAbortRetryIgnore,
  }

  public enum enumSDKMessageBoxButton
  {
    enumSDKMessageBoxButtonUndefined,
    enumSDKMessageBoxButtonAbort,
    enumSDKMessageBoxButtonCancel,
    enumSDKMessageBoxButtonIgnore,
    enumSDKMessageBoxButtonNo,
    enumSDKMessageBoxButtonOk,
    enumSDKMessageBoxButtonRetry,
    enumSDKMessageBoxButtonYes,
  }

  public enum enumSDKStdAttributeObserver
  {
    SDKOBS_VALUE,
    SDKOBS_QNTYUNIT,
    SDKOBS_CONTROLLERUNIT,
    SDKOBS_MENUITEMS,
    SDKOBS_STATUS,
    SDKOBS_VALIDITY,
    SDKOBS_HANDLING,
    SDKOBS_RANGES,
    SDKOBS_VALIDENUMITEMS,
    SDKOBS_ORIENTATION,
    SDKOBS_STARTTIME,
    SDKOBS_STARTMODE,
    SDKOBS_BUTTONMENUITEMS,
    SDKOBS_AVAILABLE,
    SDKOBS_ICON,
    SDKOBS_CUSTOM01,
  }

  public enum enumSDKModBusCommandType
  {
    SDK_MODBUS_ADRESSEDVENDORCOMMAND,
    SDK_MODBUS_READHOLDINGREGISTER,
    SDK_MODBUS_READINPUTREGISTER,
    SDK_MODBUS_WRITEHOLDINGREGISTER,
    SDK_MODBUS_WRITEMULTIPLEHOLDING,
    SDK_MODBUS_READMULTIPLEHOLDING,
    SDK_MODBUS_GETMODBUSIDENTITY,
    SDK_MODBUS_GETCOMMEVENTCOUNTER,
  }

  public interface ISDKDDObjectID
  {
    enumSDKAccessType AccessMode { get; set; }
    int ID { get; set; }
  }

  public interface ISDKAsyncStatus
  {
    object Result { get; set; }
    enumSDKAsyncStatus Status { get; set; }
  }

  public interface ISDKObserverCallback
  {
    void Update(int hCallback, object Value);
  }

  public interface ISDKObserver
  {
    int Attach(int hObserver, ISDKObserverCallback pSDKObserverCallback);
    void Enable(int hCallback);
    void Disable(int hCallback);
    void Detach(int hCallback);
  }

  public interface ISDKObjectObserver
  {
    ISDKObserver GetAttributeObserver(string strProgID);
    ISDKObserver GetStdAttributeObserver(enumSDKStdAttributeObserver idStdAttributeObserver);
  }

  public interface ISDKDDInformation
  {
    int DeviceID { get; }
    string LanguageIdentifier { get; }
    string DDLVersion { get; }
    string DataPath { get; }
    string CompilationTime { get; }
    int ManufacturerID { get; }
    int DeviceVersion { get; }
  }

  public interface ISDKDDInformation3 : ISDKDDInformation
  {
    string DtmDescription { get; }
    string DtmInstanceID { get; }
    string DtmCategoryGroup { get; }
    string Manufacturer { get; }
    string StandardCodePath { get; }
    string DtmVersion { get; }
  }

  public interface ISDKDDProcessing
  {
    void StartMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus);
    void EnterMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExecuteMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus);
    void ExitMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExitMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus);
    void StartWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus);
    void ExitWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus);
    void EnterWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExecuteWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus);
    void ExitWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void StartEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus);
    void EnterEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExecuteEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus);
    void ExitEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExitEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus);
    void StartRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus);
    void EnterRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExecuteRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus);
    void ExitRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus);
    void ExitRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus);
    ISDKDDObjectID GetDDObjectIDFromName(enumSDKAccessType AccessMode, string ObjectName);
    ISDKDDObjectID GetDDObjectIDFromID(enumSDKAccessType AccessMode, int ID);
  }

  public interface ISDKCommClient
  {
  }

  // A HART request object; the comm server accepts it but sends nothing.
  public interface ISDKHProtocol
  {
  }

  public interface ISDKMODBUSProtocol
  {
    int CommandType { get; }
    int MEIType { get; }
    int SubFunction { get; }
    int RegisterStart { get; }
    int RegisterQuantity { get; }
    object RequestData { get; }
    object ReplyData { get; set; }
    int ErrorCode { get; set; }
  }

  public interface ISDKCommServer
  {
    void Attach(ISDKCommClient pCommClient);
    void Detach();
    void RequestExclusive(ISDKAsyncStatus pStatus);
    void ReleaseExclusive();
    void OnPreparedToReleaseCommServer();
    void AsynchronousTransaction(ISDKAsyncStatus pStatus, object data);
    void SynchronousTransaction(ISDKAsyncStatus pStatus, object data);
  }

  public interface ISDKManager
  {
    ISDKCommServer CreateCommunicationObject();
    ISDKDDInformation DDInformation { get; }
    ISDKDDProcessing DDProcessing { get; }
    enumSDKQueryDisconnectResult DestroyModule(string moduleID);
    void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus);
    string GetInstanceRelatedPath();
    string GetProjectRelatedPath();
    ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName);
    ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject);
    void LockGUI();
    void UnlockGUI();
    void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus);
    void RequestModule(string moduleID, ISDKAsyncStatus pSDKAsyncObject);
  }

  public interface ISDKUserInteraction
  {
    enumSDKMessageBoxButton MessageBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault);
    void ProgressBar(string moduleID, string bstrTitle, short sValue, bool bShow);
    void ErrorMessage(string moduleID, string bstrErrorText);
    bool PrivateDialogEnabled();
    enumSDKMessageBoxButton InputBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, object varDefault, out object varResult);
  }

  public interface ISDKOnlineRequest
  {
    void RequestOnlineConnection(string bstrModuleId, bool bRequestsOnlineConnection, ISDKAsyncStatus pAsyncStatus);
  }

  public interface ISDKModule
  {
    void Initialize(string strModuleID, int iFunctionId, string strInitialization, ISDKManager SDKManager);
    void OnConnectionStatusChange(string strBusID, enumSDKConnectionState enStatus);
    void OnLanguageIDChange(string strNewLanguageID);
    enumSDKQueryDisconnectResult QueryDestroyModule(string strModuleID);
    enumSDKQueryDisconnectResult QueryDisconnect();
    void Disconnect();
    object GetPersistentData();
    void SetPersistentData(object oData);
    bool OnIdle(int iCount);
    bool OnPrint(ref object oPrintData, int iType);
    bool OnFdtPrint(ref string strXmlDocument);
    object GetModuleKey();
  }

  // An external resource manager, started by prog id.
  public interface ISDKResource
  {
    string GetLabelResource(int lCookie, string strScope, string strVariableName);
    string GetTooltipResource(int lCookie, string strScope, string strVariableName);
    string GetEnumItemResource(int lCookie, string strScope, string strVariableName, int iIndex);
    object GetRootMenus(int lCookie, string strScope);
    object GetMenuElements(int lCookie, string strScope, string strMenuName);
  }
}
