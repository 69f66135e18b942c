/*
 * Tests the OBJ export plug-in through the Host helpers: which plug-in Rhino picks for a file
 * path, the exact text a headless export writes, that each public setting reads back what was set,
 * and how the SubD density slider maps to levels. The export test starts from Host.Saved and then
 * changes three settings on the same loaded plug-in, so the second export shows their effect.
 */
using System;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;

namespace Export_OBJ.Tests
{
  public class ExportTests
  {
    /// <summary>
    /// Expected text with Z mapped to Y, 17 significant digits and CRLF: a box of eight vertices
    /// and six quads, then a triangle whose indices go on from 9. Each (x, y, z) is written as (x,
    /// z, -y), so 0.1 0.2 3.5 becomes 0.1 3.5 -0.2, printed at 17 digits.
    /// </summary>
    const string YUp17Crlf =
      "v 0 0 0\r\nv 1 0 0\r\nv 0 0 -2\r\nv 1 0 -2\r\nv 0 3 0\r\nv 1 3 0\r\nv 0 3 -2\r\nv 1 3 -2\r\n" +
      "f 1 3 4 2\r\nf 5 6 8 7\r\nf 1 2 6 5\r\nf 2 4 8 6\r\nf 4 3 7 8\r\nf 3 1 5 7\r\n" +
      "v 0.10000000000000001 3.5 -0.20000000000000001\r\nv 1.1000000000000001 3.5 -0.20000000000000001\r\n" +
      "v 0.10000000000000001 3.5 -1.3\r\nf 9 10 11\r\n";

    [Fact]
    public void HostPicksThePlugInForObjPaths()
    {
      var plugin = Host.PlugIn;
      // The path's extension is upper case, so the match does not depend on case; index is where
      // the matched type sits in the plug-in's file types.
      Assert.Same(plugin, RhinoApp.FindExportPlugIn("C:/models/part.OBJ", new FileWriteOptions(), out int index));
      Assert.Equal("OBJ (*.obj)", plugin.FileTypes(new FileWriteOptions()).Descriptions[index]);
      Assert.Null(RhinoApp.FindExportPlugIn("part.stl", new FileWriteOptions(), out _));
    }

    [Fact]
    public void HeadlessExportWritesTheMeshesWithTheSavedSettings()
    {
      var plugin = Host.Saved();
      string text;
      using (new Dialogs())
        Assert.Equal(WriteFileResult.Success, Host.Export(true, false, out text));
      Assert.Equal(YUp17Crlf, text);

      // These changes reach the next export without calling Saved again, giving LF endings,
      // shortest decimals and unswapped axes.
      plugin.MapZtoY = false;
      plugin.SignificantDigits = 4;
      plugin.EolType = FileObjWriteOptions.AsciiEol.LF;
      using (new Dialogs())
        Host.Export(true, false, out text);
      Assert.Equal(
        "v 0 0 0\nv 1 0 0\nv 0 2 0\nv 1 2 0\nv 0 0 3\nv 1 0 3\nv 0 2 3\nv 1 2 3\n" +
        "f 1 3 4 2\nf 5 6 8 7\nf 1 2 6 5\nf 2 4 8 6\nf 4 3 7 8\nf 3 1 5 7\n" +
        "v 0.1 0.2 3.5\nv 1.1 0.2 3.5\nv 0.1 1.3 3.5\nf 9 10 11\n", text);
    }

    // Something other than what it was, for each kind of setting.
    static object Changed(object value, Type type)
    {
      // For an enum, adds one to the underlying value and wraps at the member count, so a
      // three-member enum at 2 becomes 0. A bool is flipped, an int gets one added, and anything
      // else is unboxed as a double, which throws for other types.
      if (type.IsEnum)
        return Enum.ToObject(type, ((int)value + 1) % Enum.GetValues(type).Length);
      return value is bool b ? !b : value is int i ? i + 1 : (object)((double)value + 0.5);
    }

    [Fact]
    public void EverySettingReadsBackWhatWasSet()
    {
      var plugin = Host.PlugIn;
      // DeclaredOnly keeps only the plug-in's own properties, not inherited ones;
      // MeshingParameters is left out here and checked field by field below.
      foreach (var property in typeof(ExportObjPlugIn).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(p => p.PropertyType != typeof(MeshingParameters)))
      {
        var changed = Changed(property.GetValue(plugin), property.PropertyType);
        property.SetValue(plugin, changed);
        Assert.True(changed.Equals(property.GetValue(plugin)), property.Name);
      }

      var mesh_parameters = plugin.MeshingParameters;
      var fields = typeof(MeshingParameters).GetProperties(BindingFlags.Instance | BindingFlags.Public);
      // Pins the property count, so the loop below covers every property of MeshingParameters.
      Assert.Equal(16, fields.Length);
      foreach (var field in fields)
        field.SetValue(mesh_parameters, Changed(field.GetValue(mesh_parameters), field.PropertyType));
      // The whole changed object is assigned back, then each property is compared with what the
      // getter now returns.
      plugin.MeshingParameters = mesh_parameters;
      foreach (var field in fields)
        Assert.True(field.GetValue(mesh_parameters).Equals(field.GetValue(plugin.MeshingParameters)), field.Name);
    }

    [Fact]
    public void SubDDensityHelpersMapTheSliderToLevelsAndBack()
    {
      var plugin = Host.PlugIn;
      for (int ui = 0; ui < 5; ui++)
      {
        // Slider positions 0 to 4 map to levels 1 to 5, and back.
        Assert.Equal(ui + 1, plugin.ConvertUIToSubDSurfaceMeshingDensity(ui));
        Assert.Equal(ui, plugin.ConvertSubDSurfaceMeshingDensityToUI(ui + 1));
      }
      // Out-of-range input gives 4 for slider 7 and 3 for level 0.
      Assert.Equal(4, plugin.ConvertUIToSubDSurfaceMeshingDensity(7));
      Assert.Equal(3, plugin.ConvertSubDSurfaceMeshingDensityToUI(0));
    }
  }
}
