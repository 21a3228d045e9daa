using CWBaseDefinitions;
using CWGenericBase;
using CWGenericXPBase;

namespace XPComponent.CustomSDK1Manager
{
  /// <summary>
  /// Im ShowObject-Bereich sind einige IF-Konstrukte geloescht worden, da die gerade nicht benoetigt werden.
  /// Die Callbackparameter sind teilweise nach den anderen SDKObservern angepasst worden.
  /// </summary>
  public class SDKObserverMenuItems : SDKObserver
  {
    public SDKObserverMenuItems()
      : base()
    {
    }

    /// <summary>
    /// Leaves the base behaviour empty: a changed object sends nothing to the modules.
    /// </summary>
    public override void ShowObject(CWGenericDataType changedObject)
    {
    }
  }
}
