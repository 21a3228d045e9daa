using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.IO;


using CWGenericBase;
using CWBaseDefinitions;



namespace XPComponent.CustomSDK1Manager
{
    /// <summary>
    /// Observer of a data object value.
    /// </summary>
    public class SDKObserverValue : SDKObserver
	{
		// Value of the data object before the update:	
		object		m_OldValue = null;
	
		/// <summary>
		/// Construtor. Used to create a data object value observer.
		/// </summary>
		public SDKObserverValue()
		{
		}

		public override void ShowObject(CWGenericDataType changedObject)
		{
			object Value = PreUpdateValue(changedObject.Value);
			//m_OldValue is null when Update never made.
			//To prevent object from being updated too many times the object should be updated only if
			//the value is different after now. This can be tested by saving the value in the variable
			//and comparing it with the NEW value.
			if(!m_bUpdated || Value != m_OldValue)
			{
				// The value is stored before any handler runs, so a handler that re-enters with
				// the same value finds it already recorded.
				m_OldValue = Value; //StoreOldValue
				m_bUpdated = true;
				m_bUpdating = true;
				ModuleInfoType   ModuleInfo;
				// The handlers are run over a copy of Modules, so an Update handler can change
				// Modules without breaking this enumeration. Removals are marked with bToRemove
				// and carried out afterwards by RemoveDirtyObservers.
				ModulesUpdate = (Hashtable)Modules.Clone();
				IDictionaryEnumerator iDictEnum = ModulesUpdate.GetEnumerator();
				while(iDictEnum.MoveNext())
				{
					ModuleInfo = (ModuleInfoType)iDictEnum.Value;
					if(ModuleInfo.bEnabled)
					{
						//Dictionary with items to be removed from Modules Hashtable is possible to fill in Update procedure, then
                        if (ModuleInfo.bToRemove == false) Update(ModuleInfo, m_OldValue);
					}
				}
				m_bUpdating = false;
				// This runs only after m_bUpdating is cleared, so entries marked for removal
				// during the loop are dropped once the loop has ended.
				RemoveDirtyObservers();
			}
		}
        public override void Enable(int hCallback)
        {
            ModuleInfoType ModuleInfo;
            // Comparing the counter before and after base.Enable shows whether this call really
            // enabled a connection. A repeated or refused enable leaves the counter unchanged and
            // triggers no update.
            long lEnabledCounterOld = m_lEnabledCounter;
            base.Enable(hCallback);
            if (lEnabledCounterOld < m_lEnabledCounter)
            {
                ModuleInfo = (ModuleInfoType)Modules[hCallback];
                //Update object after enabling connection. Pass OldValue
                Update(ModuleInfo, m_OldValue);
                // The value-change delegate is subscribed only when the first connection is
                // enabled, so Update is attached to the data object once.
                if (m_lEnabledCounter == 1)
                {
                    m_DataObject.ValueGUIDelegates += new ValueChanged(this.Update);
                }
            }
        }
        
        public override void Disable(int hCallback)
        {
            base.Disable(hCallback);
            if(m_lEnabledCounter == 0)
            {
                // When the last connection is disabled the delegate is unsubscribed. A new
                // delegate for the same target and method compares equal, so this removes the one
                // added in Enable.
                m_DataObject.ValueGUIDelegates -= new ValueChanged(this.Update);
            }
		} 
     
        /// <summary>
        /// Method of the CSDKObserver object. Deletes connetion passed as a parameter.
        /// </summary>
        /// <param name="hCallback">connection to be deleted.</param>
        
        public override void Detach(int hCallback)
        {
            base.Detach(hCallback);
            // Once no modules remain attached, the delegate is also unsubscribed here.
            if(Modules.Count == 0)
            {
                m_DataObject.ValueGUIDelegates -= new ValueChanged(this.Update);
            }
        }

        public void Update(object updateValue)
        {
            object Value = PreUpdateValue(updateValue);
            //m_OldValue is null when Update never made.
            //To prevent object from being updated too many times the object should be updated only if
            //the value is different after now. This can be tested by saving the value in the variable
            //and comparing it with the NEW value.
            if (Value != m_OldValue || !m_bUpdated)
            {
                    // This works like ShowObject, but it is the delegate fired by the data object.
                    // It takes the raw value rather than a data object.
                    ModulesUpdate = (Hashtable)Modules.Clone();
                    ModuleInfoType ModuleInfo;
                    IDictionaryEnumerator iDictEnum = ModulesUpdate.GetEnumerator();
                    m_OldValue = Value; //StoreOldValue
                    m_bUpdated = true;
                    m_bUpdating = true;
                    while (iDictEnum.MoveNext())
                    {
                       ModuleInfo = (ModuleInfoType)iDictEnum.Value;
                       if (ModuleInfo.bEnabled)
                       {
                           //Dictionary with items to be removed from Modules Hashtable is possible to fill in Update procedure, then
                           if (ModuleInfo.bToRemove == false) Update(ModuleInfo, Value);
                       }
                    }
                    m_bUpdating = false;
                    RemoveDirtyObservers();
            }
        }

		/// <summary>
		/// Returns the value as views should see it. Numeric types with a ScalingFactor are scaled,
		/// ASCII strings with padding lose their trailing pad characters, and everything else,
		/// including null, passes through unchanged.
		/// </summary>
		private object PreUpdateValue(object objValue)
		{
			object Value = objValue;
			if(objValue != null)
			{
				if(m_DataObject.ScalingFactor != null)
				{
					switch (m_DataObject.DataType)
					{
						case(CWBaseDefinitions.DATATYPES.DATATYPE_BYTE):
							// Integer types are multiplied as decimal, so the result is a decimal,
							// not the original type. For example, byte 10 with factor 0.5 gives
							// 5.0m. Convert throws OverflowException if the raw value does not fit
							// the declared type.
							Value = Convert.ToByte(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
							break;
						case(CWBaseDefinitions.DATATYPES.DATATYPE_INT):
							// Int64 holds every 32-bit value, signed or unsigned.
							Value = Convert.ToInt64(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
							break;
						case(CWBaseDefinitions.DATATYPES.DATATYPE_UINT):
							Value = Convert.ToUInt16(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
							break;
						case(CWBaseDefinitions.DATATYPES.DATATYPE_SHORT):
							Value = Convert.ToInt16(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
							break;
						case(CWBaseDefinitions.DATATYPES.DATATYPE_FLOAT):
							// Float is scaled in single precision. For example, 2.5f with factor 2
							// gives 5.0f.
							Value = Convert.ToSingle(objValue) * Convert.ToSingle(m_DataObject.ScalingFactor);
							break;
					}
				}
				// The trim works on objValue, not on the scaled Value. Any data type not listed in
				// the switch is never scaled.
				if(m_DataObject.DataType == CWBaseDefinitions.DATATYPES.DATATYPE_ASCIISTRING)
				{
					//Should we pad reference object string
					if(m_DataObject.PaddingSize > 0)
						Value = Convert.ToString(objValue).TrimEnd(m_DataObject.PaddingChar);
				}
			}
			return Value;
		}
	}


    /// <summary>
    /// Summary description for SDKResourceManager.
    /// odszukuje zasoby w plikach Dianav.xml i Dianavloc.xml
    /// </summary>

    public class SDKResourceManager
	{
		// unique identifier of the object
	    public const string ClassId = "8374C25A-89C8-494d-8597-532F34DB0DB4";

        /// <summary>
        /// When this is null, both loaders do nothing and the documents stay unloaded.
        /// </summary>
        XPCustomManager _SDKManager = null;

		// XMLNamespace managers
		private	XmlNamespaceManager	_NameSpaceMgrDianav;
		private	XmlNamespaceManager	_NameSpaceMgrDianavLoc;
		
		// XmlDocument for Dianav.xml and Dianavloc.xml --> strings are loaded on demand.
		private XmlDocument		_Dianav = null;
		private XmlDocument		_DianavLoc = null;
		/// <summary>
		/// Maps VAR_ID to an int[] of the enum item VALUE attributes, kept in document order. It is
		/// built once, after Dianav.xml loads.
		/// </summary>
		private Hashtable		_DefaultEnumItemList = null;

		//current Language
		private string			_CurrentLanguage = "en" ;

		// true if files was not loaded before
		private bool	_bDianavActivated = false;
		private bool	_bDianavLocActivated = false;

		/// <summary>
		/// Public constructor.
		/// </summary>
        public SDKResourceManager(XPCustomManager SDKManager)
		{
			_SDKManager = SDKManager;
		}

		/// <summary>
		/// Dynamically creates Dianav.xml document and namespace manager for that file
		/// </summary>
		private void dynActivateDianav()
		{
			// Dianav.xml is loaded lazily on first use. If loading fails, the flag stays false, so
			// every later call tries to load again.
			if(!_bDianavActivated && _SDKManager != null)
			{
				// get the path to XML files from the driver:
				string	strDataPath			= _SDKManager.DDInformation.DataPath;

				// read and validate document Dianav.xml
				if(ReadAndValidateXML(strDataPath + "\\Dianav.xml", strDataPath + "\\Dianav_schema.xsd", ref _Dianav))
				{
					// create namespace manager Dianav:

					_NameSpaceMgrDianav = new XmlNamespaceManager(_Dianav.NameTable);
					// The namespace manager has to be filled before InitializeDefaultEnumItemList,
					// because that method queries with the "dn" prefix.
					InitializeXMLNSManager(ref _NameSpaceMgrDianav, _Dianav.DocumentElement);
					_bDianavActivated	= true;

					// set default enum(item) list
					InitializeDefaultEnumItemList(out _DefaultEnumItemList);
				}
				else
				{
				// notify error
				_SDKManager.Tracer.Error(CWGenericBase.TRACE_MODULE.XPCustomSDK, TRACE_LEVEL.ECritical, "Dianav.xml couldn't be loaded");
				}
			}
		}

		/// <summary>
		/// Dynamically creates Dianavloc.xml document and loads namespace manager for that file
		/// </summary>
		private void dynActivateDianavLoc()
		{
			// Dianavloc.xml is loaded lazily in the same way. A failed load is retried on each
			// later call.
			if(!_bDianavLocActivated && _SDKManager != null)
			{
				// get the path to XML files from the driver:
				string	strDataPath		= _SDKManager.DDInformation.DataPath;

				// read and validate document Dianavloc.xml
				if(ReadAndValidateXML(strDataPath + "\\Dianavloc.xml", strDataPath + "\\Dianavloc_schema.xsd", ref _DianavLoc))
				{
					// create namespace manager Dianavloc:
					_NameSpaceMgrDianavLoc = new XmlNamespaceManager(_DianavLoc.NameTable);
					InitializeXMLNSManager(ref _NameSpaceMgrDianavLoc, _DianavLoc.DocumentElement);
					_bDianavLocActivated	= true;
				}
				else
				{
					// notify error
					_SDKManager.Tracer.Error(CWGenericBase.TRACE_MODULE.XPCustomSDK, TRACE_LEVEL.ECritical, "DianavLoc.xml couldn't be loaded");
				}

			}
		}

		/// <summary>
		/// sets default enum table
		/// </summary>
		/// <param name="htEnumItemList"></param>
		private void InitializeDefaultEnumItemList(out Hashtable htEnumItemList)
		{
			htEnumItemList = new Hashtable();
		
			// all variable decriptions within VARIABLES tag
			string	strXPath	= "//dn:DIANAV/VARIABLES/VAR_DEC";
			string	strVar_ID;
            int[] arrID;
			XmlNodeList nodes = _Dianav.SelectNodes(strXPath, _NameSpaceMgrDianav);
			if(nodes != null)
			{
				// walk all found nodes
				foreach (XmlNode node in nodes)
				{
					if(node.NodeType == XmlNodeType.Element)
					{
						XmlElement	element			= (XmlElement) node;

						XmlNodeList children= element.GetElementsByTagName("DATATYPE");
						// Child is DATATYPE has to be in
						//  - ENUM: DD_ENUM, DD_ENUM_AS_BITFIELD, DD_ENUM_AS_T_BITFIELD, DD_BIT_ENUM
						//  - BLOB:	DD_BLOB_WITH_EMBEDDED_BITFIELD, DD_BLOB_WITH_EMBEDDED_T_BITFIELD, DD_BLOB_WITH_EMBEDDED_ENUM
						if(children.Count == 1 && children.Item(0).InnerText.Length >= 7 && children.Item(0).InnerText.Substring(0,7) == "DD_ENUM")
						{
							// child is ENUM_ITEM ...
							XmlNodeList	child	= element.GetElementsByTagName("ENUM_ITEM");
							if(child.Count > 0)
							{
								// get var id
								strVar_ID	= element.GetAttribute("VAR_ID");

								// variable with at least one enum value --> store in hashtable
								arrID		= new int[child.Count];
								int ii		= 0;
								foreach(XmlElement childElement in child)
									arrID[ii++] = Convert.ToInt32(childElement.GetAttribute("VALUE"));
								// Hashtable.Add throws ArgumentException if two VAR_DEC elements
								// share a VAR_ID.
								htEnumItemList.Add(strVar_ID, arrID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Method to set the language for resource reading
		/// </summary>
		internal void SetLanguage(string strNewLang)
		{
			// The new language takes effect on the next lookup. Nothing is reloaded, and the
			// language code is not checked.
			_CurrentLanguage = strNewLang;
		}

		/// <summary>
		/// Gets label string resource for the given parameter. Function uses Dianavloc.xml to determine the string.
		/// </summary>
		/// <param name="strScope">Scope of the item (e.g. "MENU")</param>
		/// <param name="bstrParameter">Parameter tag of the string to get</param>
		/// <returns>The found string value, empty if not found</returns>
		public string GetLabelResource(string strScope, string bstrParameter)
		{
			// Lookup order: current language in the given scope, then "en" GLOBAL, then "en" in
			// the given scope, then "en" GLOBAL again. An empty scope counts as GLOBAL, and a
			// missing label gives an empty string.
			string	strResult	= "";
			XmlNode node;
			string	strXPath;
			dynActivateDianavLoc();
			// a file that did not load has nothing to look up
			if (!_bDianavLocActivated)
				return strResult;

			// if strScope is empty, use GLOBAL
			if (strScope == "")
				strScope = "GLOBAL";

			// first try get label in a given language
			strXPath = "//dn:DIANAVLOC/LANG[@ID=\"" +
				_CurrentLanguage + "\"]/SCOPE[@ID=\"" +
				strScope + "\"]/ID[@NAME=\"" +
				bstrParameter + "\"]/LABEL";

			// get node enum
			node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);

			// if node == null, try get label in language "en"
			if (node == null && strScope != "GLOBAL")
			{
				// This step is skipped for the GLOBAL scope, because the next step then queries
				// the same path.
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/LABEL";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope e.g. "MENU"
			if (node == null)
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					strScope + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/LABEL";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope GLOBAL
			if (node == null && strScope != "GLOBAL")
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/LABEL";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node != null, return label string
			if (node != null)
				strResult = node.InnerXml;
			
			// return string resource
			return strResult;
		}

		/// <summary>
		/// Gets a tool tip resource for the given parameter in the given language. Function uses Dianavloc.xml to determine the string.
		/// </summary>
		/// <param name="strScope">Scope of the item (e.g. "MENU")</param>
		/// <param name="bstrParameter">Parameter tag of the string to resolve</param>
		/// <returns>The found tooltip string, empty if not found</returns>
		public string GetTooltipResource(string strScope, string bstrParameter)
		{
			// The fallback order is the same as in GetLabelResource, but it reads TOOLTIP nodes.
			string	strResult	= "";
			XmlNode node;
			string	strXPath;
			dynActivateDianavLoc();
			// a file that did not load has nothing to look up
			if (!_bDianavLocActivated)
				return strResult;

			// if strScope is empty, use GLOBAL
			if (strScope == "")
				strScope = "GLOBAL";

			// first try get label in a given language
			strXPath = "//dn:DIANAVLOC/LANG[@ID=\"" +
				_CurrentLanguage + "\"]/SCOPE[@ID=\"" +
				strScope + "\"]/ID[@NAME=\"" +
				bstrParameter + "\"]/TOOLTIP";

			// get tooltip item from dianavloc.xml
			node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);

			// if node == null, try get label in language "en"
			if (node == null && strScope != "GLOBAL")
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/TOOLTIP";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope e.g. "MENU"
			if (node == null)
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					strScope + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/TOOLTIP";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope GLOBAL
			if (node == null && strScope != "GLOBAL")
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/TOOLTIP";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node != null, return label string
			if (node != null)
				strResult = node.InnerXml;
			
			// return string resource
			return strResult;
		}

		/// <summary>
		/// Gets a enum item string resource for the given Value in the given language. Function uses Dianavloc.xml to determine the string.
		/// </summary>
		/// <param name="strScope">Scope of the item (e.g. "MENU")</param>
		/// <param name="bstrParameter">Parameter tag of the string to resolve</param>
		/// <param name="iIndex">Value of the item</param>
		/// <returns>The found enum item string, null if not found</returns>
		public string GetEnumItemResource(string strScope, string bstrParameter, int iIndex)
		{
			// The fallback order is the same as for labels. The item is matched by its ENUM ID
			// written in decimal, and the result is null, not empty, when nothing is found.
			string	strResult	= null;
			XmlNode node;
			string	strXPath;
			dynActivateDianavLoc();
			// a file that did not load has nothing to look up
			if (!_bDianavLocActivated)
				return strResult;

			// if strScope is empty, use GLOBAL
			if (strScope == "")
				strScope = "GLOBAL";

			// first try get label in a given language
			strXPath = "//dn:DIANAVLOC/LANG[@ID=\"" +
				_CurrentLanguage + "\"]/SCOPE[@ID=\"" +
				strScope + "\"]/ID[@NAME=\"" +
				bstrParameter + "\"]/ENUM[@ID=\"" +
				Convert.ToString(iIndex) + "\"]";

			// get node enum
			node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);

			// if node == null, try get label in language "en"
			if (node == null && strScope != "GLOBAL")
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/ENUM[@ID=\"" +
					Convert.ToString(iIndex) + "\"]";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope e.g. "MENU"
			if (node == null)
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					strScope + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/ENUM[@ID=\"" +
					Convert.ToString(iIndex) + "\"]";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node == null, try get label in scope GLOBAL
			if (node == null && strScope != "GLOBAL")
			{
				strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"" + "]/SCOPE[@ID=\"" +
					"GLOBAL" + "\"]/ID[@NAME=\"" +
					bstrParameter + "\"]/ENUM[@ID=\"" +
					Convert.ToString(iIndex) + "\"]";

				// get node enum
				node = _DianavLoc.SelectSingleNode(strXPath, _NameSpaceMgrDianavLoc);
			}
			// if node != null, return label string
			if (node != null)
				strResult = node.InnerXml;
			
			// return string resource
			return strResult;
		}

		/// <summary>
		/// Retrieves root menus referenced at the navigation area
		/// </summary>
		/// <returns>vector of strings containig reference names</returns>
		public object GetRootMenus(string strScope)
		{
			// this xpath should identify all MENU tags below NAVIGATION_AREA tag
			string					strXPath		= "//dn:DIANAV/MODULES/MODULE_DEC[@MOD_ID=\"" + strScope + "\"]/NAVIGATION_AREA/MENU";
			// Returns an empty array when the module has no menus, one MENU_REF per MENU in
			// document order.
			string[]				strRet			= null;

			// set xpath.
			dynActivateDianav();
			// a file that did not load has nothing to look up
			if (!_bDianavActivated)
				return strRet;

			XmlNodeList nodes = null;
			
			// execute XPath command.
			nodes = _Dianav.SelectNodes(strXPath, _NameSpaceMgrDianav);

			// create result from the nodes found
			if(nodes != null)
			{
				// allocate result array
				strRet = new string[nodes.Count];

				// for each node found ...
				int	ii = 0;
				// The XPath selects only MENU elements, so the cast to XmlElement holds for every
				// node.
				foreach (XmlElement element in nodes)
					// set element value into the resulting string
					strRet[ii++] = element.GetAttribute("MENU_REF");
			}

			// return result
			return strRet;
		}

		/// <summary>
		/// Retrieves names of elements belonging to a given menu
		/// </summary>
		/// <param name="strScope">scope of the menu of interest.</param>
		/// <param name="strMenuName">reference of the menu of which elements are of interest</param>
		/// <returns>two dimensions array of strings.<br>
		///	menu element 1:	var/met/menu ref<br>
		/// menu element 2: "VAR" | "MET" | "MENU" indicationg the type of the returned menu item.</returns>
		public object GetMenuElements(string strScope, string strMenuName)
		{
			// There is one row per child element. Row [i,0] holds the reference and row [i,1]
			// holds "VAR", "MET" or "MENU".
			string[,] strRet		= null;
			int						ii;
			// set xpath.
			string					strXPath		=  "//dn:DIANAV/MODULES/MODULE_DEC[@MOD_ID=\"" + strScope + "\"]/NAVIGATION_AREA/MENU_DEC[@MENU_ID=\"" + strMenuName + "\"]/*";

			// get Dianav xml document, if it was not already been retrieved
			dynActivateDianav();
			// a file that did not load has nothing to look up
			if (!_bDianavActivated)
				return strRet;

			XmlNodeList nodes = null;
			
			// execute XPath command.
			nodes = _Dianav.SelectNodes(strXPath, _NameSpaceMgrDianav);

			// create result from all found menu/variable/method items
			if(nodes != null)
			{
				// allocate result array
				strRet = new string[nodes.Count, 2];

				ii = 0;
				// iterate through elements
				foreach(XmlElement childNode in nodes)
				{
					// check element name ...
					switch(childNode.LocalName)
					{
						case "VARIABLE_NAV":
							// menu item is a link to a variable
							strRet[ii, 0] = childNode.GetAttribute("VAR_REF");
							// set tag
							strRet[ii, 1] = "VAR";
							break;
						case "METHOD_NAV":
							// menu item is a link to a method
							strRet[ii, 0] = childNode.GetAttribute("MET_REF");
							// set tag
							strRet[ii, 1] = "MET";
							break;
						case "MENU":
							// menu item is a menu itself
							strRet[ii, 0] = childNode.GetAttribute("MENU_REF");
							// set tag
							strRet[ii, 1] = "MENU";
							break;
					}
					ii++;
				}
			}

			// return result
			return strRet;
		}

		/// <summary>
		/// Method to retrieve the enum item values available by Dianav.xml for 
		/// an enumerated variable (value).
		/// </summary>
		/// <param name="strObject">String identifier of the variable</param>
		/// <returns>Array of the enum item values, null if the variable has none</returns>
		public int[] GetEnumItems(string strObject)
		{
			// The enum table is filled only while Dianav.xml is loaded, so this call loads it
			// first.
			dynActivateDianav();
			
			// if data elements with enum items (DD_ENUM)
			int[] arrID		= null;
			// The result is null if the document did not load or the variable has no DD_ENUM
			// items.
			if(_DefaultEnumItemList != null && _DefaultEnumItemList.Contains(strObject))
				arrID		= (int[]) _DefaultEnumItemList[strObject];

			// return result
			return arrID;
		}

		/// <summary>
		/// Helper function to read and validate xml file agains its xml schema.
		/// </summary>
		/// <param name="strFileName">Strings for XML filename</param>
		/// <param name="strSchemaName">Strings for XML schema filename</param>
		/// <param name="docXml">Reference parameter for XmlDocument object</param>
		/// <returns>FALSE if failed to read or validate XML, TRUE if succeed</returns>
		private bool ReadAndValidateXML(string strFileName, string strSchemaName, ref XmlDocument docXml)
		{
			bool				bReadOK				= true;

			FileStream			fileSchema			= null;
			FileStream			fileXmlDoc			= null;

			// open file streams
			try
			{
				// Either missing file turns the result false before any parsing begins.
				fileSchema	= File.OpenRead(strSchemaName);
				fileXmlDoc	= File.OpenRead(strFileName);
			}
			catch
			{
				bReadOK		= false;
				// the schema may have opened before the data file failed
				if (fileSchema != null)
					fileSchema.Close();
			}

			if(bReadOK)
			{
				// create and initialize XML validator
				XmlValidatingReader reader	= new XmlValidatingReader(fileXmlDoc, XmlNodeType.Element, null);
				// A resolver that holds nothing fetches no external resources; a null one would make
				// the validator skip the schema as well.
				reader.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver(System.Xml.Resolvers.XmlKnownDtds.None);
				try
				{
					// add schema and set validation type
					XmlSchema	schema	= XmlSchema.Read(fileSchema, null);
					reader.Schemas.Add(schema);
					// With no ValidationEventHandler set, a schema violation throws during Load
					// and makes the result false.
					reader.ValidationType = ValidationType.Schema;

					// generate xml document
					docXml = new XmlDocument();
					// docXml is replaced only after parsing begins. On failure it may hold a
					// partly loaded document, so callers rely on the return value.
					docXml.Load(reader);
				}
				catch
				{
					bReadOK					= false;
				}
				// Both streams are closed whether the parse succeeded or failed.
				fileXmlDoc.Close();
				fileSchema.Close();
			}
			return bReadOK;
		}

		/// <summary>
		/// Helper function to initialize XmlNamespaceManager with all predefined namespaces
		/// </summary>
		/// <param name="nsMgr">reference to XmlNamespaceManager to be updated</param>
		/// <param name="node">context node, most possible wast start at document root element</param>
		/// <param name="DefaultAlias">Default (empty tag) namespace alias</param>
		/// <returns>always TRUE</returns>
		public static bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr,
                                                  XmlNode node,
                                                  string DefaultAlias)
		{
			// This records whether the node declared a default namespace. Without one, the
			// fallback namespace is mapped to the alias instead.
			bool		bNameSpaceNodeExist		= false;

			// fallback ...
if(DefaultAlias == "")
	DefaultAlias	= "x";

			// walk all attributes of the node
			foreach(XmlAttribute child in node.Attributes)
				if(child.Prefix =="xmlns")
					// attribute is xmlns:prefix="uri"
					nsMgr.AddNamespace(child.LocalName, child.Value);
				else
					if(child.LocalName == "xmlns")
					{
						// attribute is xmlns="uri"
						bNameSpaceNodeExist				= true;
						// XPath 1.0 cannot address the default namespace without a prefix, so it
						// is bound to the alias, "x" by default.
						nsMgr.AddNamespace(DefaultAlias, child.Value);
					}

			// if this namespace is no defined in Dianav.xml, use default one
			if(!bNameSpaceNodeExist)
				nsMgr.AddNamespace(DefaultAlias, "http://www.vendor.example/2003/dianavloc");

			return true;
		}
		/// <summary>
		/// This overload always uses "x" as the default alias. The loaders' queries use the "dn"
		/// prefix, which has to be declared on the root element.
		/// </summary>
		public bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node)
		{
			return InitializeXMLNSManager(ref nsMgr, node, "x");
		}
	}
}
