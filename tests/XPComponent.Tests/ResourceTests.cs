/*
 * Checks that the host's manager reads labels, descriptions, enum items and menus from the Dianav
 * and Dianavloc files in the DTM's language. When a lookup has no entry, it falls back through
 * English entries. When the files are absent or fail their schema, every lookup gives an empty or
 * null result and nothing throws.
 */
using System.IO;
using Xunit;

namespace XPComponent.Tests
{
  public class ResourceTests
  {
    [Fact]
    public void ResourcesComeFromDianavAndDianavlocInTheDtmsLanguage()
    {
      Host host = new Host();
      // The language is read on each lookup rather than fixed at construction, so switching to
      // 1033 later turns the same label into English.
      host.Dtm.LanguageId = 1031;

      Assert.Equal("Einrichtung", host.Manager.GetResourceLabel("MENU", "Setup"));
      Assert.Equal("Geräteeinrichtung", host.Manager.GetResourceDescription("MENU", "Setup"));
      Assert.Equal("Messen", host.Manager.GetResourceEnumItem("GLOBAL", "Mode", 1));
      Assert.Equal(new[] { "Setup", "Diagnosis" }, host.Manager.GetRootMenus("Device"));
      // Menu elements come back as name and kind pairs, one row each, in the menu's order.
      Assert.Equal(new[,] { { "Mode", "VAR" }, { "Calibrate", "MET" }, { "Diagnosis", "MENU" } }, host.Manager.GetMenuElements("Device", "Setup"));
      Assert.Equal(new[] { 0, 1, 2 }, host.Manager.GetEnumItems("Mode"));

      host.Dtm.LanguageId = 1033;
      Assert.Equal("Setup", host.Manager.GetResourceLabel("MENU", "Setup"));
    }

    [Fact]
    public void LookupsFallBackToEnglishGlobalThenEnglishInTheScope()
    {
      Host host = new Host();
      host.Dtm.LanguageId = 1031;

      // English GLOBAL comes before English in the scope.
      Assert.Equal("Mode", host.Manager.GetResourceLabel("MENU", "Mode"));
      Assert.Equal("Calibrate", host.Manager.GetResourceLabel("MENU", "Calibrate"));
      Assert.Equal("Calibrate the sensor", host.Manager.GetResourceDescription("MENU", "Calibrate"));
      // An empty scope reads GLOBAL directly, so its German entry is found.
      Assert.Equal("Betriebsart", host.Manager.GetResourceLabel("", "Mode"));
      Assert.Equal("Service", host.Manager.GetResourceEnumItem("", "Mode", 2));
      // Misses differ by method: labels give an empty string, enum items and enums give null, and
      // unknown roots give an empty array.
      Assert.Equal("", host.Manager.GetResourceLabel("MENU", "Unknown"));
      Assert.Null(host.Manager.GetResourceEnumItem("", "Mode", 7));
      Assert.Null(host.Manager.GetEnumItems("Level"));
      Assert.Empty(host.Manager.GetRootMenus("Other"));
    }

    [Fact]
    public void WithoutTheFilesEveryLookupGivesItsEmptyResult()
    {
      Host host = new Host(Path.GetTempPath());

      Assert.Equal("", host.Manager.GetResourceLabel("MENU", "Setup"));
      Assert.Equal("", host.Manager.GetResourceDescription("MENU", "Setup"));
      Assert.Null(host.Manager.GetResourceEnumItem("", "Mode", 1));
      Assert.Null(host.Manager.GetRootMenus("Device"));
      Assert.Null(host.Manager.GetMenuElements("Device", "Setup"));
      Assert.Null(host.Manager.GetEnumItems("Mode"));
      // A missing file is reported through the tracer instead of an exception.
      Assert.Contains(host.Dtm.Tracer.Lines, line => line.Contains("Dianav.xml couldn't be loaded"));

      // A file that fails its schema loads nothing either.
      string dir = Host.DataPathWith("");
      File.Copy(Path.Combine(Host.DataPath, "Dianavloc_schema.xsd"), Path.Combine(dir, "Dianavloc_schema.xsd"));
      // Dropping the LANG element's ID attribute makes Dianavloc.xml fail the copied schema.
      File.WriteAllText(Path.Combine(dir, "Dianavloc.xml"), File.ReadAllText(Path.Combine(Host.DataPath, "Dianavloc.xml")).Replace("<LANG ID=\"de\">", "<LANG>"));
      Assert.Equal("", new Host(dir).Manager.GetResourceLabel("MENU", "Setup"));
    }
  }
}
