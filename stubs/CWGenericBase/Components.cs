// Stand-in for the DTM framework's component dispatcher (CWGenericBase, DTMModule.Components):
// the GUI connector that hands the frame's GUI calls to the registered module providers.
using System;
using System.Collections.Generic;
using CWBASEINTERFACESLib;

namespace CWGenericBase
{
  public class CWComponents : ICWGUIConnector2
  {
    private readonly CWBaseDTM _DTMModule;
    private readonly List<ICompModuleProvider2> _Providers = new List<ICompModuleProvider2>();
    // invoke id -> function id, from OnInit
    private readonly Dictionary<string, int> _Functions = new Dictionary<string, int>();
    // invoke id -> the provider that started the control
    private readonly Dictionary<string, ICompModuleProvider2> _Started = new Dictionary<string, ICompModuleProvider2>();
    public readonly Dictionary<string, ICWGUIInformer> Informers = new Dictionary<string, ICWGUIInformer>();

    public CWComponents(CWBaseDTM DTMModule)
    {
      _DTMModule = DTMModule;
    }

    public void Register(ICompModuleProvider2 Provider)
    {
      _Providers.Add(Provider);
    }

    // The function call's text is the function id.
    public bool OnInit(string strInvokeId, string strFunctionCall)
    {
      _Functions[strInvokeId] = Convert.ToInt32(strFunctionCall);
      return true;
    }

    public string GetInnerControlGUID(string strInvokeId, string strFunctionCall)
    {
      int functionId = Convert.ToInt32(strFunctionCall);
      foreach (ICompModuleProvider2 provider in _Providers)
        if (provider.IsHandlingFunction(functionId))
          return provider.GetInnerProgID(functionId);
      return string.Empty;
    }

    public void OnInnerControlCreated(string strInvokeId, object oInner)
    {
      int functionId;
      if (!_Functions.TryGetValue(strInvokeId, out functionId))
        return;
      foreach (ICompModuleProvider2 provider in _Providers)
        if (provider.IsHandlingControl(oInner))
        {
          _Started[strInvokeId] = provider;
          provider.StartActiveXModule(provider.GetInnerProgID(functionId), functionId, strInvokeId, oInner);
          return;
        }
    }

    public bool OnPrepareToRelease(string strInvokeId)
    {
      ICompModuleProvider2 provider;
      if (!_Started.TryGetValue(strInvokeId, out provider))
        return false;
      _Started.Remove(strInvokeId);
      return provider.CloseActiveXModule(_Functions[strInvokeId], strInvokeId);
    }

    public void OnError(string strInvokeId, string strMessage)
    {
      _DTMModule.Tracer.Trace(TRACE_MODULE.FRAME, TRACE_LEVEL.ERROR, strInvokeId + ": " + strMessage);
    }

    public void SetGuiInformer(string strInvokeId, ICWGUIInformer pInformer)
    {
      Informers[strInvokeId] = pInformer;
    }
  }
}
