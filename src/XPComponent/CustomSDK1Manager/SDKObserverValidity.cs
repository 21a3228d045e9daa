/*
 * Tracks the validity flag of one data object and passes it to the modules registered on this
 * observer. ShowObject and Update both cache the flag and notify each enabled module not marked
 * for removal, on the first call and afterwards only when the flag flips. Enable sends the cached
 * flag to a module just enabled and adds the validity delegate to the data object for the first
 * enabled module. Disable and Detach remove it when the enabled count is zero or no module
 * remains.
 */
using System;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;

namespace XPComponent.CustomSDK1Manager
{
	/// <summary>
	/// Im ShowObject-Bereich sind einige IF-Konstrukte geloescht worden, da die gerade nicht benoetigt werden. 
	/// Die Callbackparameter sind teilweise nach den anderen SDKObservern angepasst worden. 
	/// </summary>
	public class SDKObserverValidity : SDKObserver
	{
		/// <summary>
		/// Defaults to true, so a module enabled before any validity is seen is told the object is
		/// valid.
		/// </summary>
		private bool m_OldValue = true;

		public SDKObserverValidity() : base()
		{
		}
	
		public override void ShowObject(CWGenericDataType changedObject)
		{
			// Example: after a first call with false has set m_bUpdated, a second false is skipped
			// and a following true notifies every enabled module.
			if (m_bUpdated == false || changedObject.Validity != m_OldValue)
			{
				m_OldValue = changedObject.Validity;
				m_bUpdated = true;
				m_bUpdating = true;
				// A clone is enumerated so that callbacks may attach or detach modules without
				// invalidating the loop.
				ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();

				System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
				while(enModulesUpdate.MoveNext())
				{
					ModuleInfoType ModuleInfo = (ModuleInfoType) (enModulesUpdate.Value);

					if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
					{
						try
						{
							ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, changedObject.Validity);
						}
						catch(Exception Ex)
						{
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of validity attribute of {0}", m_DataObject.Name), Ex);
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

			// Only a module that base.Enable newly counted gets the immediate update; enabling it
			// again changes nothing here.
			if (lOldEnabledCounter < m_lEnabledCounter)
			{
				// Erstmals dieses Modul im Observer an ein Wert anschalten, daher gleich updaten:
				ModuleInfoType ModuleInfo = ((ModuleInfoType) (Modules[hCallback]));
				try
				{
					ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, m_OldValue);
				}
				catch(Exception Ex)
				{
          Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of validity attribute of {0}", m_DataObject.Name), Ex);
				}
				if (m_lEnabledCounter == 1)
					m_DataObject.AddValidityDelegate(new CWGenericBase.ValidityChanged(this.Update));
			}
		}

		public override void Disable(int hCallback)
		{
			base.Disable(hCallback);

			if (m_lEnabledCounter == 0)
				m_DataObject.RemoveValidityDelegate(new CWGenericBase.ValidityChanged(this.Update));
		}

    public override void Detach(int hCallback)
    {
      base.Detach (hCallback);

      // Keyed on the module count rather than the enabled counter, so detaching the last module
      // removes the delegate even without an earlier Disable.
      if (Modules.Count == 0)
        m_DataObject.RemoveValidityDelegate(new CWGenericBase.ValidityChanged(this.Update));
    }

		public void Update(bool newValue)
		{
			// Update shares the rule of ShowObject, so a ShowObject and an Update reporting the
			// same flag notify modules only once.
			if ((newValue != m_OldValue) || (m_bUpdated == false))
			{
				ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();
				System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
				m_OldValue = newValue;
				m_bUpdated = true;
				m_bUpdating = true;

				while(enModulesUpdate.MoveNext())
				{
					ModuleInfoType ModuleInfo = (ModuleInfoType) (enModulesUpdate.Value);

					if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
					{
						try
						{
							ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, newValue);
						}
						catch(Exception Ex)
						{
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of validity attribute of {0}", m_DataObject.Name), Ex);
						}
					}
				}

				m_bUpdating = false;
				RemoveDirtyObservers();
			}
		}
	}
}
