// Stand-in for the GUI interfaces type library (CWBASEINTERFACESLib): how the frame's GUI
// connector talks to a DTM's channel and components.
using System;

namespace CWBASEINTERFACESLib
{
  public interface ICWGUIConnector
  {
    bool OnInit(string strInvokeId, string strFunctionCall);
    string GetInnerControlGUID(string strInvokeId, string strFunctionCall);
    void OnInnerControlCreated(string strInvokeId, object oInner);
    bool OnPrepareToRelease(string strInvokeId);
    void OnError(string strInvokeId, string strMessage);
  }

  public interface ICWGUIConnector2 : ICWGUIConnector
  {
    void SetGuiInformer(string strInvokeId, ICWGUIInformer pInformer);
  }

  // The frame's informer for an open GUI; handed on, never called here.
  public interface ICWGUIInformer
  {
  }
}
