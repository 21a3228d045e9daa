/*
 * Test doubles for the manager's module and async status interfaces. TestModule stores what
 * Initialize receives and records each state, language, destroy query and disconnect query,
 * answering Ok. BusyModule counts the same calls but answers RetryLater and NotOk, which drives
 * the manager's retry and refusal paths. AsyncStatus only holds what RequestModule writes into it.
 */
using System.Collections.Generic;
using SDKTYPELIBLib;

namespace XPComponent.Tests
{
  // An SDK module as the tests' COM control: it records what its manager calls.
  public class TestModule : ISDKModule
  {
    /// <summary>
    /// These four fields keep whatever Initialize passed and stay at their defaults until it runs.
    /// </summary>
    public string ModuleId;
    public int FunctionId;
    public string InitString;
    public ISDKManager Manager;
    public readonly List<enumSDKConnectionState> States = new List<enumSDKConnectionState>();
    public readonly List<string> Languages = new List<string>();
    public readonly List<string> DestroyQueries = new List<string>();
    /// <summary>
    /// Counts every QueryDisconnect, BusyModule's included, so release retries can be counted.
    /// </summary>
    public int QueryDisconnectCalls;
    public bool Disconnected;

    public void Initialize(string strModuleID, int iFunctionId, string strInitialization, ISDKManager SDKManager)
    {
      ModuleId = strModuleID;
      FunctionId = iFunctionId;
      InitString = strInitialization;
      Manager = SDKManager;
    }

    public void OnConnectionStatusChange(string strBusID, enumSDKConnectionState enStatus) { States.Add(enStatus); }
    public void OnLanguageIDChange(string strNewLanguageID) { Languages.Add(strNewLanguageID); }

    public virtual enumSDKQueryDisconnectResult QueryDestroyModule(string strModuleID)
    {
      DestroyQueries.Add(strModuleID);
      return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk;
    }

    public virtual enumSDKQueryDisconnectResult QueryDisconnect()
    {
      QueryDisconnectCalls++;
      return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultOk;
    }

    /// <summary>
    /// Only sets the flag; the module's logs stay readable afterwards.
    /// </summary>
    public void Disconnect() { Disconnected = true; }
    public object GetPersistentData() { return "data of " + ModuleId; }
    public void SetPersistentData(object oData) { }
    public bool OnIdle(int iCount) { return true; }
    public bool OnPrint(ref object oPrintData, int iType) { return true; }
    public bool OnFdtPrint(ref string strXmlDocument) { return true; }
    public object GetModuleKey() { return "key"; }
  }

  // A module that keeps asking to be retried and refuses to let others go.
  public class BusyModule : TestModule
  {
    public override enumSDKQueryDisconnectResult QueryDisconnect()
    {
      // The base call keeps the counter going; only the answer differs.
      base.QueryDisconnect();
      return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultRetryLater;
    }

    public override enumSDKQueryDisconnectResult QueryDestroyModule(string strModuleID)
    {
      // The query is logged through the base, then refused.
      base.QueryDestroyModule(strModuleID);
      return enumSDKQueryDisconnectResult.enumSDKQueryDisconnectResultNotOk;
    }
  }

  /// <summary>
  /// Both properties keep their defaults unless the manager sets them.
  /// </summary>
  public class AsyncStatus : ISDKAsyncStatus
  {
    public object Result { get; set; }
    public enumSDKAsyncStatus Status { get; set; }
  }
}
