/*
 * Supplies device-description information to the SDK from the DTM and business objects handed in
 * by InitializeComponents. Most getters read those objects live, so both must be set before such a
 * property is read, and ReleaseComponents resets them to null. Several values are fixed constants
 * or null where no source is available, and the language is mapped from a numeric identifier to a
 * two-letter code.
 */
using System;

using SDKTYPELIBLib;
using CWGenericBase;

namespace XPComponent.CustomSDK1Manager
{
  public class SDKDDInformation : ISDKDDInformation3
  {
    private CWBaseBusinessObject m_BO;
    private CWBaseDTM m_DTM;

    public SDKDDInformation()
    { } 

    /// <summary>
    /// Always returns true; LanguageIdentifier, DataPath, CompilationTime, DtmDescription,
    /// DtmInstanceID and DtmVersion throw NullReferenceException before this runs or after
    /// ReleaseComponents.
    /// </summary>
    internal bool InitializeComponents(CWBaseDTM DTMModule, CWBaseBusinessObject BOModule)
    {
      m_BO = BOModule;
      m_DTM = DTMModule;
      return true;
    }
    internal bool ReleaseComponents()
    {
      m_BO = null;
      m_DTM = null;
      return true;
    }

    public int DeviceID
    {
      get { return 0; }   // this information is only needed on Profibus -> delivery parameter is empty
    }

    public string LanguageIdentifier
    {
      get { return GetLangStringFromLangId(m_DTM.LanguageId); }
    }

    public string DDLVersion
    {
      get { return "0.0.0.0"; }  // this information is not available -> delivery value is a default version
    }

    public string DataPath
    {
      get { return m_BO.DtmDataPath; }
    }

    /// <summary>
    /// Uses the last write time of the file of the assembly that defines the DTM's runtime type,
    /// falling back to today's date at midnight if no assembly is returned; the string follows the
    /// current culture's format.
    /// </summary>
    public string CompilationTime
    {
      get 
      {
        System.DateTime creationTime = System.DateTime.Today;
        System.Reflection.Assembly DTMAssembly = System.Reflection.Assembly.GetAssembly(m_DTM.GetType());
        if (DTMAssembly != null)
        {
          creationTime =
          System.IO.File.GetLastWriteTime(DTMAssembly.Location);
        }
        return creationTime.ToString();
      }
    }

    public int ManufacturerID
    {
      get { return 252; }
    }

    public int DeviceVersion
    {
      get { return 0; }
    }

    public string DtmDescription
    {
      get { return m_DTM.DtmDeviceName; }
    }

    public string DtmInstanceID
    {
      get { return m_DTM.SystemTag; }
    }

    public string DtmCategoryGroup
    {
      get { return null; }  // no value available -> delivery parameter is an empty string
    }

    public string Manufacturer
    {
      get { return null; }  // no value available -> delivery parameter is an empty string      
    }

    public string StandardCodePath
    {
      get { return null;  }  // no value available -> delivery parameter is an empty string
    }

    public string DtmVersion
    {
      get { return m_DTM.Parameter.Version; }
    }

    #region private members

    /// <summary>
    /// Maps a Windows locale ID to a two-letter code, for example 1036 gives "fr"; any other ID,
    /// such as 1041, falls back to "en".
    /// </summary>
    internal string GetLangStringFromLangId(int langId)
    {
      string language = "";
      switch (langId)
      {
        case 1031:  language = "de";  break;
        case 1033:  language = "en";  break;
        case 1034:  language = "es";  break;
        case 1036:  language = "fr";  break;
        case 1040:  language = "it";  break;
        default:    language = "en";  break;
      };
      return language;
    }

    #endregion

  }
}
