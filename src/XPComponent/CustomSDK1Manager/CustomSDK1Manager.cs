/*
 * Tracks which module callbacks want change notices for attributes of one data object, and passes
 * those changes on to them. SDKObjectObserver is a hub that lazily creates one SDKObserver per
 * standard attribute kind and keeps a table of attached observer handles. It attaches, enables,
 * disables and detaches itself at SDKObserverManager when its own counts cross zero. Each
 * SDKObserver subclass keeps its own table of module callbacks. It notifies them from ShowObject,
 * pushed down by the hub, or from an Update method that the Custom01, Handling and Icon observers
 * register as a data-object delegate. Detach calls made while a notification loop runs only flag
 * the entry, and the entry is purged once the loop ends.
 */
using System;
using SDKTYPELIBLib;
using CWGenericXPBase;
using CWBaseDefinitions;
using CWGenericBase;
using System.Collections;


namespace XPComponent.CustomSDK1Manager
{
	#region SDKObjectID
	/// <summary>
	/// Holds an access mode, an integer ID and a GUI channel as plain settable properties, with no
	/// checks.
	/// </summary>
	public class SDKObjectID: ISDKDDObjectID
	{
		private enumSDKAccessType m_enDDAccessType;
		private int m_lID;
		private XPCustomGUIChannel m_Channel;

		public SDKObjectID()
		{
		}
		/// <summary>
		/// Internal, so only code in the same assembly can read or set the channel.
		/// </summary>
		internal XPCustomGUIChannel Channel
		{
			get
			{
				return m_Channel;
			}
			set
			{
				m_Channel = value;
			}
		}
		public enumSDKAccessType AccessMode
		{
			get
			{
				return m_enDDAccessType;
			}
			set
			{
				m_enDDAccessType = value;
			}
		}
		public int ID
		{
			get
			{
				return m_lID;
			}
			set
			{
				m_lID = value;
			}
		}
	}
	#endregion

	#region SDKObjectObserver
	/// <summary>
	/// One hub per data object and access type: GetStdAttributeObserver builds the attribute
	/// observers, each of which registers back here through Attach, and ShowObject forwards each
	/// change to the enabled ones.
	/// </summary>
	public class SDKObjectObserver: ISDKObjectObserver
	{
		#region member variables
		/// <summary>
		/// Keyed by the int value of enumSDKStdAttributeObserver, one observer per kind. Detach
		/// removes the entry, so a later GetStdAttributeObserver call for that kind builds a new
		/// observer.
		/// </summary>
		Hashtable AttributeObservers;
		/// <summary>
		/// Keyed by the handle that Attach returns; each value is an UpdateInfoType holding the
		/// observer and its enabled and removal flags.
		/// </summary>
		Hashtable AttachedObservers;

		private class UpdateInfoType
		{
			public SDKObserver pAttrObserver;
			public int hObserver;
			public bool bEnabled;
			public bool bToRemove;
		}
		/// <summary>
		/// Static, so handles are unique across every SDKObjectObserver in the process, not per
		/// hub. It starts at 0, so the first handle issued is 1.
		/// </summary>
		private static int m_lLastSDKHandle;
		/// <summary>
		/// Counts enabled entries; its moves from 0 to 1 and from 1 to 0 trigger Enable and Disable
		/// at the manager.
		/// </summary>
		private int m_lEnabledCounter=0;
		private XPCustomGUIChannel m_Channel=null;
		/// <summary>
		/// True while ShowObject walks the observers; Detach then defers removal and sets m_bDirty
		/// instead.
		/// </summary>
		private bool m_bUpdating=false;
		private bool m_bDirty=false;
		private SDKObserverManager m_ObserverManager=null;
		/// <summary>
		/// Holds -1 as a marker value until Initialize sets the real access type.
		/// </summary>
		private enumSDKAccessType m_AccessType=(enumSDKAccessType)(-1);
		private int m_hParent=-1;
		private CWGenericDataType m_DataObject;
		/// <summary>
		/// Last non-null object passed to ShowObject; Enable replays it to an observer enabled
		/// while others were already enabled.
		/// </summary>
		private CWGenericDataType m_LastUpdatedObject=null;
		private CWTracer		m_Tracer;
		private CWBaseDTM m_DTMModule;
		#endregion

		#region public methodes
		public SDKObjectObserver()
		{
			AttributeObservers	= new Hashtable();
			AttachedObservers	= new Hashtable();
		}
		/// <summary>
		/// Returns null for every ProgID; only the standard kinds below are supported.
		/// </summary>
		public ISDKObserver GetAttributeObserver(String strProgID)
		{
			return null;
		}
		/// <summary>
		/// Example: the first call with SDKOBS_ICON builds an SDKObserverIcon, stores it under its
		/// int key, attaches it to this hub and gives it the data object; a second call returns
		/// that same instance. ORIENTATION, STARTTIME, STARTMODE and unlisted values return null
		/// and store nothing.
		/// </summary>
		public ISDKObserver GetStdAttributeObserver(enumSDKStdAttributeObserver idStdAttributeObserver)
		{
			SDKObserver p = null;
			if (!AttributeObservers.Contains((int)idStdAttributeObserver))
			{
				switch (idStdAttributeObserver)
				{
					case enumSDKStdAttributeObserver.SDKOBS_VALUE:
						p = new SDKObserverValue();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_QNTYUNIT:
					// The two unit kinds each get their own SDKObserverUnit instance, under
					// separate keys.
					case enumSDKStdAttributeObserver.SDKOBS_CONTROLLERUNIT:
						p = new SDKObserverUnit();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_MENUITEMS:
						p = new SDKObserverMenuItems();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_STATUS:
						p = new SDKObserverStatus();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_VALIDITY:
						p = new SDKObserverValidity();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_HANDLING:
						p = new SDKObserverHandling();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_RANGES:
						p = new SDKObserverRanges();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_VALIDENUMITEMS:
						p = new SDKObserverValidEnumItems();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_ORIENTATION:
					case enumSDKStdAttributeObserver.SDKOBS_STARTTIME:
					case enumSDKStdAttributeObserver.SDKOBS_STARTMODE:
						// not converted
						break;
					case enumSDKStdAttributeObserver.SDKOBS_BUTTONMENUITEMS:
						p = new SDKObserverMenuItems();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_AVAILABLE:
						p = new SDKObserverAvailable();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_ICON:
						p = new SDKObserverIcon();
						break;
					case enumSDKStdAttributeObserver.SDKOBS_CUSTOM01:
						p = new SDKObserverCustom01();
						break;
				}
				// p.Initialize calls back into Attach, which may call m_ObserverManager, so this
				// hub's Initialize must already have run. SetDataObject reads DTMModule.Tracer, so
				// m_DTMModule must be non-null.
				if (p!=null)
				{
					// store observer
					AttributeObservers.Add((int)idStdAttributeObserver,p);
					p.Initialize((int)idStdAttributeObserver,this);
					p.SetDataObject(m_DataObject,m_DTMModule);
				}
			}
			else
				p = (SDKObserver)AttributeObservers[(int)idStdAttributeObserver];
			return p;
		}

		#region internal
		/// <summary>
		/// Must be called before GetStdAttributeObserver or Attach. Reading DTMModule.Tracer throws
		/// on a null DTMModule. Returns true in every case.
		/// </summary>
		internal bool Initialize(SDKObserverManager pParent, CWBaseDTM DTMModule, enumSDKAccessType AccessType,int lHandle, CWGenericDataType DataObject,XPCustomGUIChannel Channel)
		{
			m_ObserverManager	= pParent;
			m_DTMModule			= DTMModule;
			m_Tracer			= DTMModule.Tracer;
			m_AccessType		= AccessType;
			m_hParent			= lHandle;
			m_DataObject		= DataObject;
			m_Channel			= Channel;
			return(true);
		}
		/// <summary>
		/// Clears only the channel; the manager reference and both tables stay as they are.
		/// </summary>
		internal bool Release()
		{
			m_Channel = null;
			return(true);
		}

		/// <summary>
		/// A null changedObject is ignored entirely, leaving m_LastUpdatedObject unchanged. The
		/// loop walks a clone, so callbacks that attach or detach cannot invalidate the enumerator.
		/// The clone is shallow and shares the UpdateInfoType objects, so a Detach during the loop
		/// clears bEnabled and the rest of the loop skips that entry.
		/// </summary>
		internal void ShowObject(CWGenericDataType changedObject)
		{
			if (changedObject!=null)
			{
				UpdateInfoType	Info=null;
				Hashtable ClonedList = (Hashtable)AttachedObservers.Clone();
				IDictionaryEnumerator en = ClonedList.GetEnumerator();
				m_bUpdating = true;
				while (en.MoveNext())
				{
					Info = (UpdateInfoType) en.Value;
					if (Info.bEnabled)
						Info.pAttrObserver.ShowObject(changedObject);
				}
				m_LastUpdatedObject = changedObject;
				m_bUpdating=false;
				// Each Remove invalidates the live enumerator, so the scan restarts after every
				// removal and stops after a full pass finds nothing flagged. Example: two flagged
				// entries take three passes.
				if (m_bDirty)
				{
					m_bDirty=false;
					bool bFound=true;
					while (bFound)
					{
						bFound=false;
						en = AttachedObservers.GetEnumerator();
						while ((bFound==false) && (en.MoveNext()))
						{
							Info = (UpdateInfoType) en.Value;
							if (Info.bToRemove)
							{
								Info.pAttrObserver = null;
								// remove it from list
								AttachedObservers.Remove(en.Key);
								// restart
								bFound = true;
								// Once the last entry is purged, the hub detaches from the manager
								// and drops its reference to it, as Detach does.
								if (AttachedObservers.Count==0)
								{
									// detach from manager
									m_ObserverManager.Detach(m_hParent,m_AccessType,m_Channel);
									m_ObserverManager=null;
								}
							}
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Attach all needed flexible observers
		/// </summary>
		/// <param name="hObserver"></param>
		/// <param name="pSDKObserverCallback"></param>
		/// <returns></returns>
		public int Attach(int hObserver, SDKObserver pSDKObserverCallback)
		{
			UpdateInfoType newObserver = new UpdateInfoType();

			// store observer

			newObserver.pAttrObserver = pSDKObserverCallback;
			newObserver.hObserver = hObserver;
			
			// disable it by default
			newObserver.bEnabled = false;
			newObserver.bToRemove = false;

			m_lLastSDKHandle++;

			AttachedObservers[m_lLastSDKHandle] = newObserver;

			if (AttachedObservers.Count==1)
				m_ObserverManager.Attach(m_hParent,m_AccessType,m_Channel);

			return m_lLastSDKHandle;
		}
		/// <summary>
		/// Unknown handles and entries already enabled are ignored. The post-increment tests the
		/// count before it rises, so only the first enable calls the manager. Later enables replay
		/// m_LastUpdatedObject at once instead of waiting for the next change.
		/// </summary>
		public void Enable(int hCallback)
		{
			if (AttachedObservers.Contains(hCallback))
			{
				UpdateInfoType moduleInfo = (UpdateInfoType) AttachedObservers[hCallback];

				if (!moduleInfo.bEnabled)
				{
					moduleInfo.bEnabled = true;
					if (m_lEnabledCounter++==0)
					{
						m_ObserverManager.Enable(m_hParent,m_AccessType,m_Channel);
					}
					else if (m_LastUpdatedObject!=null)
						// update disabled observer
						moduleInfo.pAttrObserver.ShowObject(m_LastUpdatedObject);
				}
			}
		}
		/// <summary>
		/// Unknown handles and entries already disabled are ignored. The pre-decrement tests the
		/// count after it falls, so the manager is disabled only when it reaches 0.
		/// </summary>
		public void Disable(int hCallback)
		{
			if (AttachedObservers.Contains(hCallback))
			{
				UpdateInfoType moduleInfo = (UpdateInfoType) AttachedObservers[hCallback];

				if (moduleInfo.bEnabled)
				{
					moduleInfo.bEnabled = false;
					if (--m_lEnabledCounter==0)
					{
						m_ObserverManager.Disable(m_hParent,m_AccessType,m_Channel);
					}
				}
			}
		}
		/// <summary>
		/// Outside an update, the entry and its AttributeObservers slot, keyed by the stored
		/// hObserver kind, are removed at once, and the last removal detaches from the manager.
		/// During ShowObject the entry is only flagged and disabled, and ShowObject purges it
		/// afterwards.
		/// </summary>
		public void Detach(int hCallback)
		{
			if (AttachedObservers.Contains(hCallback))
			{
				UpdateInfoType	Info = (UpdateInfoType) AttachedObservers[hCallback];

				if (!m_bUpdating)
				{
					Info.pAttrObserver = null;
					// remove it from list
					AttachedObservers.Remove(hCallback);
					if (AttributeObservers.Contains(Info.hObserver))
						AttributeObservers.Remove(Info.hObserver);

					if (AttachedObservers.Count==0)
					{
						// detach from manager
						m_ObserverManager.Detach(m_hParent,m_AccessType,m_Channel);
						m_ObserverManager=null;
					}
				}
				else
				{
					if (AttributeObservers.Contains(Info.hObserver))
						AttributeObservers.Remove(Info.hObserver);

					Info.bEnabled = false;
					Info.bToRemove = true;
					m_bDirty=true;
				}
			}
		}
		#endregion

	}
	#endregion

	#region SDKObserver

	/// <summary>
	/// Base for a per-attribute fan-out to module callbacks. Handles issued by Attach key the
	/// Modules table. Enable and Disable count enabled callbacks and tell the parent hub when the
	/// count crosses zero. Removals asked for during a notification pass are deferred through
	/// bToRemove and m_bDirty.
	/// </summary>
	public abstract class SDKObserver : ISDKObserver
	{
		/// <summary>
		/// hCallback is the caller's own id, passed back in each callback Update; it differs from
		/// the Modules key that Attach returns.
		/// </summary>
		protected internal class ModuleInfoType
		{
			public int hCallback;
			public ISDKObserverCallback pModuleCB;
			public bool bEnabled;
			public bool bToRemove;
		}

		#region member variables
		/// <summary>
		/// Static, so it is shared by every SDKObserver subclass and instance.
		/// </summary>
		private static int LastHandle=0;
		protected CWGenericDataType	m_DataObject;
		protected Hashtable Modules;
		/// <summary>
		/// Set to a clone of Modules during a notification pass and nulled by RemoveDirtyObservers;
		/// Detach reads it only while m_bUpdating is true.
		/// </summary>
		protected Hashtable ModulesUpdate;
		private SDKObjectObserver	m_Parent;
		private int					m_hObserver;
		private CWTracer			_Tracer;
		protected CWTracer			Tracer{get{return _Tracer;}}
		private CWBaseDTM			_DTMModule;
		/// <summary>
		/// Bound once to ExecuteCall in the constructor and handed to each job queued by Update.
		/// </summary>
		private ZenbeFen.JobManager.delAsyncJobExecute  _JobExecuter;
		#endregion
		#region public methodes
		protected bool m_bUpdating=false;
		protected bool m_bDirty=false;
		/// <summary>
		/// Stays false until the first notification; subclasses use it to force that first one even
		/// when the value equals their cached default.
		/// </summary>
		protected bool m_bUpdated=false;
		protected long m_lEnabledCounter=0;
		protected long m_lAttachedCounter=0;
		public SDKObserver()
		{
			Modules	= new Hashtable();
			_JobExecuter = new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteCall);
		}
		public abstract void ShowObject(CWGenericDataType changedObject);
		/// <summary>
		/// Ignores both arguments and does nothing.
		/// </summary>
		public void ShowObject(enumSDKAccessType AccessType, object pObject)
		{}
		/// <summary>
		/// Registers this observer with the hub and keeps the hub handle for later Enable, Disable
		/// and Detach calls. A null hub leaves m_Parent unset.
		/// </summary>
		public void Initialize(int hObserver,SDKObjectObserver pSDKObjectObserver)
		{
			if (pSDKObjectObserver!=null)
			{
				m_Parent = pSDKObjectObserver;
				m_hObserver = m_Parent.Attach(hObserver,this);
			}
		}
		/// <summary>
		/// DTMModule must be non-null, since its Tracer is read. Setting _DTMModule here is what
		/// lets Update queue jobs.
		/// </summary>
		public void SetDataObject(CWGenericDataType DataObject, CWBaseDTM DTMModule)
		{
			m_DataObject = DataObject;
			_DTMModule = DTMModule;
			_Tracer = DTMModule.Tracer;
		}
		/// <summary>
		/// Adds a disabled entry and raises the attached count, but does not contact the hub, which
		/// Initialize already attached to.
		/// </summary>
		public int Attach(int hObserver, ISDKObserverCallback pSDKObserverCallback)
		{
			LastHandle++;

			ModuleInfoType moduleInfo = new ModuleInfoType();

			// store observer
			moduleInfo.hCallback = hObserver;
			moduleInfo.pModuleCB = pSDKObserverCallback;
			
			// disable it by default
			moduleInfo.bEnabled = false;
			moduleInfo.bToRemove = false;
			Modules.Add(LastHandle,moduleInfo);
			m_lAttachedCounter++;
			return LastHandle;
		}
		/// <summary>
		/// Subclasses compare m_lEnabledCounter before and after this call to tell whether it
		/// actually enabled the callback.
		/// </summary>
		public virtual void Enable(int hCallback)
		{
			if (Modules.Contains(hCallback))
			{
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];

				if (!moduleInfo.bEnabled)
				{
					moduleInfo.bEnabled = true;
					if (m_lEnabledCounter++==0)
					{
						m_Parent.Enable(m_hObserver);
					}
				}
			}
		}
		/// <summary>
		/// Outside an update, the last detach tells the hub to detach this observer. During an
		/// update, the entry is flagged in Modules and in ModulesUpdate. Both clones are shallow,
		/// so these are the same object, and RemoveDirtyObservers removes it later.
		/// </summary>
		public virtual void Detach(int hCallback)
		{
			if (Modules.Contains(hCallback))
			{
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];

				// An enabled callback is disabled first, so the enabled count, the parent and the
				// subclass's data object delegate are released as by Disable.
				if (moduleInfo.bEnabled)
					Disable(hCallback);
				if (!m_bUpdating)
				{
					if (--m_lAttachedCounter==0)
					{
						m_Parent.Detach(m_hObserver);
						m_Parent=null;
					}

					// remove from list of observers
					Modules.Remove(hCallback);
				}
				else
				{
					moduleInfo.bToRemove = true;
					m_bDirty=true;
					if (ModulesUpdate.Contains(hCallback))
					{
						moduleInfo = (ModuleInfoType) ModulesUpdate[hCallback];
						moduleInfo.bToRemove=true;
						m_bDirty=true;
					}
				}

			}
		}
		/// <summary>
		/// Mirrors Enable: when the enabled count drops to 0, this observer is disabled at the hub.
		/// </summary>
		public virtual void Disable(int hCallback)
		{
			if (Modules.Contains(hCallback))
			{
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];

				if (moduleInfo.bEnabled)
				{
					moduleInfo.bEnabled = false;
					if (--m_lEnabledCounter==0)
					{
						m_Parent.Disable(m_hObserver);
					}
				}
			}
		}
		#endregion
		#region internal methodes

		/// <summary>
		/// Queues an SDKJobSingleUpdate on the DTM job manager instead of calling the callback
		/// directly. It does nothing before SetDataObject has set _DTMModule.
		/// </summary>
		internal void Update(ModuleInfoType ModuleData, object newValue)
		{
			if (_DTMModule != null)
				((ZenbeFen.JobManager.clsInvokeManager)_DTMModule.JobManager).QueueJob(new SDKJobSingleUpdate(ModuleData, newValue, _JobExecuter));
		}

		/// <summary>
		/// Walks a clone so it can remove from Modules safely. Each removal lowers the attached
		/// count, and reaching 0 detaches this observer from the hub. ModulesUpdate is nulled even
		/// when nothing was dirty.
		/// </summary>
		internal void RemoveDirtyObservers()
		{
			if (m_bDirty)
			{
				Hashtable Clone = (Hashtable)Modules.Clone();
				m_bDirty=false;
				IDictionaryEnumerator en = Clone.GetEnumerator();
				while (en.MoveNext())
				{
					ModuleInfoType moduleInfo = (ModuleInfoType) en.Value;
					// remove
					if (moduleInfo.bToRemove)
					{
						if (--m_lAttachedCounter==0)
						{
							m_Parent.Detach(m_hObserver);
							m_Parent = null;
						}
						Modules.Remove(en.Key);
					}
				}
			}
			ModulesUpdate = null;
		}
		#endregion
		#region private methodes
		/// <summary>
		/// Runs on the job manager for each queued job and ignores other job types. A callback
		/// exception is logged rather than passed on, and the method returns true in every case.
		/// </summary>
		private bool ExecuteCall(ZenbeFen.JobManager.clsAsyncJob Job, bool bSynchronous)
		{
			if (Job is SDKJobSingleUpdate)
			{
				SDKJobSingleUpdate JobData  = Job as SDKJobSingleUpdate;
				try
				{
					JobData.ModuleData.pModuleCB.Update(JobData.ModuleData.hCallback, JobData.Data);
				}
				catch (Exception exc)
				{
					Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of " + m_DataObject.Name, exc);
				}
			}
			return true;
		}
		#endregion
	}
	#endregion

	#region SDKObserverAvailable

	/// <summary>
	/// Reports availability as true to its callbacks; unlike the delegate-driven observers, it
	/// registers nothing on the data object.
	/// </summary>
	public class SDKObserverAvailable : SDKObserver
	{
		public SDKObserverAvailable()
		{
		}

		/// <summary>
		/// Ignores changedObject and sends true to every enabled callback on each call, with no
		/// change check.
		/// </summary>
		public override void ShowObject(CWGenericDataType changedObject)
		{
			m_bUpdating = true;

			// Copy the list of Observers to where all changes are done
			ModulesUpdate= (Hashtable)Modules.Clone();
			ModuleInfoType	Info;

			IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();
			while (en.MoveNext())
			{
				Info = (ModuleInfoType) en.Value;
				if (Info.bEnabled && !Info.bToRemove)
				{
					try
					{
						Info.pModuleCB.Update(Info.hCallback, true);
					}
					catch(Exception exc)
					{
						Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of available attribute of " + m_DataObject.Name, exc);
					}
				}
			}
			m_bUpdating=false;
			RemoveDirtyObservers();
		}
		/// <summary>
		/// s is below the new count only if base.Enable really enabled this callback; that callback
		/// then gets true at once.
		/// </summary>
		public override void Enable(int hCallback)
		{
			long s = m_lEnabledCounter;
			base.Enable (hCallback);

			if (s < m_lEnabledCounter)
			{
				// first enabled
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];
				try
				{
					moduleInfo.pModuleCB.Update(moduleInfo.hCallback, true);
				}
				catch(Exception exc)
				{
					Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of available attribute of " + m_DataObject.Name, exc);
				}
				if (m_lEnabledCounter==1)
				{
					// Serial object do not update thier available value
				}
			}
		}
		public override void Disable(int hCallback)
		{
			base.Disable (hCallback);
			if (m_lEnabledCounter==0)
			{
				// Serial object do not update thier available value
			}

		}
		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);
			if (Modules.Count==0)
			{
				// Serial object do not update thier available value
			}

		}
		/// <summary>
		/// Pushes the given value to each enabled callback; it sets m_bUpdated, which this class
		/// does not read.
		/// </summary>
		public void Update(bool bValue)
		{
			// Copy the list of Observers to where all changes are done
			ModulesUpdate= (Hashtable)Modules.Clone();
			ModuleInfoType	Info;
			IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();

			m_bUpdated=true;

			// multiple updates
			m_bUpdating = true;
			while (en.MoveNext())
			{
				Info = (ModuleInfoType) en.Value;
				if (Info.bEnabled && !Info.bToRemove)
				{
					try
					{
						Info.pModuleCB.Update(Info.hCallback, bValue);
					}
					catch(Exception exc)
					{
						Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of available attribute of " + m_DataObject.Name, exc);
					}
				}
			}
			m_bUpdating=false;
			RemoveDirtyObservers();
		}
	}
	#endregion

	#region SDKObserverCustom01

	/// <summary>
	/// Forwards the data object's Available flag. ShowObject supplies the first value, and later
	/// changes arrive through the AvailableChanged delegate that calls Update.
	/// </summary>
	public class SDKObserverCustom01 : SDKObserver
	{
		public SDKObserverCustom01()
		{
		}
		/// <summary>
		/// Notifies only while m_bUpdated is false, so only the first ShowObject call does
		/// anything; later calls just null ModulesUpdate through RemoveDirtyObservers.
		/// </summary>
		public override void ShowObject(CWGenericDataType changedObject)
		{
			if (!m_bUpdated)
			{
				m_bUpdated=true;
				m_bUpdating = true;

				// Copy the list of Observers to where all changes are done
				ModulesUpdate= (Hashtable)Modules.Clone();
				ModuleInfoType	Info;

				IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();
				while (en.MoveNext())
				{
					Info = (ModuleInfoType) en.Value;
					if (Info.bEnabled && !Info.bToRemove)
					{
						try
						{
							Info.pModuleCB.Update(Info.hCallback, changedObject.Available);
						}
						catch(Exception exc)
						{
							Tracer.Exception(TRACE_MODULE.TM_SERIAL, exc);
						}
					}
				}
			}
			m_bUpdating=false;
			RemoveDirtyObservers();
		}
		/// <summary>
		/// Example: enabling callback A takes the count from 0 to 1, so A gets the current
		/// Available value and the delegate is registered. Enabling B then takes it to 2, so B gets
		/// the value only.
		/// </summary>
		public override void Enable(int hCallback)
		{
			long s = m_lEnabledCounter;
			base.Enable (hCallback);

			if (s < m_lEnabledCounter)
			{
				// first enabled
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];
				try
				{
					moduleInfo.pModuleCB.Update(moduleInfo.hCallback, m_DataObject.Available);
				}
				catch(Exception exc)
				{
					Tracer.Exception(TRACE_MODULE.TM_SERIAL, exc);
				}
				if (m_lEnabledCounter==1)
				{
					m_DataObject.AddAvailableDelegate(new AvailableChanged(Update));
				}
			}
		}
		/// <summary>
		/// The delegate is removed once no callback is enabled, which stops further Update calls.
		/// </summary>
		public override void Disable(int hCallback)
		{
			base.Disable (hCallback);
			if (m_lEnabledCounter==0)
				m_DataObject.RemoveAvailableDelegate(new AvailableChanged(Update));

		}
		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);
			if (Modules.Count==0)
				m_DataObject.RemoveAvailableDelegate(new AvailableChanged(Update));
		}
		/// <summary>
		/// Called by the data object's AvailableChanged delegate; pushes each value to every
		/// enabled callback without comparing it to the last one.
		/// </summary>
		public void Update(bool bValue)
		{
			// Copy the list of Observers to where all changes are done
			ModulesUpdate= (Hashtable)Modules.Clone();
			ModuleInfoType	Info;
			IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();

			m_bUpdated=true;

			// multiple updates
			m_bUpdating = true;
			while (en.MoveNext())
			{
				Info = (ModuleInfoType) en.Value;
				if (Info.bEnabled && !Info.bToRemove)
				{
					try
					{
						Info.pModuleCB.Update(Info.hCallback, bValue);
					}
					catch(Exception exc)
					{
						Tracer.Exception(TRACE_MODULE.TM_SERIAL, exc);
					}
				}
			}
			m_bUpdating=false;
			RemoveDirtyObservers();
		}
	}
	#endregion

	#region SDKObserverHandling

	/// <summary>
	/// Caches the last reported handling value, starting at HNDL_MANUAL, so that callbacks hear
	/// only real changes.
	/// </summary>
	public class SDKObserverHandling : SDKObserver
	{
		private HANDLING m_OldValue = HANDLING.HNDL_MANUAL;
		public SDKObserverHandling()
		{
		}
		/// <summary>
		/// Example: the first call with HNDL_MANUAL still notifies, because m_bUpdated is false; a
		/// second call with the same value does nothing.
		/// </summary>
		public override void ShowObject(CWGenericDataType changedObject)
		{
			if ((changedObject.Handling != m_OldValue) || !m_bUpdated)
			{
				m_OldValue = changedObject.Handling;
				m_bUpdated=true;

				m_bUpdating = true;

				// Copy the list of Observers to where all changes are done
				ModulesUpdate= (Hashtable)Modules.Clone();
				ModuleInfoType	Info;

				IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();
				while (en.MoveNext())
				{
					Info = (ModuleInfoType) en.Value;
					if (Info.bEnabled && !Info.bToRemove)
					{
						try
						{
							Info.pModuleCB.Update(Info.hCallback, changedObject.Handling);
						}
						catch(Exception exc)
						{
							Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of handling attribute of " + m_DataObject.Name, exc);
						}
					}
				}
				m_bUpdating=false;
				RemoveDirtyObservers();
			}
		}
		/// <summary>
		/// A newly enabled callback gets the cached value as an int, not a fresh read; before any
		/// notification, that is HNDL_MANUAL.
		/// </summary>
		public override void Enable(int hCallback)
		{
			long s = m_lEnabledCounter;
			base.Enable (hCallback);

			if (s < m_lEnabledCounter)
			{
				// first enabled
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];
				try
				{
					moduleInfo.pModuleCB.Update(moduleInfo.hCallback, (int)m_OldValue);
				}
				catch(Exception exc)
				{
					Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of handling attribute of " + m_DataObject.Name, exc);
				}
				if (m_lEnabledCounter==1)
				{
					m_DataObject.AddHandlingDelegate(new HandlingChanged(Update));
				}
			}
		}
		public override void Disable(int hCallback)
		{
			base.Disable (hCallback);
			if (m_lEnabledCounter==0)
			{
				// Stop updating disabled observers
				m_DataObject.RemoveHandlingDelegate(new HandlingChanged(Update));
			}
		}
		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);
			if (Modules.Count==0)
			{
				// Stop updating
				m_DataObject.RemoveHandlingDelegate(new HandlingChanged(Update));
			}
		}
		/// <summary>
		/// Called by the HandlingChanged delegate and filtered like ShowObject. The cache is
		/// updated before the loop, so a repeat of the same value from inside a callback is
		/// ignored.
		/// </summary>
		public void Update(HANDLING newValue)
		{
			if ((newValue != m_OldValue) || !m_bUpdated)
			{
				// Copy the list of Observers to where all changes are done
				ModulesUpdate= (Hashtable)Modules.Clone();
				ModuleInfoType	Info;
				IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();

				m_OldValue = newValue;
				m_bUpdated=true;

				// multiple updates
				m_bUpdating = true;
				while (en.MoveNext())
				{
					Info = (ModuleInfoType) en.Value;
					if (Info.bEnabled && !Info.bToRemove)
					{
						try
						{
							Info.pModuleCB.Update(Info.hCallback, newValue);
						}
						catch(Exception exc)
						{
							Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of handling attribute of " + m_DataObject.Name, exc);
						}
					}
				}
				m_bUpdating=false;
				RemoveDirtyObservers();
			}
		}
	}
	#endregion

	#region SDKObserverIcon

	/// <summary>
	/// Same pattern as the handling observer, for the icon index; the cached index starts at 0.
	/// </summary>
	public class SDKObserverIcon : SDKObserver
	{
		private int m_OldValue=0;
		public SDKObserverIcon()
		{
		}

		/// <summary>
		/// Notifies on the first call, or whenever the icon index differs from the cached one.
		/// </summary>
		public override void ShowObject(CWGenericDataType changedObject)
		{
			if (!m_bUpdated || (changedObject.IconIndex != m_OldValue))
			{
				m_OldValue = changedObject.IconIndex;
				m_bUpdated=true;
				
				m_bUpdating = true;

				// Copy the list of Observers to where all changes are done
				ModulesUpdate= (Hashtable)Modules.Clone();
				ModuleInfoType	Info;

				IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();
				while (en.MoveNext())
				{
					Info = (ModuleInfoType) en.Value;
					if (Info.bEnabled && !Info.bToRemove)
					{
						try
						{
							Info.pModuleCB.Update(Info.hCallback, changedObject.IconIndex);
						}
						catch(Exception exc)
						{
							Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of icon attribute of " + m_DataObject.Name, exc);
						}
					}
				}
				m_bUpdating=false;
				RemoveDirtyObservers();
			}
		}
		/// <summary>
		/// A newly enabled callback gets the cached index at once; the first enable also registers
		/// the IconChanged delegate.
		/// </summary>
		public override void Enable(int hCallback)
		{
			long s = m_lEnabledCounter;
			base.Enable (hCallback);

			if (s < m_lEnabledCounter)
			{
				// first enabled
				ModuleInfoType moduleInfo = (ModuleInfoType) Modules[hCallback];
				try
				{
					moduleInfo.pModuleCB.Update(moduleInfo.hCallback, m_OldValue);
				}
				catch(Exception exc)
				{
					Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of icon attribute of " + m_DataObject.Name, exc);
				}
				if (m_lEnabledCounter==1)
				{
					m_DataObject.AddIconDelegate(new IconChanged(Update));
				}
			}
		}
		/// <summary>
		/// Unregisters the delegate once no callback is enabled, so later icon changes no longer
		/// reach Update.
		/// </summary>
		public override void Disable(int hCallback)
		{
			base.Disable (hCallback);
			if (m_lEnabledCounter==0)
			{
				// Stop updating disabled observers
				m_DataObject.RemoveIconDelegate(new IconChanged(Update));
			}
		}
		public override void Detach(int hCallback)
		{
			base.Detach (hCallback);
			if (Modules.Count==0)
			{
				// Stop updating
				m_DataObject.RemoveIconDelegate(new IconChanged(Update));
			}
		}
		/// <summary>
		/// Called by the IconChanged delegate. Example: with the cache at 3, Update(3) does nothing
		/// after the first notification, and Update(5) stores 5 and notifies the enabled callbacks.
		/// </summary>
		public void Update(int newValue)
		{
			if ((newValue != m_OldValue) || !m_bUpdated)
			{
				// Copy the list of Observers to where all changes are done
				ModulesUpdate= (Hashtable)Modules.Clone();
				ModuleInfoType	Info;
				IDictionaryEnumerator en = ModulesUpdate.GetEnumerator();

				m_OldValue = newValue;
				m_bUpdated=true;
				
				// multiple updates
				m_bUpdating = true;
				while (en.MoveNext())
				{
					Info = (ModuleInfoType) en.Value;
					if (Info.bEnabled && !Info.bToRemove)
					{
						try
						{
							Info.pModuleCB.Update(Info.hCallback, newValue);
						}
						catch(Exception exc)
						{
							Tracer.Exception(TRACE_MODULE.TM_SERIAL, "Exception within update of icon attribute of " + m_DataObject.Name, exc);
						}
					}
				}
				m_bUpdating=false;
				RemoveDirtyObservers();
			}
		}
	}
	#endregion

}
