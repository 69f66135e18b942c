/*
 * Drives the plug-in's command-line options: Host.Typed feeds the given lines as console input and
 * captures what is printed, while Host.Export runs a non-headless export with dialog boxes
 * suppressed. Each test then checks the prompt text, the settings left on the plug-in, and the
 * file written, or that none was.
 */
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;
using Xunit;

namespace Export_OBJ.Tests
{
  public class ScriptedTests
  {
    [Fact]
    public void TypedOptionsReachTheSettingsAndTheFile()
    {
      var plugin = Host.PlugIn;
      plugin.ObjectType = FileObjWriteOptions.GeometryType.Meshes;
      plugin.TrimCurveType = FileObjWriteOptions.CurveType.Curves;
      string text = null;
      string printed;
      using (new Dialogs())
        printed = Host.Typed("YUp=No\nWritePrecision=4\nendofline=lf\nGeometry=NURBS\nTrimCurves=Polylines\n\n",
        () => Assert.Equal(WriteFileResult.Success, Host.Export(false, true, out text)));

      Assert.Contains("Choose OBJ option ( Geometry=Mesh EndOfLine=", printed);
      // The prompt is printed again with current values, and TrimCurves appears once Geometry is
      // NURBS.
      Assert.Contains("Geometry=NURBS TrimCurves=Polylines ", printed);
      Assert.False(plugin.MapZtoY);
      Assert.Equal(4, plugin.SignificantDigits);
      Assert.Equal(FileObjWriteOptions.AsciiEol.LF, plugin.EolType);
      Assert.Equal(FileObjWriteOptions.GeometryType.NurbsOrNothing, plugin.ObjectType);
      Assert.Equal(FileObjWriteOptions.CurveType.Polylines, plugin.TrimCurveType);
      // YUp=No and WritePrecision=4 show in the file as unswapped axes and short decimals.
      Assert.StartsWith("v 0 0 0\nv 1 0 0\nv 0 2 0\n", text);
      Assert.Contains("\nv 1.1 0.2 3.5\n", text);
    }

    [Fact]
    public void EscapeAtThePromptCancelsTheExport()
    {
      string text = null;
      using (new Dialogs())
        Host.Typed("YUp=No\n\u001b\n", () => Assert.Equal(WriteFileResult.Cancel, Host.Export(false, true, out text)));
      Assert.Null(text);
    }

    [Fact]
    public void MistakesAreToldAndAskedAgainWhileTheRestTakesEffect()
    {
      var plugin = Host.PlugIn;
      plugin.SignificantDigits = 17;
      plugin.WrapLongLines = false;
      string text = null;
      string printed;
      using (new Dialogs())
        printed = Host.Typed("Colour=Red\nWritePrecision=18\nEndOfLine=Tab\nWrapLongLines\nEndOfLine=CR\n",
        () => Host.Export(false, true, out text));

      Assert.Contains("Unknown option: Colour=Red", printed);
      Assert.Contains("WritePrecision is a whole number from 1 to 17", printed);
      Assert.Contains("EndOfLine is one of CRLF, LF, CR", printed);
      // The rejected 18 leaves the earlier 17 in place.
      Assert.Equal(17, plugin.SignificantDigits);
      Assert.True(plugin.WrapLongLines);
      Assert.Equal(FileObjWriteOptions.AsciiEol.CR, plugin.EolType);
      // The CR accepted after the rejected Tab reaches the file as CR line endings.
      Assert.EndsWith("\rf 9 10 11\r", text);
    }

    [Fact]
    public void RunUiScriptedChangesTheSettingsOnly()
    {
      var plugin = Host.PlugIn;
      plugin.NgonMode = FileObjWriteOptions.NGons.None;
      plugin.MinFaceCount = 2;
      using (new Dialogs())
        Host.Typed("NgonMode=Create\nMinFaceCount=1\nMinFaceCount=5\n\n", () => Assert.Equal(Result.Success, plugin.RunUi(true)));
      Assert.Equal(FileObjWriteOptions.NGons.Create, plugin.NgonMode);
      Assert.Equal(5, plugin.MinFaceCount);
    }
  }
}
