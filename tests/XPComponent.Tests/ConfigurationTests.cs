using CWGenericBase;
using XPComponent.CustomSDK1Manager;
using Xunit;

namespace XPComponent.Tests
{
  public class ConfigurationTests
  {
    [Fact]
    public void GoingOnlineLoadsSdkConfFromTheDataPath()
    {
      Host host = new Host();
      Assert.False(host.Manager.IsHandlingFunction(100));

      host.GoOnline();

      Assert.True(host.Manager.IsHandlingFunction(100));
      Assert.Equal("SampleSDK.Parameterization", host.Manager.GetInnerProgID(100));
      Assert.Equal("SampleSDK.Diagnosis", host.Manager.GetInnerProgID(101));
    }

    [Fact]
    public void AFileThatFailsItsSchemaLoadsNothing()
    {
      Host host = new Host(Host.DataPathWith("<SDKConf><GUI id=\"A\" functionID=\"x\"><ProgID value=\"P\"/></GUI></SDKConf>")).GoOnline();

      Assert.False(host.Manager.IsHandlingFunction(100));
      FunctionInfo functions = new FunctionInfo();
      host.Manager.GetFunctions(ref functions);
      Assert.Empty(functions.Entries);
    }
  }
}
