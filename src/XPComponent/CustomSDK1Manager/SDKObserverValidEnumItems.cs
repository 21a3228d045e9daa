/*
 * Pushes the list of valid enumeration indices of one data object to the modules registered on
 * this observer. ShowObject delivers a list only once, before any update has happened. Later lists
 * arrive through Update, via the delegate that Enable registers on the data object when the first
 * module is enabled. Disable and Detach remove that delegate when no module is enabled or none is
 * left.
 */
using System;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;

namespace XPComponent.CustomSDK1Manager
{
	public class SDKObserverValidEnumItems : SDKObserver
	{
    /// <summary>
    /// Stays null until a non-null list has been seen, which Enable uses to decide whether a newly
    /// enabled module gets a value.
    /// </summary>
    private int[] m_OldValue = null;

		public SDKObserverValidEnumItems() : base()
		{
		}
	
		public override void ShowObject(CWGenericDataType changedObject)
		{
			// After the first delivery m_bUpdated is true and ShowObject does nothing further; a
			// null list neither notifies nor marks the observer as updated, so a later call can
			// still deliver.
			if (m_bUpdated == false && changedObject.ValidEnums != null)
			{
        m_OldValue = changedObject.ValidEnums;
				m_bUpdated = true;
				m_bUpdating = true;
				ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();

				System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
				while(enModulesUpdate.MoveNext())
				{
					ModuleInfoType ModuleInfo = (ModuleInfoType) (enModulesUpdate.Value);

					if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
					{
						try
						{
							ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, changedObject.ValidEnums);
						}
						catch(Exception Ex)
						{
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of enum items attribute of {0}", m_DataObject.Name), Ex);
						}
					}
				}
        
			m_bUpdating = false;
			RemoveDirtyObservers();
			}
		}
	
		public override void Enable(int hCallback)		
		{
			long lOldEnabledCounter = m_lEnabledCounter;

			base.Enable(hCallback);

			if (lOldEnabledCounter < m_lEnabledCounter)
			{
				// Erstmals dieses Modul im Observer an ein Wert anschalten, daher gleich updaten:
				ModuleInfoType ModuleInfo = ((ModuleInfoType) (Modules[hCallback]));
        // With no list known yet, the new module receives nothing rather than a null array.
        if (m_OldValue != null)
        {
          try
          {
            ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, m_OldValue);
          }
          catch(Exception Ex)
          {
            Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of enum items attribute of {0}", m_DataObject.Name), Ex);
          }
        }
				// The delegate is registered only on the step from zero to one enabled module, so
				// it is added once.
				if (m_lEnabledCounter == 1)
					m_DataObject.AddValidEnumsDelegate(new CWGenericBase.ValidEnumsChanged(this.Update));
			}
		}

		public override void Disable(int hCallback)
		{
			base.Disable(hCallback);

			if (m_lEnabledCounter == 0)
				m_DataObject.RemoveValidEnumsDelegate(new CWGenericBase.ValidEnumsChanged(this.Update));
		}

    public override void Detach(int hCallback)
    {
      base.Detach (hCallback);

      if (Modules.Count == 0)
        m_DataObject.RemoveValidEnumsDelegate(new CWGenericBase.ValidEnumsChanged(this.Update));
    }

		public void Update(int[] newIndices)
		{
      // Null lists are dropped; a non-null one is always sent, with no comparison against the
      // cached array, so equal contents are delivered again.
      if (newIndices != null)
      {
        ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();
        System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
        m_OldValue = newIndices;
        m_bUpdated = true;
        m_bUpdating = true;

        while(enModulesUpdate.MoveNext())
        {
          ModuleInfoType ModuleInfo = (ModuleInfoType) (enModulesUpdate.Value);

          if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
          {
            try
            {
              ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, newIndices);
            }
            catch(Exception Ex)
            {
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of enum items attribute of {0}", m_DataObject.Name), Ex);
            }
          }
        }

        m_bUpdating = false;
        RemoveDirtyObservers();
      }
		}
	}
}
