/*
 * Keeps the unit text of one data object in step with the modules registered on this observer.
 * ShowObject and Update cache the unit in m_OldValue and push it to each enabled module that is
 * not marked for removal. Enable sends the cached unit to a module that has just become enabled.
 * The unit delegate on the data object is added when the enabled count reaches one and removed
 * when it drops to zero or no module remains.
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
  public class SDKObserverUnit : SDKObserver
  {
    /// <summary>
    /// Starts empty, so a module enabled before any ShowObject or Update receives an empty unit.
    /// </summary>
    private string m_OldValue = "";

    public SDKObserverUnit()
      : base()
    {
    }

    public override void ShowObject(CWGenericDataType changedObject)
    {
      // Notifies on the first call even if the unit equals the cached value, and afterwards only
      // when the text differs; string == compares contents, so an equal unit held in a new string
      // instance is skipped.
      if (!m_bUpdated || changedObject.Unit != m_OldValue)
      {
        m_OldValue = changedObject.Unit;
        m_bUpdated = true;
        m_bUpdating = true;
        // Iterating a clone lets a callback change Modules without breaking this enumeration,
        // which a Hashtable rejects if it is modified while being enumerated.
        ModulesUpdate = (System.Collections.Hashtable)Modules.Clone();

        System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
        while (enModulesUpdate.MoveNext())
        {
          ModuleInfoType ModuleInfo = (ModuleInfoType)(enModulesUpdate.Value);

          if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
          {
            // An exception from one module is traced and the loop goes on to the next, so a
            // failing module cannot block the others.
            try
            {
              ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, changedObject.Unit);
            }
            catch (Exception Ex)
            {
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of unit attribute of {0}", m_DataObject.Name), Ex);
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

      // The counter grows only when base.Enable actually enabled this module, so a repeated Enable
      // for an already enabled module sends nothing.
      if (lOldEnabledCounter < m_lEnabledCounter)
      {
        // Erstmals dieses Modul im Observer an ein Wert anschalten, daher gleich updaten:
        ModuleInfoType ModuleInfo = ((ModuleInfoType)(Modules[hCallback]));
        try
        {
          ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, m_OldValue);
        }
        catch (Exception Ex)
        {
          Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of unit attribute of {0}", m_DataObject.Name), Ex);
        }
        // Registering only on the step from zero to one keeps a single delegate on the data object
        // however many modules are enabled.
        if (m_lEnabledCounter == 1)
          m_DataObject.AddUnitDelegate(new CWGenericBase.UnitChanged(this.Update));
      }
    }

    public override void Disable(int hCallback)
    {
      base.Disable(hCallback);

      if (m_lEnabledCounter == 0)
        m_DataObject.RemoveUnitDelegate(new CWGenericBase.UnitChanged(this.Update));
    }

    public override void Detach(int hCallback)
    {
      base.Detach(hCallback);

      // Keyed on the module count rather than the enabled counter, so detaching the last module
      // removes the delegate even without an earlier Disable.
      if (Modules.Count == 0)
        m_DataObject.RemoveUnitDelegate(new CWGenericBase.UnitChanged(this.Update));
    }

    public void Update(string newValue)
    {
      // Same rule as ShowObject: the first update always goes out, later ones only on a changed
      // unit, e.g. with "mm" cached after an update a new "mm" is skipped.
      if ((newValue != m_OldValue) || (m_bUpdated == false))
      {
        ModulesUpdate = (System.Collections.Hashtable)Modules.Clone();
        System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
        m_OldValue = newValue;
        m_bUpdated = true;
        m_bUpdating = true;

        while (enModulesUpdate.MoveNext())
        {
          ModuleInfoType ModuleInfo = (ModuleInfoType)(enModulesUpdate.Value);

          if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
          {
            try
            {
              ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, newValue);
            }
            catch (Exception Ex)
            {
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of unit attribute of {0}", m_DataObject.Name), Ex);
            }
          }
        }

        m_bUpdating = false;
        RemoveDirtyObservers();
      }
    }
  }
}
