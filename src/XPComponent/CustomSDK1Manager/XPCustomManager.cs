/*
 * Hosts SDK modules for a DTM. It keeps two template tables, read from an SDK configuration file
 * each time the DTM goes online, and two tables of running modules: GUI modules keyed by invoke id
 * and SDK modules keyed by module name. InitializeComponent must run first: it stores the DTM,
 * communication, business-object and tracer objects and subscribes OnStateChange and
 * OnLanguageIdChange to the DTM delegates. Every start path calls dynActivate, records the module,
 * tells it the connection state and language, and only then calls its Initialize. Connection-state
 * and language changes are forwarded to the running modules, and a running module can veto
 * another's destruction. Resource lookups go to an external resource module when one has been
 * started, otherwise to an internal resource manager created on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

using CWGenericBase;
using CWBaseDefinitions;
using SDKTYPELIBLib;
using CWGenericXPBase;

namespace XPComponent.CustomSDK1Manager
{
    public class XPCustomManager : ISDKManager, ISDKUserInteraction, IComponent, IPacResource, ICompModuleProvider2, ICompModuleProvider
    {
        protected CWBaseDTM DTMModule
        {
            get { return _DTMModule; }
        }

        internal CWTracer Tracer
        {
            get { return _Tracer; }
        }

        /// <summary>
        /// Returns whatever reader is current. OnStateChange replaces the reader on every
        /// going-online transition, so callers should read this property each time rather than keep
        /// the reader.
        /// </summary>
        internal CWXPConfigReader ConfigReader
        {
            get { return m_sdkConfigurator; }
        }

        /// <summary>
        /// Created in InitializeComponent and replaced in OnStateChange. LoadedSuccessfully on it
        /// gates RequestModule, IsHandlingFunction and GetInnerProgID.
        /// </summary>
        private CWXPConfigReader m_sdkConfigurator = null;
        /// <summary>
        /// Upper bound on QueryDisconnect calls while a module keeps answering RetryLater, used by
        /// CloseActiveX and ReleaseSDKModule.
        /// </summary>
        private const int c_iDESTROY_RETRIES = 10;

        /// <summary>
        /// Record for a GUI module. It serves both as a template filled from the configuration,
        /// whose label, function id, online and printable flags feed GetFunctions and
        /// RequestModule, and as the entry for a started module, which uses Module, strInvokeID,
        /// nameModule and bStarted.
        /// </summary>
        public struct SDKGUIModuleDataType
        {
            public ISDKModule Module;
            public System.String nameModule;
            public System.String strProgID;
            public System.String strInitString;
            public System.String strInvokeID;
            public int functionId;
            public bool bStarted;
            public bool bInvolvePrinting;
            public bool bInvolveImportExport;
            public bool bIsOnline;
            public bool bIsPrintable;
            public bool bRequiresOnline;
            public System.String strLabel;
        }

        /// <summary>
        /// Record for a started non-GUI SDK module. nameModule is the key under which it sits in
        /// m_StartedSDKModules, and bStarted guards ReleaseSDKModule.
        /// </summary>
        public struct SDKModuleDataType
        {
            public ISDKModule Module;
            public System.String nameModule;
            public System.String strProgID;
            public System.String strInitString;
            public bool bStarted;
            public bool bInvolvePrinting;
            public bool bInvolveImportExport;
        }

        /// <summary>
        /// Template tables cleared and refilled on going online. The GUI table is keyed by the
        /// module id that RequestModule looks up, and its entries are listed to the host by
        /// GetFunctions.
        /// </summary>
        System.Collections.Hashtable m_GUIModuleTemplates;
        System.Collections.Hashtable m_SDKModuleTemplates;
        /// <summary>
        /// Running GUI modules keyed by invoke id. StartActiveX and StartChannelActiveX add to it
        /// and CloseActiveX removes from it. Hashtable.Add throws ArgumentException if an invoke id
        /// is added twice.
        /// </summary>
        System.Collections.Hashtable m_StartedGUIModules;
        /// <summary>
        /// Running SDK modules keyed by module name. The key "SDKResourceManager" holds the
        /// external resource module when one is running.
        /// </summary>
        System.Collections.Hashtable m_StartedSDKModules;

        /// <summary>
        /// Set once by dynActivate. OnStateChange forwards connection states only after this is
        /// true.
        /// </summary>
        private bool m_bFullyInitialized = false;
        /// <summary>
        /// Created lazily by dynActivateResourceSystem, and only while no external resource ProgID
        /// is stored.
        /// </summary>
        private SDKResourceManager m_InternalResourceManager = null;
        /// <summary>
        /// ProgID of an external resource module, where empty means none. InitializeResourceManager
        /// stores it while the DTM is not connected, and OnStateChange starts it on the next
        /// going-online transition. While it is non-empty, no internal resource manager is created.
        /// </summary>
        private String m_strExternalResourceManager = "";

        CWBaseBusinessObject _BOModule;
        CWBaseComm _CommModule;
        CWBaseDTM _DTMModule;
        CWTracer _Tracer;

        SDKObserverManager m_ObserverManager;
        SDKDDProcessing m_DDProcessing;
        SDKDDInformation m_DDInformation;
        /// <summary>
        /// Set only after the external resource module has started and been cast to ISDKResource.
        /// While it is non-null, the resource getters ask it instead of the internal manager.
        /// </summary>
        ISDKResource m_ExternalResourceManager;

        /// <summary>
        /// Creates the four tables here, so that lookups and enumerations on them work even before
        /// InitializeComponent runs.
        /// </summary>
        public XPCustomManager()
        {
            m_StartedGUIModules = new System.Collections.Hashtable();
            m_StartedSDKModules = new System.Collections.Hashtable();
            m_GUIModuleTemplates = new System.Collections.Hashtable();
            m_SDKModuleTemplates = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Lazy one-time setup run by every start path. On the first call it creates the observer
        /// manager and the data-dictionary processing object, both bound to the business object.
        /// Later calls do nothing. It returns true in every case, so callers' checks on the result
        /// always pass. _BOModule must already be set by InitializeComponent.
        /// </summary>
        private bool dynActivate()
        {
            if (m_bFullyInitialized == false)
            {
                m_bFullyInitialized = true;

                m_ObserverManager = new SDKObserverManager();
                m_ObserverManager.Initialize(_BOModule);

                m_DDProcessing = new SDKDDProcessing();
                m_DDProcessing.Initialize(_BOModule);
            }

            return true;
        }

        /// <summary>
        /// Creates the internal resource manager on the first resource request, but only when no
        /// external ProgID is stored. It reads the language from m_DDInformation, so
        /// InitializeComponent must have run.
        /// </summary>
        private void dynActivateResourceSystem()
        {
            if (m_InternalResourceManager == null && m_strExternalResourceManager == "")
            {
                m_InternalResourceManager = new SDKResourceManager(this);
                m_InternalResourceManager.SetLanguage(m_DDInformation.LanguageIdentifier);
            }
        }

        /// <summary>
        /// Must be called before any other member. It stores the four host objects, creates the
        /// config reader and the data-dictionary information, then hooks the state and language
        /// delegates so later transitions reach OnStateChange and OnLanguageIdChange.
        /// </summary>
        public void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, CWTracer Tracer)
        {
            this._BOModule = BOModule;
            this._DTMModule = DTMModule;
            this._CommModule = CommModule;
            this._Tracer = Tracer;

            // Create a new SDKConfigurator object.
            m_sdkConfigurator = new CWXPConfigReader();

            m_DDInformation = new SDKDDInformation();
            m_DDInformation.InitializeComponents(DTMModule, BOModule);

            this.DTMModule.Delegates.DelegateStateChanged += OnStateChange;
            this.DTMModule.Delegates.DelegateLanguageChanged += OnLanguageIdChange;

        }


        /// <summary>
        /// Tears down in dependency order. Every started SDK module is queried and disconnected
        /// first, then the observer manager, the data-dictionary processing and the data-dictionary
        /// information are released. The host references are nulled last. Running GUI modules are
        /// not touched here.
        /// </summary>
        public void ReleaseComponent()
        {
            foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
            {
                SDKModuleDataType ModuleData = (SDKModuleDataType)item.Value;
                ReleaseSDKModule(ModuleData);
            }

            // Cleared only after the loop, because removing entries from a Hashtable while
            // enumerating it would throw InvalidOperationException.
            m_StartedSDKModules.Clear();

            // Each helper is released only if it was created. The observer manager and
            // DDProcessing exist only after dynActivate, so a manager that never started a module
            // skips them.
            if (m_ObserverManager != null)
            {
                m_ObserverManager.Release();
                m_ObserverManager = null;
            }

            if (m_DDProcessing != null)
            {
                m_DDProcessing.ReleaseComponents();
                m_DDProcessing = null;
            }

            if (m_DDInformation != null)
            {
                m_DDInformation.ReleaseComponents();
                m_DDInformation = null;
            }

            this._Tracer = null;
            this._BOModule = null;
            this._DTMModule = null;
            this._CommModule = null;
        }


        /// <summary>
        /// Reacts to DTM state changes in two stages. On going online it reloads the SDK
        /// configuration and may start the test-tool and external resource modules. Then, once
        /// dynActivate has run, it tells all running GUI and SDK modules about physical-offline,
        /// physical-online, and physical-online-to-online transitions.
        /// </summary>
        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            // When going online load the SDK configuration
            if (newState == FDT_STATE.FS_GOINGONLINE)
            {
                // A fresh reader is created on every going-online transition. The module template
                // tables are cleared and filled again.
                m_sdkConfigurator = new CWXPConfigReader();
                // Both template tables are cleared before loading. If the load fails they stay
                // empty, and GetFunctions and RequestModule then see no configured modules.
                m_GUIModuleTemplates.Clear();
                m_SDKModuleTemplates.Clear();
                // DtmDataPath tells the reader where to load the configuration from. GetModuleInfo
                // fills both tables only when the load returns true.
                if(m_sdkConfigurator.LoadSDKConfig(DTMModule.DtmDataPath) == true)
                    m_sdkConfigurator.GetModuleInfo(m_GUIModuleTemplates, m_SDKModuleTemplates);

                // When the lookup for a window titled "CWTestTool" returns a non-zero handle, the
                // test-tool module is started under the name "SDKTestToolModule". If it already
                // runs, StartSDKModule just returns the existing module.
                if (BaseFunctions.FindWindow(null, "CWTestTool").Equals(System.IntPtr.Zero) == false)
                {
                    if(Tracer.IsEnabled) Tracer.Trace (TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "Connecting to CWTestTool...");
                    StartSDKModule("SDKTestToolModule", "CWTESTTOOL.MODULECP", "", 0);
                }

                // A ProgID stored by InitializeResourceManager while the DTM was disconnected is
                // started here. The Contains check skips this when a module already runs under
                // "SDKResourceManager".
                if (m_strExternalResourceManager != "")
                {
                    if (m_StartedSDKModules.Contains("SDKResourceManager") == false && StartSDKModule("SDKResourceManager", m_strExternalResourceManager, "", 0) != null)
                    {
                        try
                        {
                            // The cast to ISDKResource throws if the started module does not
                            // implement it. The exception is traced and m_ExternalResourceManager
                            // keeps its previous value.
                            SDKModuleDataType sdkModuleData = (SDKModuleDataType)m_StartedSDKModules["SDKResourceManager"];
                            m_ExternalResourceManager = (ISDKResource)sdkModuleData.Module;
                        }
                        catch (Exception e)
                        {
                            Tracer.Exception(TRACE_MODULE.TM_PUBLIC, e);
                        }
                    }
                }
            }


            // Broadcasts start only after dynActivate has run. An empty connection-name string is
            // passed to every module.
            if (m_bFullyInitialized == true)
            {
                // Physical offline sends Offline to all GUI modules first, then to all SDK
                // modules.
                if (newState == FDT_STATE.FS_PHYSICALDEVICEOFFLINE)
                {
                    foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                    {
                        SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOffline);
                    }

                    foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
                    {
                        SDKModuleDataType sdkModuleData = (SDKModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOffline);
                    }
                }
                else if (newState == FDT_STATE.FS_PHYSICALDEVICEONLINE)
                {
                    foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                    {
                        SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStatePhysicalDeviceOnline);
                    }
                    foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
                    {
                        SDKModuleDataType sdkModuleData = (SDKModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStatePhysicalDeviceOnline);
                    }
                }
                else if (oldState == FDT_STATE.FS_PHYSICALDEVICEONLINE && newState == FDT_STATE.FS_ONLINE)
                {
                    foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                    {
                        SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);
                    }

                    foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
                    {
                        SDKModuleDataType sdkModuleData = (SDKModuleDataType)item.Value;
                        sdkModuleData.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);
                    }
                }
            }
        }

        /// <summary>
        /// Channel-scoped variant. It resolves the name through the channel, and the returned
        /// object also records that channel.
        /// </summary>
        public ISDKDDObjectID GetObjectID(XPCustomGUIChannel Channel, enumSDKAccessType enAccessType, string bstrVarName)
        {
            SDKObjectID ret = null;
            int id;

            // An id of 0 from the channel means the name is unknown. The result is then null and
            // the failure is traced.
            if ((id = Channel.GetIdByName(bstrVarName)) != 0)
            {
                ret = new SDKObjectID();
                ret.AccessMode = enAccessType;
                ret.ID = id;
                ret.Channel = Channel;
            }
            else
                if (Tracer.IsEnabled) Tracer.Trace(TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "GetObjectID(2): Failed to find " + bstrVarName);

            return ret;
        }

        /// <summary>
        /// Channel is not used. pDDObject must be an SDKObjectID, such as one from GetObjectID, or
        /// the cast throws InvalidCastException. m_ObserverManager exists only after dynActivate.
        /// </summary>
        public ISDKObjectObserver GetObjectObserver(CWChannel Channel, ISDKDDObjectID pDDObject)
        {
            return m_ObserverManager.GetObjectObserver((SDKObjectID)pDDObject);
        }

        /// <summary>
        /// Registers a GUI module that the host has already created. It picks a unique name, stores
        /// the entry under the invoke id, sends the current connection state and language, and then
        /// calls Initialize with this manager. It returns true whether or not activation ran.
        /// </summary>
        public bool StartActiveX(string moduleProgID, int lFunctionID, string strInvokeId, ISDKModule sdkModule)
        {
            if (dynActivate() == true)
            {
                System.String unusedName;
                int iIncrement = 0;
                bool bNamesUnique;

                // Builds names as the ProgID plus a counter padded to two digits and tries until
                // no running GUI module uses the name. For example, "A.B" gives "A.B01", or
                // "A.B02" if "A.B01" is taken. Beyond 99 the counter is simply longer, such as
                // "A.B100".
                do
                {
                    iIncrement++;
                    bNamesUnique = true;
                    unusedName = moduleProgID + iIncrement.ToString().PadLeft(2, '0');

                    foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                    {
                        SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;

                        if (sdkModuleData.nameModule == unusedName)
                        {
                            bNamesUnique = false;
                            break;
                        }
                    }

                } while (bNamesUnique == false);

                // Takes the init string from the DTM function table. If the function id has no
                // entry, an empty init string is used.
                FunctionInfo.FunctionEntry funcEntry = DTMModule.Functions.GetFunctionEntry(lFunctionID);

                SDKGUIModuleDataType sdkModuleData_loc = new SDKGUIModuleDataType();
                sdkModuleData_loc.nameModule = unusedName;
                sdkModuleData_loc.strProgID = moduleProgID;
                sdkModuleData_loc.strInitString = (funcEntry != null)?funcEntry.InitString:string.Empty;
                sdkModuleData_loc.functionId = lFunctionID;
                sdkModuleData_loc.strInvokeID = strInvokeId;
                sdkModuleData_loc.Module = sdkModule;
                sdkModuleData_loc.bStarted = true;
                // The entry is added before any call into the module, so CloseActiveX and
                // DestroyModule can already find it by invoke id. A duplicate invoke id makes Add
                // throw before the module is notified.
                m_StartedGUIModules.Add(strInvokeId, sdkModuleData_loc);
              
                // Only a physically offline DTM reports Offline. Every other state, including
                // disconnected or starting, reports Online.
                if (DTMModule.CurrentState == FDT_STATE.FS_PHYSICALDEVICEOFFLINE)
                    sdkModule.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOffline);
                else
                    sdkModule.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);

                sdkModule.OnLanguageIDChange(m_DDInformation.LanguageIdentifier);
                // Initialize runs last, after the module already knows its connection state and
                // language. The generated unique name is what DestroyModule later compares
                // against.
                sdkModule.Initialize(unusedName, lFunctionID, sdkModuleData_loc.strInitString, this);
            }

            return true;
        }

        /// <summary>
        /// Closes a GUI module by invoke id. Unknown ids and entries not flagged started are
        /// ignored. lFunctionID is not used.
        /// </summary>
        public void CloseActiveX(Int64 lFunctionID, string strInvokeId)
        {
            enumSDKQueryDisconnectResult qres;
            int iQueryRetries = 0;

            if (m_StartedGUIModules.Contains(strInvokeId))
            {
                SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)m_StartedGUIModules[strInvokeId];
                if (sdkModuleData.bStarted)
                {
                    iQueryRetries = 0;
                    qres = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultRetryLater;
                    // Repeats QueryDisconnect only while the module answers RetryLater. With
                    // c_iDESTROY_RETRIES at 10, the post-increment check passes for counts 0 to 9,
                    // so there are at most ten calls.
                    while (qres != enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk && qres == enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultRetryLater && iQueryRetries++ < c_iDESTROY_RETRIES)
                        qres = sdkModuleData.Module.QueryDisconnect();

                    // Disconnect is called whatever the last answer was, including NotOk or
                    // RetryLater after the retries ran out.
                    sdkModuleData.Module.Disconnect();

                    sdkModuleData.bStarted = false;
                    sdkModuleData.Module = null;
                    // Removal by invoke id takes the module out of later state and language
                    // broadcasts.
                    m_StartedGUIModules.Remove(strInvokeId);
                }
            }
        }

        /// <summary>
        /// Channel variant of StartActiveX. It links the channel back to this manager, stores the
        /// entry under the invoke id, and initializes the module with the channel wrapper as its
        /// manager instead of this object.
        /// </summary>
        public bool StartChannelActiveX(XPCustomGUIChannel Channel, SDKChannelWrapper ChannelWrapper, string moduleProgID, int lFunctionID, string strInvokeId, ISDKModule sdkModule)
        {
            string progId = moduleProgID;
            if (dynActivate() == true)
            {
                Channel.XPManager = this;

                // The module name is the function id in decimal, for example 42 gives "42". It is
                // not made unique, unlike the names from StartActiveX.
                String uniqueName = String.Format("{0}", lFunctionID);
                SDKGUIModuleDataType sdkModuleData_loc = new SDKGUIModuleDataType();
                sdkModuleData_loc.nameModule = uniqueName;
                sdkModuleData_loc.strProgID = "";
                sdkModuleData_loc.strInitString = "";
                sdkModuleData_loc.functionId = lFunctionID;
                sdkModuleData_loc.strInvokeID = strInvokeId;
                sdkModuleData_loc.Module = sdkModule;
                sdkModuleData_loc.bStarted = true;
                m_StartedGUIModules.Add(strInvokeId, sdkModuleData_loc);

                if (DTMModule.CurrentState == FDT_STATE.FS_PHYSICALDEVICEOFFLINE)
                    sdkModule.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOffline);
                else
                    sdkModule.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);

                sdkModule.OnLanguageIDChange(m_DDInformation.LanguageIdentifier);

                String initString = "";
                // Initialize receives the caller's ProgID as its name argument and an empty init
                // string.
                sdkModule.Initialize(progId, lFunctionID, initString, ChannelWrapper);
            }

            return true;
        }

        /// <summary>
        /// Channel modules share the GUI table with StartActiveX modules, so the same close logic
        /// applies.
        /// </summary>
        public void CloseChannelActiveX(Int64 lFunctionID, string strInvokeId)
        {
            CloseActiveX(lFunctionID, strInvokeId);
        }

        /// <summary>
        /// Resolves a COM ProgID to a type and hands off to the type-based overload. An
        /// unregistered ProgID makes GetTypeFromProgID return null, and a lookup that throws is
        /// traced. In both cases null is returned without attempting a start.
        /// </summary>
        internal ISDKModule StartSDKModule(string strModuleName, string strModuleProgID, string strInitString, Int64 lFlags )
        {
            ISDKModule ret = null;
            System.Type moduleType = null;

            try
            {
                moduleType = System.Type.GetTypeFromProgID(strModuleProgID);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_GENERAL, e);
            }

            if (moduleType != null)
                ret = StartSDKModule(strModuleName, moduleType, strModuleProgID, strInitString, lFlags);

            return ret;
        }

        /// <summary>
        /// Starts a module once per name. An existing name returns the running module without
        /// calling Initialize again. Otherwise it creates the COM object, checks that it implements
        /// ISDKModule, records it, and sends the connection state, language and Initialize. It
        /// returns null on any failure, including when dynActivate has not run.
        /// </summary>
        internal ISDKModule StartSDKModule(string strModuleName, System.Type moduletype, string strModuleProgID, string strInitString, Int64 lFlags )
        {
            ISDKModule ret = null;
            System.Object comObject = null;

            if (Tracer.IsEnabled) Tracer.Trace (TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "Starting SDKModule " + strModuleName + " [" + strModuleProgID + "]");

            if (dynActivate() == true)
            {
                // The name alone decides reuse. A second call with the same name but a different
                // ProgID or type returns the first module.
                if (m_StartedSDKModules.Contains(strModuleName))
                {
                    SDKModuleDataType sdkModuleData = (SDKModuleDataType)m_StartedSDKModules[strModuleName];
                    ret = sdkModuleData.Module; 
                }
                else
                {
                    try
                    {
                        // CreateInstance failures, such as an unregistered class, are traced, and
                        // the else branch further down reports them.
                        comObject = System.Activator.CreateInstance(moduletype);
                    }
                    catch (System.Exception exception)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_GENERAL, exception);
                        comObject = null;
                    }

                    if (comObject != null)
                    {
                        SDKModuleDataType sdkModuleData_loc = new SDKModuleDataType();
                        try
                        {
                            sdkModuleData_loc.nameModule = strModuleName;
                            sdkModuleData_loc.strProgID = strModuleProgID;
                            sdkModuleData_loc.strInitString = strInitString;
                            sdkModuleData_loc.bStarted = true;
                            // The cast throws InvalidCastException when the object is not an
                            // ISDKModule. Module then stays null, and the module is neither added
                            // nor initialized.
                            ret = (ISDKModule)comObject;
                            sdkModuleData_loc.Module = ret;
                        }
                        catch (System.Exception exception)
                        {
                            Tracer.Exception(TRACE_MODULE.TM_GENERAL, exception);
                            sdkModuleData_loc.Module = null;
                        }

                        if (sdkModuleData_loc.Module != null)
                        {
                            // The entry is added before Initialize, so a lookup by this name
                            // during the module's initialization already finds it.
                            m_StartedSDKModules.Add(strModuleName, sdkModuleData_loc);
                            if (DTMModule.CurrentState == FDT_STATE.FS_PHYSICALDEVICEOFFLINE)
                                sdkModuleData_loc.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOffline);
                            else
                                sdkModuleData_loc.Module.OnConnectionStatusChange("", enumSDKConnectionState.enumSDKConnectionStateOnline);

                            sdkModuleData_loc.Module.OnLanguageIDChange(m_DDInformation.LanguageIdentifier);
                            // Unlike GUI modules, SDK modules receive -1 as function id and this
                            // manager as their host. The ProgID, not the module name, is passed as
                            // the name argument.
                            sdkModuleData_loc.Module.Initialize(strModuleProgID, -1, strInitString, this);
                            
                            if(Tracer.IsEnabled)Tracer.Trace (TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "SDKModule " + strModuleName + " [" + strModuleProgID + "] successfully initialized");
                        }
                        else
                        {
                            // Reached when the object was created but does not implement
                            // ISDKModule. Nothing is added and null is returned.
                            if (Tracer.IsEnabled)
                            {
                                Tracer.Error (TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "SDKModule " + strModuleName + " [" + strModuleProgID + "] could not be initialized");
                                Tracer.Trace(TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "Perhaps the control is not an SDKModule or it is a .net based SDKModule with wrong SDKTypeLib reference");
                            }
                        }
                    }
                    else
                    {
                        // Reached when CreateInstance failed or returned null.
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Error (TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "SDKModule " + strModuleName + " [" + strModuleProgID + "] could not be initialized");
                            Tracer.Trace(TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "Perhaps the control is not registered");
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Both overloads pass change notifications to the observer manager, which exists only
        /// after dynActivate has run.
        /// </summary>
        public void ShowObject(enumSDKAccessType AccessType, CWGenericDataType changedObject)
        {
            m_ObserverManager.ShowObject(AccessType, changedObject);
        }

        public void ShowObject(XPCustomGUIChannel Channel, enumSDKAccessType AccessType, CWGenericDataType changedObject)
        {
            m_ObserverManager.ShowObject(Channel, AccessType, changedObject);
        }


        /// <summary>
        /// Converts the numeric language id to the DTM language string once and sends it to every
        /// running GUI module, then every running SDK module, and finally the internal resource
        /// manager if one exists. An external resource module is told only through its
        /// OnLanguageIDChange call as a running SDK module.
        /// </summary>
        public void OnLanguageIdChange(int langId)
        {
            string stLanguageString = _DTMModule.GetLangStringFromLangId(langId);
            foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
            {
                SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                sdkModuleData.Module.OnLanguageIDChange(stLanguageString);
            }

            foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
            {
                SDKModuleDataType sdkModuleData = (SDKModuleDataType)item.Value;
                sdkModuleData.Module.OnLanguageIDChange(stLanguageString);
            }

            if (m_InternalResourceManager != null)
                m_InternalResourceManager.SetLanguage(stLanguageString);
        }

        /// <summary>
        /// Stores or starts an external resource module depending on the DTM state. In the four
        /// not-connected states it only remembers the ProgID for the next going-online transition
        /// and returns true. Otherwise it starts the module at once and returns true only when the
        /// module started and casts to ISDKResource.
        /// </summary>
        internal bool InitializeResourceManager(string strProgId)
        {
            bool bRes = false;

            if (DTMModule.CurrentState == FDT_STATE.FS_OFFLINE ||
                DTMModule.CurrentState == FDT_STATE.FS_DISCONNECTED ||
                DTMModule.CurrentState == FDT_STATE.FS_DTMSTARTING ||
                DTMModule.CurrentState == FDT_STATE.FS_SHUTDOWN)
            {
                m_strExternalResourceManager = strProgId;
                bRes = true;
            }
            else
            {
                // When a module already runs under "SDKResourceManager", nothing is started and
                // the result stays false.
                if (m_StartedSDKModules.Contains("SDKResourceManager") == false && StartSDKModule("SDKResourceManager", strProgId, "", 0) != null)
                {
                    try
                    {
                        SDKModuleDataType sdkModuleData = (SDKModuleDataType)m_StartedSDKModules["SDKResourceManager"];
                        m_ExternalResourceManager = (ISDKResource)sdkModuleData.Module;
                        bRes = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_GENERAL, e);
                    }
                }
            }

            return bRes;
        }

        /// <summary>
        /// Returns a label from the external resource module if one is set, else from the internal
        /// manager created on demand. It falls back to an empty string when neither is available.
        /// 140972 is passed unchanged as the first argument to the external module.
        /// </summary>
        public String GetResourceLabel(string strScope, string strVariableName)
        {
            String ret = "";
            if (m_ExternalResourceManager==null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = m_InternalResourceManager.GetLabelResource(strScope, strVariableName);
            }
            else
                ret = m_ExternalResourceManager.GetLabelResource(140972, strScope, strVariableName);
           
            return ret;
        }

        /// <summary>
        /// Same routing as GetResourceLabel, but for tooltip text. It also returns an empty string
        /// when no manager is available.
        /// </summary>
        public String GetResourceDescription(string strScope, string strVariableName)
        {
            String ret = "";
            if (m_ExternalResourceManager==null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = m_InternalResourceManager.GetTooltipResource(strScope, strVariableName);
            }
            else
                ret = m_ExternalResourceManager.GetTooltipResource(140972, strScope, strVariableName);
          
            return ret;
        }

        /// <summary>
        /// Same routing as GetResourceLabel for one enumeration entry by index. Unlike the label
        /// and description, it returns null when no manager is available.
        /// </summary>
        public String GetResourceEnumItem(string strScope, string strVariableName, int iIndex)
        {
            String ret = null;
            if (m_ExternalResourceManager==null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = m_InternalResourceManager.GetEnumItemResource(strScope, strVariableName, iIndex);
            }
            else
                ret = m_ExternalResourceManager.GetEnumItemResource(140972, strScope, strVariableName, iIndex);
            
            return ret;
        }

        /// <summary>
        /// Same routing for the root menu names of a scope. The untyped result is cast to String[],
        /// which throws InvalidCastException if the manager returns another shape. It returns null
        /// when no manager is available.
        /// </summary>
        public String[] GetRootMenus(String strScope)
        {
            String[] ret = null;
            if (m_ExternalResourceManager==null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = (String[])m_InternalResourceManager.GetRootMenus(strScope);
            }
            else
                ret = (String[])m_ExternalResourceManager.GetRootMenus(140972, strScope);

            return ret;
        }

        /// <summary>
        /// Same routing for a menu's elements, cast to a two-dimensional string array. It returns
        /// null when no manager is available.
        /// </summary>
        public String[,] GetMenuElements(String strScope, String strMenuName )
        {
            String[,] ret = null;
            if (m_ExternalResourceManager==null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = (String[,])m_InternalResourceManager.GetMenuElements(strScope, strMenuName);
            }
            else
                ret = (String[,])m_ExternalResourceManager.GetMenuElements(140972, strScope, strMenuName);
            
            return ret;
        }

        /// <summary>
        /// Consults only the internal manager. When an external resource module is set, the result
        /// stays null.
        /// </summary>
        public int[] GetEnumItems(String strObjectName)
        {
            int[] ret = null;
            if (m_ExternalResourceManager == null)
            {
                dynActivateResourceSystem();
                if (m_InternalResourceManager != null)
                    ret = m_InternalResourceManager.GetEnumItems(strObjectName);
            }
            return ret;
        }


        // ISDKManager interface members
        public ISDKDDProcessing DDProcessing
        {
            // Null until dynActivate has run and again after ReleaseComponent.
            get
            {
                return m_DDProcessing;
            }
        }

        public void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus)
        {
        }

        /// <summary>
        /// Each call returns a new communication server wrapping the same communication module.
        /// </summary>
        public ISDKCommServer CreateCommunicationObject()
        {
            return new SDKCommServer(_CommModule);
        }

        public void UnlockGUI()
        {
        } 

        /// <summary>
        /// Resolves a variable name in the business object. DTM-to-FDT access looks in the offline
        /// dataset and every other access type looks in the device dataset. The resulting object
        /// carries no channel.
        /// </summary>
        public ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName)
        {
            SDKObjectID ret = null;
            int id;

            if (enAccessType == enumSDKAccessType.enumSDKAccessTypeDTM2FDT)
                id = _BOModule.GetIdByName(DATASET.DS_OFFLINE, bstrVarName);
            else
                id = _BOModule.GetIdByName(DATASET.DS_DEVICE, bstrVarName);
            
            // An id of 0 means the name was not found. The result is then null, and this trace
            // runs without first checking Tracer.IsEnabled.
            if (id != 0)
            {
                ret = new SDKObjectID();
                ret.AccessMode = enAccessType;
                ret.ID = id;
            }
            else
                Tracer.Trace(TRACE_MODULE.TM_GENERAL, TRACE_LEVEL.TL_ERROR, "GetObjectID: Failed to find " + bstrVarName);

            return ret;
        }


        public ISDKDDInformation DDInformation
        {
            // Created in InitializeComponent and null after ReleaseComponent.
            get
            {
                return m_DDInformation;
            }
        }

        /// <summary>
        /// Serves a module request in priority order. A GUI template asks the host to open the
        /// ActiveX, a running SDK module is returned at once with Success, and a module id found in
        /// the loaded configuration is started and returned with Running. If no branch applies,
        /// pSDKAsyncObject is left untouched.
        /// </summary>
        public void RequestModule(string moduleID, ISDKAsyncStatus pSDKAsyncObject)
        {
            String progId;
            String InvokeId = "";

            if (m_GUIModuleTemplates.Contains(moduleID))
            {
                // modules accessible from the GUI
                SDKGUIModuleDataType infoEntry = (SDKGUIModuleDataType)m_GUIModuleTemplates[moduleID];
                // Only the open request is made here. The GUI module arrives later through
                // StartActiveXModule, and pSDKAsyncObject gets no result or status in this branch.
                DTMModule.ActiveX.OpenActiveXRequest(infoEntry.functionId, ref InvokeId);
            }
            else if (m_StartedSDKModules.Contains(moduleID) == true)
            {
                // module already started
                SDKModuleDataType infoEntry = (SDKModuleDataType)m_StartedSDKModules[moduleID];
                // An already running module wins over the configuration, so a second request never
                // starts a second instance.
                pSDKAsyncObject.Result = infoEntry.Module;
                pSDKAsyncObject.Status = enumSDKAsyncStatus.enumSDKAsyncStatusSuccess;
            }
            else if (ConfigReader.LoadedSuccessfully && (progId = ConfigReader.GetSDKProgIdByModuleId(moduleID)) != "")
            {
                // modules from the SDK configuration
                ISDKModule mod;
                // An empty ProgID from the configuration skips this branch. The module id also
                // becomes the name under which the module is stored.
                if ((mod = StartSDKModule(moduleID, progId,"",0)) != null)
                {
                    // GetComInterfaceForObject adds a reference to the ISDKModule interface
                    // pointer, GetObjectForIUnknown wraps that pointer, and Release drops the
                    // extra reference. The caller therefore receives an object for the ISDKModule
                    // interface.
                    IntPtr p = Marshal.GetComInterfaceForObject(mod, typeof(ISDKModule));
                    object ret = Marshal.GetObjectForIUnknown(p);
                    Marshal.Release(p);
                    pSDKAsyncObject.Result = ret;
                    pSDKAsyncObject.Status = enumSDKAsyncStatus.enumSDKAsyncStatusRunning;
                }
                else
                {
                    // trigger error
                    pSDKAsyncObject.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                }
            }
        }

        public void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus)
        {
        }

        public string GetInstanceRelatedPath()
        {
            return "";
        }

        public string GetProjectRelatedPath()
        {
            return null;
        }

        public void LockGUI()
        {
        } 

        public ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject)
        {
            return m_ObserverManager.GetObjectObserver((SDKObjectID)pDDObject);
        }

        /// <summary>
        /// Tries to destroy a module by id. For a running SDK module, every other running SDK
        /// module and then every running GUI module is asked through QueryDestroyModule, and any
        /// NotOk answer vetoes with NotOk. Otherwise the module is released and removed, returning
        /// Ok. Ids not in the SDK table are matched against GUI module names instead.
        /// </summary>
        public enumSDKQueryDisconnectResult DestroyModule(string moduleID)
        {
            enumSDKQueryDisconnectResult ret = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultNotOk;

            if (m_StartedSDKModules.Contains(moduleID))
            {
                SDKModuleDataType sdkModuleData = (SDKModuleDataType)m_StartedSDKModules[moduleID];

                bool bCanClose = true;

                // check with other sdk modules first
                foreach (System.Collections.DictionaryEntry item in m_StartedSDKModules)
                {
                    SDKModuleDataType sdkModuleDataTmp = (SDKModuleDataType)item.Value;
                    // The module being destroyed is skipped by name, so it cannot veto itself.
                    // Entries without a module are skipped too.
                    if (sdkModuleDataTmp.bStarted && sdkModuleDataTmp.Module != null && sdkModuleDataTmp.nameModule != sdkModuleData.nameModule)
                    {
                        if (sdkModuleDataTmp.Module.QueryDestroyModule(sdkModuleData.nameModule) == enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultNotOk)
                        {
                            bCanClose = false;
                            break;
                        }
                    }
                }

                if (bCanClose == true)
                {
                    // check with GUI modules then
                    foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                    {
                        SDKGUIModuleDataType ModuleData = (SDKGUIModuleDataType)item.Value;
                        if (ModuleData.bStarted && ModuleData.Module != null && ModuleData.Module.QueryDestroyModule(sdkModuleData.nameModule) == enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultNotOk)
                        {
                            bCanClose = false;
                            break;
                        }
                    }
                }

                if (bCanClose == true)
                {
                    // order is important, as usually the query disconnect releases objects, that could trigger
                    // a CWMT_OBJECTACCESS. As the SDKModule is still there, these can be translated to OnObjectValueChange and int turn trigger
                    // accesses to objects that are no longer valid
                    ReleaseSDKModule(sdkModuleData);

                    // Removal happens only after ReleaseSDKModule has queried and disconnected the
                    // module.
                    m_StartedSDKModules.Remove(moduleID);

                    ret = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk;
                }
            }
            else
            {
                // For GUI modules the id is compared with the generated name, such as "A.B01" or a
                // function-id string, not the invoke id. Ok only means the host was asked to close
                // the module. An unknown id returns NotOk.
                foreach (System.Collections.DictionaryEntry item in m_StartedGUIModules)
                {
                    SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                    if (sdkModuleData.nameModule == moduleID)
                    {
                        _DTMModule.ActiveX.CloseActiveXRequest(sdkModuleData.strInvokeID);
                        ret = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Translates SDK message-box enums to the DTM's enums, shows the box through the DTM
        /// dialog, and translates the pressed button back. moduleID is not used.
        /// </summary>
        public enumSDKMessageBoxButton MessageBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault)
        {
            MSGBOXTYPE eType = MSGBOXTYPE.MT_UNDEFINED;
            MSGBOXBTNGROUP eButtons = MSGBOXBTNGROUP.MBG_UNDEFINED;
            MSGBOXBTN eDefault = MSGBOXBTN.FDT_BUTTON_UNDEFINED;

            // Values without a case keep the UNDEFINED defaults set above and are passed to the
            // dialog as such.
            switch (enType)
            {
                case enumSDKMessageBoxTypes.enumSDKMessageBoxTypesInformation: eType = MSGBOXTYPE.MT_INFORMATION; break;
                case enumSDKMessageBoxTypes.enumSDKMessageBoxTypesWarning : eType = MSGBOXTYPE.MT_WARNING; break;
                case enumSDKMessageBoxTypes.enumSDKMessageBoxTypesError: eType = MSGBOXTYPE.MT_ERROR; break;
                case enumSDKMessageBoxTypes.enumSDKMessageBoxTypesQuestion: eType = MSGBOXTYPE.MT_QUESTION; break;
            }

            switch (enButtons)
            {
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOk: eButtons = MSGBOXBTNGROUP.MBG_OK; break;
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupOkCancel: eButtons = MSGBOXBTNGROUP.MBG_OK_CANCEL; break;
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNo: eButtons = MSGBOXBTNGROUP.MBG_YES_NO; break;
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupYesNoCancel: eButtons = MSGBOXBTNGROUP.MBG_YES_NO_CANCEL; break;
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupRetryAbortIgnore: eButtons = MSGBOXBTNGROUP.MBG_RETRY_ABORT_IGNORE; break;
                case enumSDKMessageBoxButtonGroup.enumSDKMessageBoxButtonGroupAbortRetryIgnore: eButtons = MSGBOXBTNGROUP.MBG_ABORT_RETRY_IGNORE; break;
            }

            switch (enDefault)
            {
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonAbort: eDefault = MSGBOXBTN.FDT_BUTTON_ABORT; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonCancel: eDefault = MSGBOXBTN.FDT_BUTTON_CANCEL; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonIgnore: eDefault = MSGBOXBTN.FDT_BUTTON_IGNORE; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonNo: eDefault = MSGBOXBTN.FDT_BUTTON_NO; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonOk: eDefault = MSGBOXBTN.FDT_BUTTON_OK; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonRetry: eDefault = MSGBOXBTN.FDT_BUTTON_RETRY; break;
                case enumSDKMessageBoxButton.enumSDKMessageBoxButtonYes: eDefault = MSGBOXBTN.FDT_BUTTON_YES; break;
            }

            enumSDKMessageBoxButton ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonUndefined;
            // A button outside the seven mapped values comes back as Undefined.
            switch (DTMModule.Dialog.FdtMessageBox(bstrText, eType, eButtons, eDefault))
            {
                case MSGBOXBTN.FDT_BUTTON_ABORT: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonAbort; break;
                case MSGBOXBTN.FDT_BUTTON_CANCEL: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonCancel; break;
                case MSGBOXBTN.FDT_BUTTON_IGNORE: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonIgnore; break;
                case MSGBOXBTN.FDT_BUTTON_NO: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonNo; break;
                case MSGBOXBTN.FDT_BUTTON_OK: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonOk; break;
                case MSGBOXBTN.FDT_BUTTON_RETRY: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonRetry; break;
                case MSGBOXBTN.FDT_BUTTON_YES: ret = enumSDKMessageBoxButton.enumSDKMessageBoxButtonYes; break;
            }

            return ret;
        }

        /// <summary>
        /// Forwards to the DTM progress event. moduleID is not used, and the same holds for
        /// ErrorMessage.
        /// </summary>
        public void ProgressBar(string moduleID, string bstrTitle, Int16 sValue, bool bShow)
        {
            DTMModule.Events.OnProgress(bstrTitle, sValue, bShow);
        }

        public void ErrorMessage(string moduleID, string bstrErrorText)
        {
            DTMModule.Events.OnErrorMessage(bstrErrorText);
        }

        public bool PrivateDialogEnabled()
        {
            return DTMModule.IsPrivateDialogEnabled;
        }

        public enumSDKMessageBoxButton InputBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, object varDefault, out object varResult)
        {
            varResult = null;
            return enumSDKMessageBoxButton.enumSDKMessageBoxButtonUndefined;
        }

        /// <summary>
        /// Registers one user function per GUI template with the host. The online flag picks the
        /// status and dataset, and the printable flag adds the print feature. For example, a
        /// template with both flags set yields FDT_S_FUNC_DEVICEONLINE, DS_DEVICE and
        /// PRIVATE_DIALOG combined with PRINT_FUNC.
        /// </summary>
        public void GetFunctions(ref FunctionInfo FuncInfo)
        {
            foreach (System.Collections.DictionaryEntry item in m_GUIModuleTemplates)
            {
                SDKGUIModuleDataType sdkModuleData = (SDKGUIModuleDataType)item.Value;
                STATUS fdtStatus;
                // Every template gets the private-dialog feature, whatever its flags.
                FEATURE fdtFeatures = FEATURE.FDT_FEATURE_PRIVATE_DIALOG;
                DATASET fdtDataset;

                if (sdkModuleData.bIsOnline == true)
                {
                    fdtStatus = STATUS.FDT_S_FUNC_DEVICEONLINE;
                    fdtDataset = DATASET.DS_DEVICE;
                }
                else
                {
                    fdtStatus = STATUS.FDT_S_FUNC_OFFLINE;
                    fdtDataset = DATASET.DS_OFFLINE;
                }

                if (sdkModuleData.bIsPrintable == true)
                    fdtFeatures |= FEATURE.FDT_FEATURE_PRINT_FUNC;

                // The generated module name is passed as the function's second argument and the
                // label as the first. An empty string fills the third argument.
                FuncInfo.AddUserFunction(sdkModuleData.strLabel, sdkModuleData.nameModule, "", sdkModuleData.functionId, fdtStatus, fdtFeatures, sdkModuleData.strProgID, sdkModuleData.strInitString, fdtDataset);
            }
        }
        // ICompModuleProvider2 interface members

        public bool IsHandlingFunction(int functionId)
        {
            // handles all function Ids, to provide proper resolving of Inner ProgIds
            bool bRet = false;
            // Claims any function id as soon as a configuration has loaded, and no id otherwise.
            if (ConfigReader.LoadedSuccessfully == true)
                bRet = true;

            return bRet;
        }

        public System.String GetOuterProgID(int functionId)
        {
            return null;
        }

        public System.String GetOuterGuid(int functionId)
        {
            return null;
        }

        /// <summary>
        /// Looks the ProgID up in the SDK configuration using the function id in decimal, for
        /// example 7 becomes "7". If that gives null or empty, it falls back to the ProgID in the
        /// DTM function table. The fallback dereferences the entry without a null check, so an id
        /// with no entry throws NullReferenceException.
        /// </summary>
        public System.String GetInnerProgID(int functionId)
        {
            String innerProgId = null;

            if (ConfigReader.LoadedSuccessfully == true)
                innerProgId = ConfigReader.GetSDKProgId(functionId.ToString());

            if (innerProgId == null || innerProgId == "")
                innerProgId = _DTMModule.Functions.GetFunctionEntry(functionId).ProgID;

            return innerProgId;
        }

        /// <summary>
        /// Accepts exactly the controls that implement ISDKModule.
        /// </summary>
        public bool IsHandlingControl(object ctrlInner)
        {
            return (ctrlInner is ISDKModule)==true;
        }

        /// <summary>
        /// Wraps StartActiveX and turns any exception into false after tracing it. That includes
        /// the InvalidCastException for a control that is not an ISDKModule and a duplicate invoke
        /// id.
        /// </summary>
        public bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner)
        {
            bool bRet = false;
            try
            {
                StartActiveX(strModuleProgId, functionId, invokeId, (ISDKModule)ctrlInner);
                bRet = true;
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_PUBLIC, e);
            }
            return bRet;
        }

        /// <summary>
        /// Always reports true, including for unknown invoke ids, which CloseActiveX ignores.
        /// </summary>
        public bool CloseActiveXModule(int functionId, string strInvokeId)
        {
            CloseActiveX(functionId, strInvokeId);
            return true;
        }

        /// <summary>
        /// Reports only whether a module is running under the name afterwards, counting an already
        /// running one.
        /// </summary>
        public bool StartModule(string strModuleName, string strModuleProgID, string strInitString, Int64 lFlags)
        {
            return (StartSDKModule(strModuleName, strModuleProgID, strInitString, lFlags) != null);
        }

        /// <summary>
        /// Explicit ICompModuleProvider2 overload that starts from a type. The ProgID is left
        /// empty, so the module's Initialize receives an empty name argument.
        /// </summary>
        bool ICompModuleProvider2.StartModule(string strModuleName, System.Type moduletype, string strInitString, Int64 lFlags)
        {
            return (StartSDKModule(strModuleName, moduletype, "", strInitString, lFlags) != null);
        }


        // helper functions
            
        private void ReleaseSDKModule(SDKModuleDataType ModuleData)
        {
            // Releases a module only if its entry is flagged started. It asks QueryDisconnect up
            // to c_iDESTROY_RETRIES times while the answer is RetryLater, then calls Disconnect
            // regardless of the final answer. The caller removes the entry from the table.
            if (ModuleData.bStarted == true)
            {
                enumSDKQueryDisconnectResult qres;
                int iQueryRetries = 0;
                qres = enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultRetryLater;
                while (qres != enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk && qres == enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultRetryLater && iQueryRetries++ < c_iDESTROY_RETRIES)
                    qres = ModuleData.Module.QueryDisconnect();

                // Disconnect runs even after a NotOk answer, so callers that need a veto must ask
                // QueryDestroyModule before coming here, as DestroyModule does.
                ModuleData.Module.Disconnect();
                ModuleData.bStarted = false;
                ModuleData.Module = null;
            }
        }
    }
}
