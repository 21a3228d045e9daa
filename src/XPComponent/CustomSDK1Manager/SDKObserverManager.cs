using System;
using System.Collections;

using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;
using SDKTYPELIBLib;

namespace XPComponent.CustomSDK1Manager
{
  /// <summary>
  /// Manages the observers.
  /// </summary>
  public class SDKObserverManager
  {
    /// <summary>
    /// Contains all observers of the object. Its useless to make a storage for all objects, because we would only have this one.
    /// Can be done at initialization for all other modules specific SDK observers, that makes the hashtable member obsolete.
    /// </summary>
    private Hashtable[] ObjectObserver = new Hashtable[4];

    /// <summary>
    /// Set only by Initialize; GetObjectObserver, Enable, Disable and Detach without a channel
    /// dereference it, so Initialize must run before any of them.
    /// </summary>
    private CWCustomBusinessObject m_BO;

    /// <summary>
    /// Helper type to store more infos about one observer.
    /// </summary>
    private class ObjectObserverInfo
    {
      public SDKObjectObserver ObjectObserver;
      public bool bEnabled;    // TRUE, wenn der Obsever aktiv ist.
      public bool bToRemove;    // TRUE, wenn der Observer beim naechsten Observerfall geloescht werden soll.
      /// <summary>
      /// Detach removes the entry only when this counter reaches zero, so each Attach must be
      /// paired with one Detach.
      /// </summary>
      public Int64 lAttachedCounter;  // Um mehrfaches Anhaengen von einem Modul auszuschliessen. Nur beim Observer notwendig, da es nur einen Observer fuer beide Zugriffsarten gibt.
      public XPCustomGUIChannel Channel;

      public ObjectObserverInfo()
      {
      }
    }

    // ----------------------------------------------------
    // *** Konstruktion/Destruktion ***
    public SDKObserverManager()
    {
      // Slots 0 and 1 are indexed by the access mode and map object ID to one ObjectObserverInfo;
      // slots 2 and 3 are the same mode plus 2 and map object ID to an ArrayList of per-channel
      // infos.
      ObjectObserver[1] = new Hashtable();
      ObjectObserver[0] = new Hashtable();
      ObjectObserver[2] = new Hashtable();
      ObjectObserver[3] = new Hashtable();
    }

    /// <summary>
    /// Initialication of the class, normal: at construction time   
    /// </summary>
    /// <returns></returns>
    internal bool Initialize(CWBaseBusinessObject BOModule)
    {
      m_BO = (CWCustomBusinessObject)BOModule;
      return true;
    }

    /// <summary>
    /// Free      
    /// </summary>
    internal void Release()
    {
    }
    // ----------------------------------------------------
    // *** Methoden des Interfaces ***
    /// <summary>
    /// Returns with the pointer of a initialisized SDKObserver for the object.
    /// </summary>
    /// <param name="pDDObject"></param>
    /// <returns></returns>
    public ISDKObjectObserver GetObjectObserver(SDKObjectID pDDObject)
    {
      ObjectObserverInfo Info = null;

      //Atinchnittstelle
      if (pDDObject.Channel == null)
      {
        // Hashtable lookups here are keyed by pDDObject.ID, while Attach, Enable, Disable and
        // Detach look up by hCallback; the two must carry the same value for an entry to be found.
        if (ObjectObserver[(int)pDDObject.AccessMode].Contains(pDDObject.ID))
          Info = (ObjectObserverInfo)ObjectObserver[(int)pDDObject.AccessMode][pDDObject.ID];
        else
        {
          // Anlegen des Objektes und initialisieren
          Info = new SDKObserverManager.ObjectObserverInfo();
          Info.bEnabled = false;
          Info.lAttachedCounter = 0;
          Info.bToRemove = false;
          Info.Channel = pDDObject.Channel;
          Info.ObjectObserver = new SDKObjectObserver();

          // Static access reads the object from the PRM dataset, every other mode from SPM;
          // Enable, Disable and Detach use the same split, so these choices must stay in step.
          if (pDDObject.AccessMode == enumSDKAccessType.enumSDKAccess_Static)
            Info.ObjectObserver.Initialize(this, m_BO.DTMModule, pDDObject.AccessMode, pDDObject.ID, m_BO.GetObject(DATASET.DATASET_PRM, pDDObject.ID), null);
          else
            Info.ObjectObserver.Initialize(this, m_BO.DTMModule, pDDObject.AccessMode, pDDObject.ID, m_BO.GetObject(DATASET.DATASET_SPM, pDDObject.ID), null);

          // Aktuellen Zustand zurueckgeben
          ObjectObserver[(int)pDDObject.AccessMode].Add(pDDObject.ID, Info);
        }
      }
      else
      {
        // Channelschnittstelle
        if (!ObjectObserver[(int)pDDObject.AccessMode + 2].Contains(pDDObject.ID))
        {
          // The list is created before the search so that the cast below never sees a missing key.
          ObjectObserver[(int)pDDObject.AccessMode + 2].Add(pDDObject.ID, new ArrayList());
        }

        // Diesen Objekt nach dem Channel als Key noch nicht zugreiffbar => Observer anlegen
        bool Found = false;
        // The loop does not stop on a match; if two entries share a channel, the last one wins.
        foreach (ObjectObserverInfo Info_Iterate in (ArrayList)ObjectObserver[(int)pDDObject.AccessMode + 2][pDDObject.ID])
        {
          // Channels are matched by reference, not by value.
          if (Info_Iterate.Channel == pDDObject.Channel)
          {
            Found = true;
            Info = Info_Iterate;
          }
        }

        // A new observer starts disabled with a counter of zero; it is only counted after a
        // separate Attach call.
        if (!Found)
        {
          // Anlegen des Objektes und initialisieren
          Info = new SDKObserverManager.ObjectObserverInfo();
          Info.bEnabled = false;
          Info.lAttachedCounter = 0;
          Info.bToRemove = false;
          Info.Channel = pDDObject.Channel;
          Info.ObjectObserver = new SDKObjectObserver();

          if (pDDObject.AccessMode == enumSDKAccessType.enumSDKAccess_Static)
            Info.ObjectObserver.Initialize(this, m_BO.DTMModule, pDDObject.AccessMode, pDDObject.ID, pDDObject.Channel.GetObject(DATASET.DATASET_PRM, pDDObject.ID), pDDObject.Channel);
          else
            Info.ObjectObserver.Initialize(this, m_BO.DTMModule, pDDObject.AccessMode, pDDObject.ID, pDDObject.Channel.GetObject(DATASET.DATASET_SPM, pDDObject.ID), pDDObject.Channel);

          // Aktuellen Zustand zurueckgeben
          ArrayList al = (ArrayList)ObjectObserver[(int)pDDObject.AccessMode + 2][pDDObject.ID];
          al.Add(Info);
        }
      }

      // Rueckgabe des Observers
      if (Info != null)
        return Info.ObjectObserver;
      else
        return null;
    }

    /// <summary>
    /// Anzeigen eines Zustandes an alle angemeldeten Module mit Angabe des Zugriffsmodus. Wenn ein Objekt am Observer abgemeldet werden soll, tue dieses auch.
    /// </summary>
    /// <param name="AccessType">Datset</param>
    /// <param name="changedObject">Geaendertes Objekt</param>
    internal void ShowObject(enumSDKAccessType AccessType, CWGenericDataType changedObject)
    {
      // A null object is ignored; otherwise both the plain and the per-channel observers of that
      // ID are notified.
      if (changedObject != null)
      {
        // Anzeigen, dass ein SDKObectType sich geaendert hat.
        if (ObjectObserver[(int)AccessType].Contains(changedObject.ID))
        {
          ObjectObserverInfo Info = (ObjectObserverInfo)ObjectObserver[(int)AccessType][changedObject.ID];
          Info.ObjectObserver.ShowObject(changedObject);
        }

        // AccessType plus 2 selects the per-channel table for the same mode.
        if (ObjectObserver[(int)AccessType + 2].Contains(changedObject.ID))
        {
          ArrayList Arr = (ArrayList)ObjectObserver[(int)AccessType + 2][changedObject.ID];
          foreach (ObjectObserverInfo Info in Arr)
            Info.ObjectObserver.ShowObject(changedObject);
        }
      }
    }

    /// <summary>
    /// Anzeigen eines Zustandes an alle angemeldeten Module mit Angabe des Zugriffsmodus. Wenn ein Objekt am Observer abgemeldet werden soll, tue dieses auch.
    /// </summary>
    /// <param name="AccessType">Datset</param>
    /// <param name="changedObject">Geaendertes Objekt</param>
    internal void ShowObject(XPCustomGUIChannel Channel, enumSDKAccessType AccessType, CWGenericDataType changedObject)
    {
      // Only the per-channel observers of this channel and ID are notified.
      if (changedObject != null && ObjectObserver[(int)AccessType + 2].Contains(changedObject.ID))
      {
        foreach (ObjectObserverInfo Info in (ArrayList)ObjectObserver[(int)AccessType + 2][changedObject.ID])
          if (Info.Channel == Channel)
            Info.ObjectObserver.ShowObject(changedObject);
      }
    }

    /// <summary>
    /// Ein Module an einen Observer anschliessen
    /// </summary>
    internal void Attach(int hCallback, enumSDKAccessType enAccessMode, XPCustomGUIChannel Channel)
    {
      if (Channel == null)
      {
        // An unknown ID is ignored silently, so Attach before GetObjectObserver has no effect.
        if (ObjectObserver[(int)enAccessMode].Contains(hCallback))
        {
          ObjectObserverInfo Info = (ObjectObserverInfo)ObjectObserver[(int)enAccessMode][hCallback];
          Info.lAttachedCounter = Info.lAttachedCounter + 1;
        }
      }
      else
      {
        if (ObjectObserver[(int)enAccessMode + 2].Contains(hCallback))
        {
          foreach (ObjectObserverInfo Info_Iterate in (ArrayList)ObjectObserver[(int)enAccessMode + 2][hCallback])
          {
            if (Info_Iterate.Channel == Channel)
            {
              Info_Iterate.lAttachedCounter = Info_Iterate.lAttachedCounter + 1;
            }
          }
        }
      }
    }

    /// <summary>
    /// Das Modul im Parameter "hCallback" an diesem Observer muss benachrichtigt werden, daher in die zu updatende Liste an aktive Module im Hashcollection einfuegen.
    /// </summary>
    internal void Enable(int hCallback, enumSDKAccessType enAccessMode, XPCustomGUIChannel Channel)
    {
      if (Channel == null)
      {
        if (ObjectObserver[(int)enAccessMode].Contains(hCallback))
        {
          ObjectObserverInfo Info = (ObjectObserverInfo)ObjectObserver[(int)enAccessMode][hCallback];
          Info.bEnabled = true;

          // The current object is shown before observation of the value starts, so the module gets
          // the present state first.
          if (enAccessMode == enumSDKAccessType.enumSDKAccess_Static)
          {
            Info.ObjectObserver.ShowObject(m_BO.GetObject(DATASET.DATASET_PRM, hCallback));
            m_BO.StartObserveValue(DATASET.DATASET_PRM, hCallback);
          }
          else
          {
            Info.ObjectObserver.ShowObject(m_BO.GetObject(DATASET.DATASET_SPM, hCallback));
            m_BO.StartObserveValue(DATASET.DATASET_SPM, hCallback);
          }
        }
      }
      else
      {
        if (ObjectObserver[(int)enAccessMode + 2].Contains(hCallback))
        {
          foreach (ObjectObserverInfo Info_Iterate in (ArrayList)ObjectObserver[(int)enAccessMode + 2][hCallback])
          {
            if (Info_Iterate.Channel == Channel)
            {
              Info_Iterate.bEnabled = true;

              if (enAccessMode == enumSDKAccessType.enumSDKAccess_Static)
                Info_Iterate.ObjectObserver.ShowObject(Info_Iterate.Channel.GetObject(DATASET.DATASET_PRM, hCallback));
              else
                Info_Iterate.ObjectObserver.ShowObject(Info_Iterate.Channel.GetObject(DATASET.DATASET_SPM, hCallback));
            }
          }
        }
      }
    }

    /// <summary>
    /// Das Modul im Parameter "hCallback" an diesem Observer muss nicht mehr benachrichtigt werden, daher aus der Hashcollection mit den zu updatenden Testst loeschen.
    /// </summary>
    internal void Disable(int hCallback, enumSDKAccessType enAccessMode, XPCustomGUIChannel Channel)
    {
      if (Channel == null)
      {
        if (ObjectObserver[(int)enAccessMode].Contains(hCallback))
        {
          ObjectObserverInfo Info = (ObjectObserverInfo)ObjectObserver[(int)enAccessMode][hCallback];
          Info.bEnabled = false;

          // Only the plain path stops value observation; the channel path only clears the flag.
          if (enAccessMode == enumSDKAccessType.enumSDKAccess_Static)
            m_BO.StopObserveValue(DATASET.DATASET_PRM, hCallback);
          else
            m_BO.StopObserveValue(DATASET.DATASET_SPM, hCallback);

        }
      }
      else
      {
        if (ObjectObserver[(int)enAccessMode + 2].Contains(hCallback))
        {
          foreach (ObjectObserverInfo Info_Iterate in (ArrayList)ObjectObserver[(int)enAccessMode + 2][hCallback])
          {
            if (Info_Iterate.Channel == Channel)
            {
              Info_Iterate.bEnabled = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Das Modul im Parameter "hCallback" an diesem Observer muss nicht mehr benachrichtigt werden, daher ganz aus der Hashcollection entfernen (wenn der Zaehler auf 0 runtergeht).
    /// </summary>
    internal void Detach(int hCallback, enumSDKAccessType enAccessMode, XPCustomGUIChannel Channel)
    {
      if (Channel == null)
      {
        if (ObjectObserver[(int)enAccessMode].Contains(hCallback))
        {
          ObjectObserverInfo Info = (ObjectObserverInfo)ObjectObserver[(int)enAccessMode][hCallback];

          // Zugriff beenden
          if (Info.bEnabled)
            if (enAccessMode == enumSDKAccessType.enumSDKAccess_Static)
              m_BO.StopObserveValue(DATASET.DATASET_PRM, hCallback);
            else
              m_BO.StopObserveValue(DATASET.DATASET_SPM, hCallback);

          // Release runs on every Detach, even when the counter stays above zero and the entry is
          // kept.
          Info.ObjectObserver.Release();

          // Observerobjekt loeschen
          if ((Info.lAttachedCounter = Info.lAttachedCounter - 1) == 0)
            ObjectObserver[(int)enAccessMode].Remove(hCallback);
        }
      }
      else
      {
        if (ObjectObserver[(int)enAccessMode + 2].Contains(hCallback))
        {
          ArrayList Arr = (ArrayList)ObjectObserver[(int)enAccessMode + 2][hCallback];
          IEnumerator e = Arr.GetEnumerator();
          bool bReady = false;

          // The loop stops right after the entry is removed, because an ArrayList enumerator
          // becomes invalid once its list changes.
          while (bReady == false && e.MoveNext())
          {
            ObjectObserverInfo Info_Iterate = (ObjectObserverInfo)e.Current;

            if (Info_Iterate.Channel == Channel)
            {
              Info_Iterate.ObjectObserver.Release();

              // Observerobjekt loeschen
              if ((Info_Iterate.lAttachedCounter = Info_Iterate.lAttachedCounter - 1) == 0)
              {
                Arr.Remove(Info_Iterate);
                bReady = true;
              }
            }
          }

          // An empty channel list is dropped, so a later GetObjectObserver recreates it.
          if (Arr.Count == 0)
            ObjectObserver[(int)enAccessMode + 2].Remove(hCallback);
        }
      }
    }
  }
}
