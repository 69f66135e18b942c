/*
 * Drives the OBJ plug-in's options dialog the way a user would, then checks both the exported text
 * and the settings the plug-in keeps afterwards. Each test starts from Host.Saved and lists the
 * dialogs it expects, by title, in a Dialogs object. It then makes the blocking call inside that
 * object's using block, so Dispose can check that every expected dialog opened and that no action
 * failed.
 */
using System.Linq;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;
using Xunit;
using static Export_OBJ.Tests.Dialogs;

namespace Export_OBJ.Tests
{
  public class DialogTests
  {
    const string Options = "OBJ Export Options";
    const string DoNotShow = "Always use these settings. Do not show this dialog again.";

    [Fact]
    public void InteractiveExportWritesWhatTheDialogChose()
    {
      // The action runs from inside the dialog's modal loop, so the export below returns only
      // after Press closes the form. Any failure inside the action surfaces when the using block
      // disposes.
      var plugin = Host.Saved();
      string text;
      using (new Dialogs().Expect(Options, form =>
      {
        Assert.True(Find<CheckBox>(form, "Map Rhino Z to OBJ Y").Checked);
        Assert.True(Find<RadioButton>(form, "Windows (CRLF)").Checked);
        // This is the first stepper in the depth-first order that Dialogs.All walks, so the test
        // depends on the dialog's control order.
        Assert.Equal(17, All(form).OfType<NumericUpDown>().First().Value);
        Find<CheckBox>(form, "Map Rhino Z to OBJ Y").Checked = false;
        Choose(form, "Mac OS X, Unix (LF)");
        All(form).OfType<NumericUpDown>().First().Value = 4;
        Press(form, "OK");
      }))
        Assert.Equal(WriteFileResult.Success, Host.Export(false, false, out text));

      // With no carriage returns between the lines, the text shows that the LF choice took effect.
      Assert.StartsWith("v 0 0 0\nv 1 0 0\nv 0 2 0\n", text);
      Assert.Contains("\nv 1.1 0.2 3.5\n", text);
      Assert.False(plugin.MapZtoY);
      Assert.Equal(FileObjWriteOptions.AsciiEol.LF, plugin.EolType);
    }

    [Fact]
    public void CancelWritesNothingAndSavesNothing()
    {
      var plugin = Host.Saved();
      string text;
      using (new Dialogs().Expect(Options, form =>
      {
        Find<CheckBox>(form, "Map Rhino Z to OBJ Y").Checked = false;
        Press(form, "Cancel");
      }))
        Assert.Equal(WriteFileResult.Cancel, Host.Export(false, false, out text));

      // No text, and MapZtoY still true: the cleared box was neither written nor saved.
      Assert.Null(text);
      Assert.True(plugin.MapZtoY);
    }

    [Fact]
    public void OptionsButtonFollowsTheEnablingRulesAndSavesOnOk()
    {
      var plugin = Host.Saved();
      using (new Dialogs().Expect(Options, form =>
      {
        var trim_curves = Find<RadioButton>(form, "Curves");
        Assert.False(trim_curves.Enabled);
        Choose(form, "NURBS objects");
        Assert.True(trim_curves.Enabled);

        Assert.True(Find<CheckBox>(form, "Use display color for objects with no material set").Enabled);
        Find<CheckBox>(form, "Export material definitions").Checked = false;
        Assert.False(Find<CheckBox>(form, "Use display color for objects with no material set").Enabled);
        Assert.False(Find<CheckBox>(form, "Convert white space in material names to underscores").Enabled);

        Choose(form, "As OBJ groups (use to export to 3dsMax)");
        Assert.False(Find<RadioButton>(form, "Layers as OBJ groups").Enabled);
        Assert.True(Find<RadioButton>(form, "Do not export layer or group names").Checked);
        Assert.False(Find<CheckBox>(form, "Merge nested group/layer names").Enabled);

        var min_face_count = All(form).OfType<NumericUpDown>().Last();
        Assert.False(min_face_count.Enabled);
        Choose(form, "Create");
        Assert.True(min_face_count.Enabled);

        var subd_level = All(form).OfType<TrackBar>().Single();
        Assert.True(subd_level.Enabled);
        Find<CheckBox>(form, "Use control net").Checked = true;
        Assert.False(subd_level.Enabled);
        Press(form, "OK");
      }))
        RhinoApp.ShowExportOptions("part.obj");

      Assert.Equal(FileObjWriteOptions.GeometryType.NurbsOrNothing, plugin.ObjectType);
      Assert.False(plugin.ExportMaterialDefinitions);
      Assert.Equal(FileObjWriteOptions.ObjGroupNames.None, plugin.ExportGroupNameLayerNames);
      Assert.Equal(FileObjWriteOptions.NGons.Create, plugin.NgonMode);
      Assert.Equal(FileObjWriteOptions.SubDMeshing.ControlNet, plugin.SubDMeshing);
    }

    [Fact]
    public void DoNotShowAgainSkipsTheDialogUntilResetMessageBoxes()
    {
      var plugin = Host.Saved();
      string text;
      using (new Dialogs()
        .Expect(Options, form =>
        {
          Find<CheckBox>(form, DoNotShow).Checked = true;
          Press(form, "OK");
        })
        .Expect("Export OBJ", form =>
        {
          // This notice opens second, after OK on the options dialog with the box checked.
          Assert.StartsWith("The Export OBJ options dialog has been turned off.", All(form).OfType<Label>().Single().Text);
          Press(form, "OK");
        }))
        Host.Export(false, false, out text);
      Assert.False(plugin.ShowOptionsDialog);

      // With nothing expected, any dialog that opens fails the test, so this export shows none.
      using (new Dialogs())
        Assert.Equal(WriteFileResult.Success, Host.Export(false, false, out text));
      Assert.NotNull(text);

      // RunUi with these arguments still opens the dialog while ShowOptionsDialog is false, and
      // the box shows as checked.
      using (new Dialogs().Expect(Options, form =>
      {
        Assert.True(Find<CheckBox>(form, DoNotShow).Checked);
        Press(form, "OK");
      }))
        Assert.Equal(Result.Success, plugin.RunUi(false, true));

      // This calls ResetMessageBoxes on every loaded plug-in, which turns the options dialog back
      // on for the next export.
      RhinoApp.ResetMessageBoxes();
      Assert.True(plugin.ShowOptionsDialog);
      using (new Dialogs().Expect(Options, form => Press(form, "Cancel")))
        Assert.Equal(WriteFileResult.Cancel, Host.Export(false, false, out text));
    }
  }
}
