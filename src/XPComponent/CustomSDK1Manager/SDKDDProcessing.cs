/*
 * Passes device-description menu events from the SDK to the business object, choosing the OFFLINE
 * dataset when the menu's AccessMode is SDK_ACCESS_OFFLINE and ONLINE for every other mode. Value
 * changes go through ExecuteMenuObject, which validates and then either writes or redisplays the
 * object, on the business object or on the channel carried by the element ID. Initialize has to
 * supply the business object before the menu calls that dereference it. The record, edit-display
 * and write-as-one members do nothing, the two lookup methods return a newly constructed
 * SDKObjectID, and no method here updates pAsyncStatus.
 */
using SDKTYPELIBLib;
using CWGenericBase;

namespace XPComponent.CustomSDK1Manager
{
  public class SDKDDProcessing : ISDKDDProcessing
  {
    private CWBaseBusinessObject m_BO;

    public SDKDDProcessing()
    { }

    /// <summary>
    /// Always returns true; after ReleaseComponents sets the business object back to null, the menu
    /// calls that use it throw NullReferenceException.
    /// </summary>
    internal bool Initialize(CWBaseBusinessObject BOModule)
    {
      m_BO = BOModule;
      return true;
    }
    internal bool ReleaseComponents()
    {
      m_BO = null;
      return true;
    }

    #region ISDKDDProcessing Members

    /// <summary>
    /// pAsyncStatus is neither read nor set; the business object receives only the dataset and the
    /// menu ID.
    /// </summary>
    public void StartMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
    {
      if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)
        m_BO.StartMenu(CWBaseDefinitions.DATASET.OFFLINE, pMenuID.ID);
      else
        m_BO.StartMenu(CWBaseDefinitions.DATASET.ONLINE, pMenuID.ID);
    }

    /// <summary>
    /// Same dataset choice as StartMenu, passing both the menu ID and the element ID.
    /// </summary>
    public void EnterMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)
        m_BO.EnterMenuObject(CWBaseDefinitions.DATASET.OFFLINE, pMenuID.ID, pElementID.ID);
      else
        m_BO.EnterMenuObject(CWBaseDefinitions.DATASET.ONLINE, pMenuID.ID, pElementID.ID);
    }


    /// <summary>
    /// pElementID must be an SDKObjectID, or the cast throws InvalidCastException. In both routes
    /// the order is pre-validate, then write on success or ShowObject on failure.
    /// </summary>
    public void ExecuteMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
    {
      // Checks whether the object identified by pElementID is a unified object (which exists in both the online device and the offline configuration) 
      // or not. For unified the member is always null, but it's necessary to execute the member for offline , if the object is "offline only".
      if (((SDKObjectID)pElementID).Channel == null)                               
      {	
        if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)   
        { 
          // NewValue is passed by ref, so the validator may replace it; the write receives the
          // value as PreValidateGUIValue left it.
          if (m_BO.PreValidateGUIValue(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID, ref NewValue))
            m_BO.WriteGUIValue(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID, NewValue);
          else
          {
            // The tracer is checked first so that the message string is built only when tracing is
            // on.
            if (m_BO.Tracer.IsEnabled)
              m_BO.Tracer.Error(CWGenericBase.TRACE_MODULE.BUSINESSOBJECT, CWGenericBase.TRACE_LEVEL.INFO, "PreValidateGUIValue failed for " + pElementID.ToString());
            m_BO.ShowObject(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID);  // use reset mechanism
          }
        }
        else
        {
          if (m_BO.PreValidateGUIValue(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID, ref NewValue))
            m_BO.WriteGUIValue(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID, NewValue);
          else
          {
            if (m_BO.Tracer.IsEnabled)
              m_BO.Tracer.Error(CWGenericBase.TRACE_MODULE.BUSINESSOBJECT, CWGenericBase.TRACE_LEVEL.INFO, "PreValidateGUIValue failed for " + pElementID.ToString());
            m_BO.ShowObject(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID);  // use reset mechanism
          }
        }
      }
      else
      {
        // The channel route follows the same validate, then write or show, sequence but writes no
        // trace on rejection.
        if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)
        {
          if (((SDKObjectID)pElementID).Channel.PreValidateGUIValue(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID, ref NewValue))
          {
            ((SDKObjectID)pElementID).Channel.WriteGUIValue(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID, NewValue);
          }
          else
            ((SDKObjectID)pElementID).Channel.ShowObject(CWBaseDefinitions.DATASET.OFFLINE, pElementID.ID);
        }
        else
        {
          if (((SDKObjectID)pElementID).Channel.PreValidateGUIValue(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID, ref NewValue))
          {
            ((SDKObjectID)pElementID).Channel.WriteGUIValue(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID, NewValue);
          }
          else
            ((SDKObjectID)pElementID).Channel.ShowObject(CWBaseDefinitions.DATASET.ONLINE, pElementID.ID);
        }
      }
    }


    /// <summary>
    /// Mirrors EnterMenuObject with the same dataset choice.
    /// </summary>
    public void ExitMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)
        m_BO.ExitMenuObject(CWBaseDefinitions.DATASET.OFFLINE, pMenuID.ID, pElementID.ID);
      else
        m_BO.ExitMenuObject(CWBaseDefinitions.DATASET.ONLINE, pMenuID.ID, pElementID.ID);
    }

    /// <summary>
    /// Ends the menu on the dataset chosen from its AccessMode, as StartMenu does.
    /// </summary>
    public void ExitMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
    {
      if (pMenuID.AccessMode == enumSDKAccessType.SDK_ACCESS_OFFLINE)
        m_BO.ExitMenu(CWBaseDefinitions.DATASET.OFFLINE, pMenuID.ID);
      else
        m_BO.ExitMenu(CWBaseDefinitions.DATASET.ONLINE, pMenuID.ID);
    }

    /// <summary>
    /// Write-as-one grouping is not handled: this and the other write-as-one members return without
    /// effect.
    /// </summary>
    public void ExitWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExitWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExecuteEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    /// <summary>
    /// Ignores the name and access mode; each call returns a new SDKObjectID whatever the name.
    /// </summary>
    public ISDKDDObjectID GetDDObjectIDFromName(enumSDKAccessType AccessMode, string ObjectName)
    {
      return new SDKObjectID();
    }

    public void StartWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    /// <summary>
    /// The record members all return without effect.
    /// </summary>
    public void EnterRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExitRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExecuteRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    /// <summary>
    /// Like GetDDObjectIDFromName, ignores both arguments and returns a new SDKObjectID.
    /// </summary>
    public ISDKDDObjectID GetDDObjectIDFromID(enumSDKAccessType AccessMode, int ID)
    {
      return new SDKObjectID();
    }

    public void ExitRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void StartRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    /// <summary>
    /// The edit-display members, ExecuteEditDisplayObject included, return without effect, so
    /// values sent through them are not written.
    /// </summary>
    public void ExitEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExitEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void EnterEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void ExecuteWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void StartEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    public void EnterWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
    {
      return;
    }

    #endregion
  }
}
