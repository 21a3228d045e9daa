using System;
using System.Collections;
using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;

namespace XPComponent.CustomSDK1Manager
{
	/// <summary>
	/// Im ShowObject-Bereich sind einige IF-Konstrukte geloescht worden, da die gerade nicht benoetigt werden. 
	/// Die Callbackparameter sind teilweise nach den anderen SDKObservern angepasst worden. 
	/// </summary>
	public class SDKObserverStatus : SDKObserver
	{
		// Indikator fuer den letzten bekannten Wert dieser Struktur
		private OBJECT_STATUS _LastValue = OBJECT_STATUS.OS_NOT_SET;

		public SDKObserverStatus() : base()
		{
		}
	
		public override void ShowObject(CWGenericDataType changedObject)
		{	
			// Ist aktualisiert worden? Wenn die Observerfunktion nicht im Update-Bereich angekommen ist, muss "bUpdated" noch falsch sein,
			// damit die Enable-Funktion beim naechsten Aufruf die notwendigen Aktualisierungen veranlasst.
			if (m_bUpdated == false)
			{
				// This notifies only while nothing has been sent yet; later status changes arrive
				// through Update.
				_LastValue = changedObject.Status;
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
							ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, changedObject.Status);
						}
						catch(Exception Ex)
						{
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of status attribute of {0}", m_DataObject.Name), Ex);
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
				ModuleInfoType ModuleInfo = ((ModuleInfoType)(Modules[hCallback]));
				try
				{
					// A newly enabled module gets the last known status at once, which is
					// OS_NOT_SET before any update.
					ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, _LastValue);
				}
				catch(Exception Ex)
				{
          Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of status attribute of {0}", m_DataObject.Name), Ex);
				}
				// The status delegate is registered on the first enabled module only, so it is not
				// added twice.
				if (m_lEnabledCounter == 1)
					m_DataObject.AddStatusDelegate(new CWGenericBase.StatusChanged(this.Update));
			}
		}

		public override void Disable(int hCallback)
		{
			base.Disable(hCallback);

			if (m_lEnabledCounter == 0)
				m_DataObject.RemoveStatusDelegate(new CWGenericBase.StatusChanged(this.Update));
		}

		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);

			if (Modules.Count == 0)
				m_DataObject.RemoveStatusDelegate(new CWGenericBase.StatusChanged(this.Update));
		}

		/// <summary>
		/// Unlike the other observers, every status update is forwarded even if the value did not
		/// change.
		/// </summary>
		public void Update(OBJECT_STATUS newValue)
			{
				ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();
				System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();

				_LastValue = newValue;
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
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of status attribute of {0}", m_DataObject.Name), Ex);
						}
					}
				}

				m_bUpdating = false;

				RemoveDirtyObservers();
			}
	}
}
