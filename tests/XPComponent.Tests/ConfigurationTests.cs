/*
 * Tests loading of the SDKConf file in the DTM's data path, which maps function ids and module ids
 * to inner prog ids. The host's manager handles no function until GoOnline loads the file, and a
 * file that fails its schema or a missing file leaves it with none.
 */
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
      // functionID is given as "x" here, which the test expects to fail the schema.
      Host host = new Host(Host.DataPathWith("<SDKConf><GUI id=\"A\" functionID=\"x\"><ProgID value=\"P\"/></GUI></SDKConf>")).GoOnline();

      Assert.False(host.Manager.IsHandlingFunction(100));
      FunctionInfo functions = new FunctionInfo();
      host.Manager.GetFunctions(ref functions);
      Assert.Empty(functions.Entries);
    }

    [Fact]
    public void AMissingFileLoadsNothing()
    {
      Host host = new Host(System.IO.Path.GetTempPath()).GoOnline();

      Assert.False(host.Manager.IsHandlingFunction(100));
      Assert.False(new CWXPConfigReader().LoadSDKConfig(""));
    }

    [Fact]
    public void ReaderFindsProgIdsByFunctionAndModuleId()
    {
      CWXPConfigReader reader = new CWXPConfigReader();
      // LoadSDKConfig is given the folder with a trailing backslash.
      Assert.True(reader.LoadSDKConfig(Host.DataPath + "\\"));

      Assert.Equal("SampleSDK.Diagnosis", reader.GetSDKProgId("101"));
      // Unknown, empty and null ids give an empty string, not null.
      Assert.Equal("", reader.GetSDKProgId("999"));
      Assert.Equal("", reader.GetSDKProgId(""));
      Assert.Equal("SampleSDK.Parameterization", reader.GetSDKProgIdByModuleId("Parameterization"));
      Assert.Equal("SampleSDK.Trend", reader.GetSDKProgIdByModuleId("Trend"));
      Assert.Equal("", reader.GetSDKProgIdByModuleId("Unknown"));
      Assert.Equal("", reader.GetSDKProgIdByModuleId(null));
    }
  }
}
