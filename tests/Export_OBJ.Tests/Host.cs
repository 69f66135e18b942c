using System;
using System.IO;
using Export_OBJ;
using ExportObjHost;
using Rhino;
using Rhino.FileIO;
using Rhino.PlugIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Export_OBJ.Tests
{
  // Rhino's part, as the example does it: the loaded plug-in and an export of the example's document.
  static class Host
  {
    /// <summary>
    /// Options set through this are the ones the export reads, which the tests rely on.
    /// </summary>
    public static ExportObjPlugIn PlugIn => (ExportObjPlugIn)RhinoApp.LoadPlugIn(typeof(ExportObjPlugIn).Assembly);

    // The plug-in with the settings that the tests start from: Rhino's defaults, and a layer naming choice.
    public static ExportObjPlugIn Saved()
    {
      var plugin = PlugIn;
      plugin.ShowOptionsDialog = true;
      plugin.MapZtoY = true;
      plugin.SignificantDigits = 17;
      plugin.EolType = FileObjWriteOptions.AsciiEol.CRLF;
      plugin.ObjectType = FileObjWriteOptions.GeometryType.Meshes;
      plugin.ExportMaterialDefinitions = true;
      plugin.ExportObjectNames = FileObjWriteOptions.ObjObjectNames.None;
      plugin.ExportGroupNameLayerNames = FileObjWriteOptions.ObjGroupNames.LayersAsOBJGroups;
      plugin.NgonMode = FileObjWriteOptions.NGons.None;
      plugin.SubDMeshing = FileObjWriteOptions.SubDMeshing.SurfaceLimit;
      return plugin;
    }

    // The export's result and the text of the file written, null where none was.
    public static WriteFileResult Export(bool headless, bool scripted, out string text)
    {
      // A fresh name per call, so no export can read a file left by an earlier one.
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".obj");
      var result = Program.CreateDocument(headless).WriteFile(path, new FileWriteOptions { SuppressDialogBoxes = scripted });
      // A cancelled export writes no file, so text is null then.
      text = File.Exists(path) ? File.ReadAllText(path) : null;
      // File.Delete does not throw on a missing file, so this covers the cancelled case too.
      File.Delete(path);
      return result;
    }

    // Runs the action with the lines typed on Rhino's command line; returns what the command line printed.
    public static string Typed(string lines, Action action)
    {
      var printed = new StringWriter();
      // Console input and output are process-wide and are not restored afterwards, which is why
      // the assembly runs tests one at a time.
      Console.SetIn(new StringReader(lines));
      Console.SetOut(printed);
      action();
      return printed.ToString();
    }
  }
}
