using System;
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
	public class SDKObserverRanges : SDKObserver
	{
		private object[] m_OldValue = null;

		public SDKObserverRanges() : base()
		{
		}

		public override void ShowObject(CWGenericDataType changedObject)
		{	
			// The ranges are scaled and cached before the loop so that Enable can send the same
			// values to late modules.
			m_OldValue = ScaleRanges((object[]) changedObject.Ranges);

			m_bUpdated = true;
			m_bUpdating = true;
			// Iterating over a clone lets callbacks attach or detach modules without breaking the
			// enumerator; deferred removals are done by RemoveDirtyObservers afterwards.
			ModulesUpdate = (System.Collections.Hashtable) Modules.Clone();

			System.Collections.IDictionaryEnumerator enModulesUpdate = ModulesUpdate.GetEnumerator();
			while(enModulesUpdate.MoveNext())
			{
				ModuleInfoType ModuleInfo = (ModuleInfoType) (enModulesUpdate.Value);

				if (ModuleInfo.bEnabled && !ModuleInfo.bToRemove)
				{
					try
					{
						ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, m_OldValue);
					}
					catch(Exception Ex)
					{
            Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of ranges attribute of {0}", m_DataObject.Name), Ex);
					}
				}
			}

			m_bUpdating = false;
			RemoveDirtyObservers();
		}
		
		public override void Enable(int hCallback)
		{
			long lOldEnabledCounter = m_lEnabledCounter;

			base.Enable(hCallback);

			// The counter only grows when this module was newly enabled, so a repeated Enable
			// sends no second update.
			if (lOldEnabledCounter < m_lEnabledCounter)
			{
				// Erstmals dieses Modul im Observer an ein Wert anschalten, daher gleich updaten:
				ModuleInfoType ModuleInfo = ((ModuleInfoType)(Modules[hCallback]));
				try
				{
					ModuleInfo.pModuleCB.Update(ModuleInfo.hCallback, m_OldValue);
				}
				catch(Exception Ex)
				{
          Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of ranges attribute of {0}", m_DataObject.Name), Ex);
				}
				// The range delegate is registered once, on the first enabled module; Disable
				// removes it at zero and Detach when no module is left.
				if (m_lEnabledCounter == 1)
					m_DataObject.AddRangeDelegate(new CWGenericBase.RangeChanged(this.Update));
			}
		}

		public override void Disable(int hCallback)
		{
			base.Disable(hCallback);

			if (m_lEnabledCounter == 0)
				m_DataObject.RemoveRangeDelegate(new CWGenericBase.RangeChanged(this.Update));
		}

		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);

			if (Modules.Count == 0)
				m_DataObject.RemoveRangeDelegate(new CWGenericBase.RangeChanged(this.Update));
		}

		public void Update(object[] newValue)
		{
			// Skalierungsfaktor anwenden.
			newValue = ScaleRanges(newValue);

			// ScaleRanges always returns a new array when the input is not null, so this reference
			// comparison is true in that case and every non-null range change is forwarded.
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
              Tracer.Exception(TRACE_MODULE.TRC_MOD_155, String.Format("Exception within update of ranges attribute of {0}", m_DataObject.Name), Ex);
						}
					}
				}

				m_bUpdating = false;
				RemoveDirtyObservers();
			}
		}

    // Local Methods

    /// <summary>
    /// Dividiert die Werte des Parameters 'Ranges' durch den Skalierungsfaktor 'ScalingFactor' zurück und gibt das Ergebnis zurück.
    /// </summary>
    /// <param name="Ranges">int32 oder float</param>
    /// <returns></returns>
    private object[] ScaleRanges(object[] Ranges)
    {
      object[] Result = Ranges; 

      if (Ranges != null)
      {
        Result = new object[Ranges.Length];

        for(int i = 0; i < Result.Length; i++)
          Result[i] = GetScaledValue(Ranges[i]);
      }

      return Result;
    }

    /// <summary>
    /// Dividiert den Wert durch den Skalierungsfaktor zurück und gibt das Ergebnis zurück.
    /// </summary>
    /// <param name="objValue">int32 oder float</param>
    /// <returns></returns>
    private object GetScaledValue(object objValue)
    {
      object Result = objValue;

      // Values are multiplied, not divided, by the scaling factor; for example, 250 with factor
      // 0.1 gives 25.0 as decimal. Without a factor the value passes through unchanged.
      if ((objValue != null) && (m_DataObject.ScalingFactor != null))
      {
        switch (m_DataObject.DataType)
        {
          case DATATYPES.VT_UNSIGNED8:
            Result = Convert.ToByte(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
            break;
          case DATATYPES.VT_UNSIGNED16:
            Result = Convert.ToUInt16(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
            break;
          case DATATYPES.VT_UNSIGNED32:
            // Types not listed fall through unscaled. Real values stay float; the integer types
            // become decimal. Int64 holds every 32-bit value, unsigned ones above Int32.MaxValue
            // as well as negative ones.
            Result = Convert.ToInt64(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
            break;
          case DATATYPES.VT_INTEGER16:
            Result = Convert.ToInt16(objValue) * Convert.ToDecimal(m_DataObject.ScalingFactor);
            break;
          case DATATYPES.VT_REAL32:
            Result = Convert.ToSingle(objValue) * Convert.ToSingle(m_DataObject.ScalingFactor);
            break;
          default:
            // Nothing to do
            break;
        }
      }

      return Result;
    }
   }
}
