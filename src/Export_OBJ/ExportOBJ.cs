/*
 * Exports Rhino documents to Wavefront OBJ through a file export plug-in that keeps every export
 * option in the plug-in's Settings store. Each property getter reads one stored value and falls
 * back to a fixed default, and each setter writes the value back; GetOptions copies them all into
 * a FileObjWriteOptions that FileObj.Write consumes. Before writing, WriteFile gathers options
 * either from a command-line option loop, when dialog boxes are suppressed, or from a tabbed Eto
 * dialog, unless the user has turned that dialog off. Both front ends write straight into the same
 * properties. Radio and list positions are cast directly to enum values, so every item list must
 * follow the enum's numeric order.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.FileIO;
using Rhino.Input.Custom;
using Eto.Drawing;
using Eto.Forms;

using Rhino.UI;

namespace Export_OBJ
{
  /// <summary>
  /// Plug-in object whose constructor publishes itself through the static Instance. The nested
  /// dialogs and the static command-line routine reach all stored settings through Instance, so
  /// they can only run after the host has constructed the plug-in.
  /// </summary>
  public class ExportObjPlugIn: FileExportPlugIn
  {
    public ExportObjPlugIn()
    {
      Instance = this;
    }
    public static ExportObjPlugIn Instance { get; private set; }

    /// <summary>
    /// Offers one file type, with the extension obj, to the host's export file list. WriteFile
    /// never reads the index it receives, so adding a second type here would also need a branch
    /// there.
    /// </summary>
    protected override FileTypeList AddFileTypes(FileWriteOptions options)
    {
      // A new list is built on every call, and "true" marks the entry as shown in the host's file
      // type list.
      FileTypeList rc = new FileTypeList();
      rc.AddFileType("OBJ (*.obj)", "obj", true);
      return rc;
    }

    /// <summary>
    /// Rebuilds meshing parameters on every read. It starts from MeshingParameters.Default and
    /// replaces each field with its stored value, using that field's default as the fallback, so a
    /// field that was never saved keeps its default. Changes to a returned object are kept only
    /// when the object is assigned back through the setter.
    /// </summary>
    public MeshingParameters MeshingParameters
    {
      get
      {
        MeshingParameters mp = MeshingParameters.Default;
        // The five boolean switches come first, each read with its own key.
        mp.JaggedSeams = Settings.GetBool("MeshingParameters.JaggedSeams", mp.JaggedSeams);
        mp.RefineGrid = Settings.GetBool("MeshingParameters.RefineGrid", mp.RefineGrid);
        mp.SimplePlanes = Settings.GetBool("MeshingParameters.SimplePlanes", mp.SimplePlanes);
        mp.ComputeCurvature = Settings.GetBool("MeshingParameters.ComputeCurvature", mp.ComputeCurvature);
        mp.ClosedObjectPostProcess = Settings.GetBool("MeshingParameters.ClosedObjectPostProcess", mp.ClosedObjectPostProcess);

        // Grid counts are stored as integers and the remaining nine numeric fields as doubles.
        // Every key must match the setter's key exactly, or a saved value would never be read
        // back.
        mp.GridMinCount = Settings.GetInteger("MeshingParameters.GridMinCount", mp.GridMinCount);
        mp.GridMaxCount = Settings.GetInteger("MeshingParameters.GridMaxCount", mp.GridMaxCount);
        mp.GridAngle = Settings.GetDouble("MeshingParameters.GridAngle", mp.GridAngle);
        mp.GridAspectRatio = Settings.GetDouble("MeshingParameters.GridAspectRatio", mp.GridAspectRatio);
        mp.GridAmplification = Settings.GetDouble("MeshingParameters.GridAmplification", mp.GridAmplification);
        mp.Tolerance = Settings.GetDouble("MeshingParameters.Tolerance", mp.Tolerance);
        mp.MinimumTolerance = Settings.GetDouble("MeshingParameters.MinimumTolerance", mp.MinimumTolerance);
        mp.RelativeTolerance = Settings.GetDouble("MeshingParameters.RelativeTolerance", mp.RelativeTolerance);
        mp.MinimumEdgeLength = Settings.GetDouble("MeshingParameters.MinimumEdgeLength", mp.MinimumEdgeLength);
        mp.MaximumEdgeLength = Settings.GetDouble("MeshingParameters.MaximumEdgeLength", mp.MaximumEdgeLength);
        mp.RefineAngle = Settings.GetDouble("MeshingParameters.RefineAngle", mp.RefineAngle);
        return mp;
      }
      // Writes the same sixteen fields that the getter reads, under identical keys and with
      // matching integer, double or boolean types, so a get after a set returns the values that
      // were assigned.
      set
      {
        Settings.SetBool("MeshingParameters.JaggedSeams", value.JaggedSeams);
        Settings.SetBool("MeshingParameters.RefineGrid", value.RefineGrid);
        Settings.SetBool("MeshingParameters.SimplePlanes", value.SimplePlanes);
        Settings.SetBool("MeshingParameters.ComputeCurvature", value.ComputeCurvature);
        Settings.SetBool("MeshingParameters.ClosedObjectPostProcess", value.ClosedObjectPostProcess);

        Settings.SetInteger("MeshingParameters.GridMinCount", value.GridMinCount);
        Settings.SetInteger("MeshingParameters.GridMaxCount", value.GridMaxCount);
        Settings.SetDouble("MeshingParameters.GridAngle", value.GridAngle);
        Settings.SetDouble("MeshingParameters.GridAspectRatio", value.GridAspectRatio);
        Settings.SetDouble("MeshingParameters.GridAmplification", value.GridAmplification);
        Settings.SetDouble("MeshingParameters.Tolerance", value.Tolerance);
        Settings.SetDouble("MeshingParameters.MinimumTolerance", value.MinimumTolerance);
        Settings.SetDouble("MeshingParameters.RelativeTolerance", value.RelativeTolerance);
        Settings.SetDouble("MeshingParameters.MinimumEdgeLength", value.MinimumEdgeLength);
        Settings.SetDouble("MeshingParameters.MaximumEdgeLength", value.MaximumEdgeLength);
        Settings.SetDouble("MeshingParameters.RefineAngle", value.RefineAngle);
      }
    }

    /// <summary>
    /// Passed to the writer as UseSimpleDialog and read back after each write that is not
    /// cancelled. The default is true.
    /// </summary>
    public bool UseSimpleMeshDialog
    {
      get { return Settings.GetBool("UseSimpleMeshDialog", true); }
      set { Settings.SetBool("UseSimpleMeshDialog", value); }
    }

    /// <summary>
    /// Enum settings like this one are saved as their integer value and cast straight back, so the
    /// enum numbering is part of the stored format. The same integer selects the item in the dialog
    /// radio list and in the command-line list. The default is Meshes.
    /// </summary>
    public FileObjWriteOptions.GeometryType ObjectType
    {
      // An integer stored outside the enum's range still casts, so the list orders and the enum
      // must stay in step.
      get { return (FileObjWriteOptions.GeometryType)(Settings.GetInteger("ObjectType", (int)FileObjWriteOptions.GeometryType.Meshes)); }
      set { Settings.SetInteger("ObjectType", (int)value); }
    }

    /// <summary>
    /// Applies only when surfaces are written as NURBS. The default is Curves.
    /// </summary>
    public FileObjWriteOptions.CurveType TrimCurveType
    {
      get { return (FileObjWriteOptions.CurveType)(Settings.GetInteger("TrimCurveType", (int)FileObjWriteOptions.CurveType.Curves)); }
      set { Settings.SetInteger("TrimCurveType", (int)value); }
    }

    /// <summary>
    /// The end-of-line style for the text output. The default is CRLF, and both front ends list
    /// CRLF, LF and CR in positions that are cast to this enum.
    /// </summary>
    public FileObjWriteOptions.AsciiEol EolType
    {
      get { return (FileObjWriteOptions.AsciiEol)(Settings.GetInteger("EolType", (int)FileObjWriteOptions.AsciiEol.CRLF)); }
      set { Settings.SetInteger("EolType", (int)value); }
    }

    /// <summary>
    /// The default is true. While it is false, the dialog disables, and the command line hides, the
    /// underscore-name and display-color options.
    /// </summary>
    public bool ExportMaterialDefinitions
    {
      get { return Settings.GetBool("ExportMaterialDefinitions", true); }
      set { Settings.SetBool("ExportMaterialDefinitions", value); }
    }

    /// <summary>
    /// Applies only when material definitions are exported, and is gated in both front ends
    /// together with ExportMaterialDefinitions. The default is true.
    /// </summary>
    public bool UseDisplayColorForMaterial
    {
      get { return Settings.GetBool("UseDisplayColorForMaterial", true); }
      set { Settings.SetBool("UseDisplayColorForMaterial", value); }
    }

    /// <summary>
    /// Axis remapping on output. The default is true.
    /// </summary>
    public bool MapZtoY
    {
      get { return Settings.GetBool("MapZtoY", true); }
      set { Settings.SetBool("MapZtoY", value); }
    }

    /// <summary>
    /// The default is 17, the top of the 1 to 17 range that both the dialog stepper and the
    /// command-line option enforce.
    /// </summary>
    public int SignificantDigits
    {
      get { return Settings.GetInteger("SignificantDigits", 17); }
      set { Settings.SetInteger("SignificantDigits", value); }
    }

    public bool WrapLongLines
    {
      get { return Settings.GetBool("WrapLongLines", false); }
      set { Settings.SetBool("WrapLongLines", value); }
    }

    /// <summary>
    /// The default is None. In the dialog, choosing the OBJ-groups item locks layer/group naming;
    /// on the command line, choosing OBJ objects hides it.
    /// </summary>
    public FileObjWriteOptions.ObjObjectNames ExportObjectNames
    {
      get { return (FileObjWriteOptions.ObjObjectNames)(Settings.GetInteger("ExportObjectNames", (int)FileObjWriteOptions.ObjObjectNames.None)); }
      set { Settings.SetInteger("ExportObjectNames", (int)value); }
    }

    /// <summary>
    /// Stored under the key ExportGroupLayerNames, not the property name. Keep that key when
    /// renaming the property, or saved choices are lost.
    /// </summary>
    public FileObjWriteOptions.ObjGroupNames ExportGroupNameLayerNames
    {
      get { return (FileObjWriteOptions.ObjGroupNames)(Settings.GetInteger("ExportGroupLayerNames", (int)FileObjWriteOptions.ObjGroupNames.None)); }
      set { Settings.SetInteger("ExportGroupLayerNames", (int)value); }
    }

    /// <summary>
    /// Both front ends offer this only while layer/group naming is active. The default is false.
    /// </summary>
    public bool MergeNestedGroupingNames
    {
      get { return Settings.GetBool("MergeNestedGroupingNames", false); }
      set { Settings.SetBool("MergeNestedGroupingNames", value); }
    }

    /// <summary>
    /// Offered together with MergeNestedGroupingNames. The default is true.
    /// </summary>
    public bool SortObjGroups
    {
      get { return Settings.GetBool("SortObjGroups", true); }
      set { Settings.SetBool("SortObjGroups", value); }
    }

    /// <summary>
    /// Stored under the key PolylineExportType. The default is FreeformBspline, and the dialog's
    /// Curves tab lists its items in cast order.
    /// </summary>
    public FileObjWriteOptions.PolylineExportType PolylineType
    {
      get { return (FileObjWriteOptions.PolylineExportType)(Settings.GetInteger("PolylineExportType", (int)FileObjWriteOptions.PolylineExportType.FreeformBspline)); }
      set { Settings.SetInteger("PolylineExportType", (int)value); }
    }

    /// <summary>
    /// Passed to the writer as MeshType. The default is Unmodified.
    /// </summary>
    public FileObjWriteOptions.VertexWelding VertexWelding
    {
      get { return (FileObjWriteOptions.VertexWelding)(Settings.GetInteger("VertexWelding", (int)FileObjWriteOptions.VertexWelding.Unmodified)); }
      set { Settings.SetInteger("VertexWelding", (int)value); }
    }

    /// <summary>
    /// Either SurfaceLimit, which is the default and the mode in which SubDSurfaceMeshingDensity
    /// applies, or ControlNet. The dialog derives it from the Use control net check box.
    /// </summary>
    public FileObjWriteOptions.SubDMeshing SubDMeshing
    {
      get
      {
        return (FileObjWriteOptions.SubDMeshing)(Settings.GetInteger("SubDMeshing", (int)FileObjWriteOptions.SubDMeshing.SurfaceLimit));
      }
      set
      {
        Settings.SetInteger("SubDMeshing", (int)value);
      }
    }

    /// <summary>
    /// Maps a zero-based UI position to a density by adding one, for 0 to 4. Any other input, such
    /// as -1 or 7, falls into the branch shared by default and case 3 and gives 4.
    /// </summary>
    public int ConvertUIToSubDSurfaceMeshingDensity(int ui)
    {
      switch (ui)
      {
        case 0:
          return 1;
        case 1:
          return 2;
        case 2:
          return 3;
        default:
        case 3:
          return 4;
        case 4:
          return 5;
      }
    }

    /// <summary>
    /// Reverses the mapping above for densities 1 to 5 by subtracting one. Any other density, such
    /// as 0 or 9, gives 3, which maps back to 4, the stored default. A round trip of 5 gives 4 and
    /// then 5.
    /// </summary>
    public int ConvertSubDSurfaceMeshingDensityToUI(int density)
    {
      switch (density)
      {
        case 1:
          return 0;
        case 2:
          return 1;
        case 3:
          return 2;
        default:
        case 4:
          return 3;
        case 5:
          return 4;
      }
    }

    /// <summary>
    /// The default is 4. The dialog slider and the command-line option clamp it to 1..5 before
    /// showing it, but WriteFile passes the stored value to the writer as it stands.
    /// </summary>
    public int SubDSurfaceMeshingDensity
    {
      get
      {
        return Settings.GetInteger("SubDSurfaceMeshingDensity", 4);
      }
      set
      {
        Settings.SetInteger("SubDSurfaceMeshingDensity", value);
      }
    }

    /// <summary>
    /// Kept under its own key. GetOptions passes NgonMode to the writer, not this flag.
    /// </summary>
    [Obsolete("Use NgonMode.")]
    public bool CreateNgons
    {
      get { return Settings.GetBool("CreateNgons", true);  }
      set { Settings.SetBool("CreateNgons", value); }
    }

    /// <summary>
    /// The default is None. Create is the only mode in which the dialog enables, and the command
    /// line shows, the minimum face count, unwelded-edge and vertex-culling options.
    /// </summary>
    public FileObjWriteOptions.NGons NgonMode
    {
      get { return (FileObjWriteOptions.NGons)(Settings.GetInteger("NgonMode", (int)FileObjWriteOptions.NGons.None)); }
      set { Settings.SetInteger("NgonMode", (int)value); }
    }

    /// <summary>
    /// Used only when ngons are created. The default is true.
    /// </summary>
    public bool IncludeUnweldedEdges
    {
      get { return Settings.GetBool("IncludeUnweldedEdges", true); }
      set { Settings.SetBool("IncludeUnweldedEdges", value); }
    }

    /// <summary>
    /// Used only when ngons are created. The default is true.
    /// </summary>
    public bool CullUnnecessaryVertexes
    {
      get { return Settings.GetBool("CullUnnecessaryVertexes", true); }
      set { Settings.SetBool("CullUnnecessaryVertexes", value); }
    }

    /// <summary>
    /// The minimum face count for created ngons, passed to the writer as MinNgonFaceCount. The
    /// default is 2, and both front ends keep it at 2 or more.
    /// </summary>
    public int MinFaceCount
    {
      get { return Settings.GetInteger("MinFaceCount", 2); }
      set { Settings.SetInteger("MinFaceCount", value); }
    }

    /// <summary>
    /// Stored under the key ExportTCs, whose capitals differ from the property name. The default is
    /// true.
    /// </summary>
    public bool ExportTcs
    {
      get { return Settings.GetBool("ExportTCs", true); }
      set { Settings.SetBool("ExportTCs", value); }
    }

    public bool ExportNormals
    {
      get { return Settings.GetBool("ExportNormals", true); }
      set { Settings.SetBool("ExportNormals", value); }
    }

    /// <summary>
    /// Vertex colors are off by default, unlike texture coordinates and normals.
    /// </summary>
    public bool ExportVcs
    {
      get { return Settings.GetBool("ExportVcs", false); }
      set { Settings.SetBool("ExportVcs", value); }
    }

    public bool ExportOpenMeshes
    {
      get { return Settings.GetBool("ExportOpenMeshes", true); }
      set { Settings.SetBool("ExportOpenMeshes", value); }
    }

    /// <summary>
    /// The default is false.
    /// </summary>
    public bool UseRenderMeshes
    {
      get { return Settings.GetBool("UseRenderMeshes", false); }
      set { Settings.SetBool("UseRenderMeshes", value); }
    }

    /// <summary>
    /// The default is false.
    /// </summary>
    public bool ExportAsTriangles
    {
      get { return Settings.GetBool("ExportAsTriangles", false); }
      set { Settings.SetBool("ExportAsTriangles", value); }
    }

    /// <summary>
    /// Passed to the writer under the same name. The dialog labels it as converting white space in
    /// material names to underscores.
    /// </summary>
    public bool UnderbarMaterialNames
    {
      get { return Settings.GetBool("UnderbarMaterialNames", false); }
      set { Settings.SetBool("UnderbarMaterialNames", value); }
    }

    /// <summary>
    /// When true, which is the default, an interactive export shows the options dialog before
    /// writing. When false, it exports silently with the stored settings. Exports with suppressed
    /// dialogs always use the command-line options, whatever this value is.
    /// </summary>
    public bool ShowOptionsDialog
    {
      get { return Settings.GetBool("ShowOptionsDialog", true); }
      set { Settings.SetBool("ShowOptionsDialog", value); }
    }

    /// <summary>
    /// Host hook for restoring dismissed prompts. Setting ShowOptionsDialog back to true makes the
    /// options dialog appear again on the next interactive export.
    /// </summary>
    protected override void ResetMessageBoxes()
    {
      Settings.SetBool("ShowOptionsDialog", true);
    }

    /// <summary>
    /// Builds the writer options on top of the host's FileWriteOptions by reading each persisted
    /// property once. Several are renamed on the way: VertexWelding becomes MeshType, SubDMeshing
    /// becomes SubDMeshType, MinFaceCount becomes MinNgonFaceCount, and the two ngon flags gain an
    /// InNgons suffix.
    /// </summary>
    FileObjWriteOptions GetOptions(FileWriteOptions options)
    {
      var objoptions = new FileObjWriteOptions(options){
        ObjectType = ObjectType,
        TrimCurveType = TrimCurveType,
        EolType = EolType,
        MapZtoY = MapZtoY,
        MeshType = VertexWelding,
        PolylineType = PolylineType,
        SubDMeshType = SubDMeshing,
        ExportMaterialDefinitions = ExportMaterialDefinitions,
        UseDisplayColorForMaterial = UseDisplayColorForMaterial,
        ExportTcs = ExportTcs,
        ExportOpenMeshes = ExportOpenMeshes,
        UseRenderMeshes = UseRenderMeshes,
        ExportNormals = ExportNormals,
        ExportVcs = ExportVcs,
        ExportObjectNames = ExportObjectNames,
        ExportGroupNameLayerNames = ExportGroupNameLayerNames,
        MergeNestedGroupingNames = MergeNestedGroupingNames,
        SortObjGroups = SortObjGroups,
        SignificantDigits = SignificantDigits,
        WrapLongLines = WrapLongLines,
        MeshParameters = MeshingParameters,
        NgonMode = NgonMode,
        MinNgonFaceCount = MinFaceCount,
        IncludeUnweldedEdgesInNgons = IncludeUnweldedEdges,
        CullUnnecessaryVertexesInNgons = CullUnnecessaryVertexes,
        UnderbarMaterialNames = UnderbarMaterialNames,
        ExportAsTriangles = ExportAsTriangles
      };
      // On macOS the writer is also given the host's DestinationFileName as the actual file path.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
      {
        objoptions.ActualFilePathOnMac = options.DestinationFileName;
      }
      return objoptions;
    }

    /// <summary>
    /// Export entry point called by the host. For a document with a UI, the option prompt runs
    /// first, and any result other than Success returns Cancel before anything is written. A
    /// headless document skips every prompt and exports with the stored settings.
    /// SuppressDialogBoxes is passed as the scripted flag, so suppressed exports get command-line
    /// options instead of the dialog.
    /// </summary>
    protected override WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
    {
      if (!doc.IsHeadless && RunUi(options.SuppressDialogBoxes) != Result.Success)
        return WriteFileResult.Cancel;

      // Options are read after the prompt, so any changes the user just made are included.
      var objoptions = GetOptions(options);
      // The mesh parameters, simple-dialog flag and SubD density come from the stored settings.
      // The first two are read back from objoptions after the write.
      objoptions.MeshParameters = Instance.MeshingParameters;
      objoptions.UseSimpleDialog = Instance.UseSimpleMeshDialog;
      objoptions.SubDSurfaceMeshingDensity = Instance.SubDSurfaceMeshingDensity;
      // The writer's result is returned to the host unchanged.
      var rc = FileObj.Write(filename, doc, objoptions);
      // After any result other than Cancel, the mesh parameters and simple-dialog flag left in
      // objoptions by FileObj.Write are stored, so the next export starts from them. A cancelled
      // write keeps the values that were stored before.
      if( WriteFileResult.Cancel!=rc )
      {
        Instance.MeshingParameters = objoptions.MeshParameters;
        Instance.UseSimpleMeshDialog = objoptions.UseSimpleDialog;
      }
      return rc;
    }

    /// <summary>
    /// Path used by the host's Options button. It always shows the dialog, whatever
    /// ShowOptionsDialog is, and it passes no command flag, so the turned-off notice can follow.
    /// </summary>
    protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
      RunDialog(parent);
    }

    /// <summary>
    /// Called by late binding scripts
    /// </summary>
    public Result RunUi(bool bScripted = false, bool bInCommand = false)
    {
      // Scripted runs use the command-line option loop. Otherwise the dialog appears when called
      // from a command or while ShowOptionsDialog is on. With the dialog turned off and no
      // command, the stored settings are accepted and Success is returned without any prompt.
      if (bScripted)
        return RunCommandLine();
      else if(bInCommand || Instance.ShowOptionsDialog)
        return RunDialog(IntPtr.Zero, bInCommand);
      return Result.Success;
    }

    /// <summary>
    /// Shows the options dialog modally and returns its result, which is Cancel unless OK was
    /// pressed.
    /// </summary>
    Result RunDialog(IntPtr parentHwnd, bool bInCommand = false)
    {
      var dlg = new ExportObjDialog();
      // A zero handle means no parent was given, so the main window handle is used instead.
      if (parentHwnd == IntPtr.Zero)
        parentHwnd = Rhino.RhinoApp.MainWindowHandle();
      // The platform service turns the native handle into an Eto window. If the service is missing
      // or gives null, RhinoEtoApp.MainWindow becomes the owner.
      var parent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);
      // Restores the saved dialog position before showing; OnOk saves it again.
      dlg.RestorePosition();
      var rc = dlg.ShowDlg(parent ?? RhinoEtoApp.MainWindow);
      // SaveSettings has already run when OK returns Success, so ShowOptionsDialog here reflects
      // the check box the user just left. If it is now off and the call did not come from a
      // command, a notice explains how to reach the options again. This also happens each time the
      // options are confirmed through the Options button while the box stays checked.
      if (rc==Result.Success && !bInCommand && !Instance.ShowOptionsDialog)
        new ExportObjDisableDialogDialog().ShowModal(RhinoEtoApp.MainWindow);
      return rc;
    }

    /// <summary>
    /// Modal notice with a single OK button. Its returned result is not used by RunDialog.
    /// </summary>
    class ExportObjDisableDialogDialog : Dialog<Result>
    {
      public ExportObjDisableDialogDialog()
      {
        Title = Localization.LocalizeString("Export OBJ", 1);
        Resizable = false;
        // Starting with Cancel means closing the window any other way than through OK reports
        // Cancel.
        Result = Result.Cancel;

        // OK is the default button, so Enter also closes the notice with Success.
        DefaultButton = new Button { Text = Localization.LocalizeString("OK", 2) };
        DefaultButton.Click += (sender, e) =>
                                {
                                  Close(Result.Success);
                                };

        var buttons = new TableLayout { Padding = new Padding(0, 10, 0, 0), Width = 50 };
        buttons.Rows.Add( new TableRow( null, null, DefaultButton ) );

        // One padded column holds the message, two empty rows and the button row.
        Content = new TableLayout
                  {
                    Padding = new Padding(10),
                    Rows = {
                      new TableRow(
                        new TableCell(new Label { Text = Localization.LocalizeString("The Export OBJ options dialog has been turned off.\nTo edit Export OBJ options use the Options button on the Export dialog.", 3) })
                        ),
                      null,
                      null,
                      new TableRow(buttons)
                    }
                  };
      }
    }

    /// <summary>
    /// Tabbed options dialog. It loads each control from the stored properties while building and
    /// writes them all back only in OnOk, so Cancel leaves the settings untouched. It implements
    /// IHelp so the host can find its help topic.
    /// </summary>
    class ExportObjDialog : Dialog<Result>, IHelp
    {
      public ExportObjDialog()
      {
        // All controls are created before the tab builders run, because the builders fill and
        // configure them and the change handlers they attach may fire while a tab is still being
        // filled.
        m_save_objects_as_control = new RadioButtonList();
        m_save_trim_curves_as_control = new RadioButtonList();
        m_eol_control = new RadioButtonList();
        m_significant_digits_control = new NumericStepper();
        m_material_definitions_check = new CheckBox();
        m_use_display_color_check = new CheckBox();
        m_underscore_material_names_check = new CheckBox();
        m_transform_z_to_y_check = new CheckBox();
        m_wrap_long_lines_check = new CheckBox();
        m_object_names_control = new RadioButtonList();
        m_layer_group_names_control = new RadioButtonList();
        m_group_sort_check = new CheckBox();
        m_merge_groups_check = new CheckBox();
        m_polyline_control = new RadioButtonList();
        m_check_subd_mesh_location = new CheckBox();
        m_slider_subd_level_control = new Slider();
        m_label_subd_level_control = new Label();
        m_vertex_welding_control = new RadioButtonList();
        m_ngon_mode_control = new RadioButtonList();
        m_ngon_min_count_control = new NumericStepper();
        m_include_unwelded_edges_check = new CheckBox();
        m_cull_unnecessary_vertexes_check = new CheckBox();
        m_export_tcs_check = new CheckBox();
        m_export_normals_check = new CheckBox();
        m_export_vcs_check = new CheckBox();
        m_export_open_meshes_check = new CheckBox();
        m_use_render_meshes_check = new CheckBox();
        m_export_triangles_check = new CheckBox();
        m_do_not_display_this_dialog_check = new CheckBox();

        Title = string.Format(Localization.LocalizeString("OBJ Export Options", 4));
        Resizable = false;
        // Only OnOk closes with Success; closing the window or pressing Cancel reports this
        // initial Cancel.
        Result = Result.Cancel;
        // Tabs are built in display order. Each builder both lays out its page and loads its
        // controls from the stored settings.
        var tabs = new TabControl();
        tabs.Pages.Add(new TabPage { Text = Localization.LocalizeString("Geometry", 5), Content = GeometryTab() });
        tabs.Pages.Add(new TabPage { Text = Localization.LocalizeString("Formatting", 6), Content = FormattingTab() });
        tabs.Pages.Add(new TabPage { Text = Localization.LocalizeString("Naming", 7), Content = NamingTab() });
        tabs.Pages.Add(new TabPage { Text = LOC.STR("Curves"), Content = CurveTab() });
        tabs.Pages.Add(new TabPage { Text = Localization.LocalizeString("Meshes", 8), Content = MeshTab() });

        var layout = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows = { tabs }
        };

        var ok_button = new Button { Text = Localization.LocalizeString("OK", 9) };
        DefaultButton = ok_button;
        // OK goes through OnOk, which saves the position and the settings before closing.
        DefaultButton.Click += (sender, e) => OnOk(Result.Success);

        var cancel_button = new Button { Text = Localization.LocalizeString("Cancel", 10) };
        AbortButton = cancel_button;
        AbortButton.Click += (sender, e) => Close(Result.Cancel);

        var help_button = new Button { Text = Localization.LocalizeString("Help", 11) };
        // Help opens the help topic without closing the dialog.
        help_button.Click += (sender, e) => CallForHelp();

        m_do_not_display_this_dialog_check.Text = Localization.LocalizeString("Always use these settings. Do not show this dialog again.", 12);
        // The check box shows the inverse of ShowOptionsDialog, and SaveSettings inverts it back.
        m_do_not_display_this_dialog_check.Checked = !ExportObjPlugIn.Instance.ShowOptionsDialog;

        var button_layout = new TableRow(new TableCell(DefaultButton), new TableCell(AbortButton), new TableCell(help_button));
        // Outside Windows the row is rebuilt as Cancel then OK, and the Help button is left out of
        // the layout.
        if (!Rhino.Runtime.HostUtils.RunningOnWindows)
        {
          button_layout = new TableRow(new TableCell(AbortButton), new TableCell(DefaultButton));
        }
        var button_table = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows = { button_layout }
        };

        // The tabs sit above an empty spacer row, followed by the don't-show-again check box and
        // the buttons.
        Content = new TableLayout
        {
          Padding = new Padding(10),
          Spacing = new Size(5, 10),
          Rows =
          {
            layout,
            null,
            m_do_not_display_this_dialog_check,
            button_table
          }
        };
      }

      /// <summary>
      /// Help topic path used both by the Help button and through IHelp.HelpUrl.
      /// </summary>
      const string HELP_URL = "fileio/wavefront_obj_import_export.htm";

      void CallForHelp()
      {
        RhinoHelp.Show(HELP_URL);
      }

      /// <summary>
      /// Controls created in the constructor and filled by the tab builders. They are read by the
      /// change handlers and by SaveSettings, and are never replaced after construction.
      /// </summary>
      readonly RadioButtonList m_save_objects_as_control;
      readonly RadioButtonList m_save_trim_curves_as_control;
      readonly RadioButtonList m_eol_control;
      readonly NumericStepper m_significant_digits_control;
      readonly CheckBox m_material_definitions_check;
      readonly CheckBox m_use_display_color_check;
      readonly CheckBox m_underscore_material_names_check;
      readonly CheckBox m_transform_z_to_y_check;
      readonly CheckBox m_wrap_long_lines_check;
      readonly RadioButtonList m_object_names_control;
      readonly RadioButtonList m_layer_group_names_control;
      readonly CheckBox m_group_sort_check;
      readonly CheckBox m_merge_groups_check;
      readonly RadioButtonList m_polyline_control;
      readonly CheckBox m_check_subd_mesh_location;
      readonly Slider m_slider_subd_level_control;
      readonly Label m_label_subd_level_control;
      readonly RadioButtonList m_vertex_welding_control;
      readonly RadioButtonList m_ngon_mode_control;
      readonly NumericStepper m_ngon_min_count_control;
      readonly CheckBox m_include_unwelded_edges_check;
      readonly CheckBox m_cull_unnecessary_vertexes_check;
      readonly CheckBox m_export_tcs_check;
      readonly CheckBox m_export_normals_check;
      readonly CheckBox m_export_vcs_check;
      readonly CheckBox m_export_open_meshes_check;
      readonly CheckBox m_use_render_meshes_check;
      readonly CheckBox m_export_triangles_check;
      readonly CheckBox m_do_not_display_this_dialog_check;

      public string HelpUrl => HELP_URL;

      /// <summary>
      /// Runs each enable/disable handler once before the modal loop, so dependent controls start
      /// in the state implied by the loaded values, whether or not a handler already fired during
      /// building. For example, when object names are exported as OBJ groups, ObjectNamingChanged
      /// resets the layer/group choice to its first item here.
      /// </summary>
      public Result ShowDlg(Control owner)
      {
        MaterialDefExportChanged();
        GeometryTypeChanged();
        NgonModeChanged();
        ObjectNamingChanged();
        SubDMeshLocationChanged();
        return ShowModal(owner);
      }

      /// <summary>
      /// Builds the Geometry tab. Its two items are in the order of the GeometryType values, so the
      /// selected index is both the stored enum integer and the value SaveSettings casts back.
      /// </summary>
      Control GeometryTab()
      {
        var pageOutput = new Panel();
        m_save_objects_as_control.Items.Add(Localization.LocalizeString("NURBS objects", 13));
        m_save_objects_as_control.Items.Add(Localization.LocalizeString("Polygon mesh objects", 14));
        m_save_objects_as_control.Orientation = Orientation.Vertical;
        // The handler is attached before the stored index is set, so loading the index can already
        // update whether the trim-curve list is enabled.
        m_save_objects_as_control.SelectedIndexChanged += (sender, e) => GeometryTypeChanged();
        m_save_objects_as_control.SelectedIndex = (int)ExportObjPlugIn.Instance.ObjectType;

        var groupbox_output = new GroupBox
        {
          Text = Localization.LocalizeString("Save surfaces, polysurfaces and extrusions as...", 15),
          Content = new TableLayout { Spacing = new Size(5, 5), Rows = { new TableRow(m_save_objects_as_control) } }
        };

        // Items follow the CurveType numbering. This list is enabled only while the first geometry
        // item, NURBS, is selected.
        m_save_trim_curves_as_control.Items.Add(Localization.LocalizeString("Polylines", 16));
        m_save_trim_curves_as_control.Items.Add(Localization.LocalizeString("Curves", 17));
        m_save_trim_curves_as_control.SelectedIndex = (int)ExportObjPlugIn.Instance.TrimCurveType;
        m_save_trim_curves_as_control.Orientation = Orientation.Vertical;

        var groupbox_trims = new GroupBox
        {
          Text = Localization.LocalizeString("Save surface trim curves as", 18),
          Content = new TableLayout { Spacing = new Size(5, 5), Rows = { new TableRow(m_save_trim_curves_as_control) } }
        };

        pageOutput.Content = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(0, 0, 0, 5),
          Rows =
          {
            groupbox_output,
            groupbox_trims
          }
        };

        return pageOutput;
      }

      /// <summary>
      /// Builds the Formatting tab: the end-of-line list, the significant-digit stepper, and the
      /// material, axis and line-wrap check boxes, each loaded from its stored property.
      /// </summary>
      Control FormattingTab()
      {
        var pageFormatting = new Panel();
        // The order must match the AsciiEol numbering, because the selected index is stored as the
        // enum.
        m_eol_control.Items.Add(Localization.LocalizeString("Windows (CRLF)", 19));
        m_eol_control.Items.Add(Localization.LocalizeString("Mac OS X, Unix (LF)", 20));
        m_eol_control.Items.Add(Localization.LocalizeString("Mac OS 9 (CR)", 21));
        m_eol_control.SelectedIndex = (int)ExportObjPlugIn.Instance.EolType;
        m_eol_control.Orientation = Orientation.Vertical;

        var groupbox_eol = new GroupBox
        {
          Text = Localization.LocalizeString("End of line character", 22),
          Content = new TableLayout { Spacing = new Size(5, 5), Rows = { new TableRow(m_eol_control) } }
        };

        m_material_definitions_check.Text = Localization.LocalizeString("Export material definitions", 23);
        // The handler is added before Checked is loaded, so the dependent material options follow
        // the stored value.
        m_material_definitions_check.CheckedChanged += (sender, e) => MaterialDefExportChanged();
        m_material_definitions_check.Checked = ExportObjPlugIn.Instance.ExportMaterialDefinitions;

        m_use_display_color_check.Text = Localization.LocalizeString("Use display color for objects with no material set", 94);
        m_use_display_color_check.Checked = ExportObjPlugIn.Instance.UseDisplayColorForMaterial;

        m_underscore_material_names_check.Text = Localization.LocalizeString("Convert white space in material names to underscores", 24);
        m_underscore_material_names_check.Checked = ExportObjPlugIn.Instance.UnderbarMaterialNames;

        m_transform_z_to_y_check.Text = Localization.LocalizeString("Map Rhino Z to OBJ Y", 25);
        m_transform_z_to_y_check.Checked = ExportObjPlugIn.Instance.MapZtoY;

        m_wrap_long_lines_check.Text = Localization.LocalizeString("Wrap long lines", 26);
        m_wrap_long_lines_check.Checked = ExportObjPlugIn.Instance.WrapLongLines;

        // The stepper is limited to 1 to 17 digits in steps of one, the same range the command
        // line enforces.
        m_significant_digits_control.Increment = 1;
        m_significant_digits_control.Width = 40;
        m_significant_digits_control.MinValue = 1;
        m_significant_digits_control.MaxValue = 17;
        m_significant_digits_control.Value = ExportObjPlugIn.Instance.SignificantDigits;
        var significant_digits_layout = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows =
          {
            new TableRow(m_significant_digits_control, new Label { Text = Localization.LocalizeString("Significant digits", 27), TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center })
          }
        };

        // Empty rows separate the end-of-line group, the digit stepper and the check boxes.
        pageFormatting.Content = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(0, 0, 0, 10),
          Rows =
          {
            groupbox_eol,
            null,
            significant_digits_layout,
            null,
            m_material_definitions_check,
            m_use_display_color_check,
            m_underscore_material_names_check,
            m_transform_z_to_y_check,
            m_wrap_long_lines_check
          }
        };

        return pageFormatting;
      }

      /// <summary>
      /// Builds the Naming tab. Both radio lists are cast directly to their enums, so item order is
      /// part of the stored format.
      /// </summary>
      Control NamingTab()
      {
        var pageNaming = new Panel();
        m_object_names_control.Items.Add(Localization.LocalizeString("Do not export object names", 28));
        m_object_names_control.Items.Add(Localization.LocalizeString("As OBJ groups (use to export to 3dsMax)", 29));
        m_object_names_control.Items.Add(Localization.LocalizeString("As OBJ objects", 30));
        m_object_names_control.SelectedIndex = (int)ExportObjPlugIn.Instance.ExportObjectNames;
        m_object_names_control.Orientation = Orientation.Vertical;
        // This handler is attached after the stored index is loaded, so the initial lock is
        // applied by ShowDlg's explicit call, not here.
        m_object_names_control.SelectedIndexChanged += (sender, e) => ObjectNamingChanged();

        var groupbox_names = new GroupBox
        {
          Text = Localization.LocalizeString("Export Rhino object names", 31),
          Content = new TableLayout { Spacing = new Size(5, 5), Rows = { new TableRow(m_object_names_control) } }
        };

        // The first item, no export, is the one that ObjectNamingChanged forces when object names
        // become OBJ groups.
        m_layer_group_names_control.Items.Add(Localization.LocalizeString("Do not export layer or group names", 32));
        m_layer_group_names_control.Items.Add(Localization.LocalizeString("Layers as OBJ groups", 33));
        m_layer_group_names_control.Items.Add(Localization.LocalizeString("Groups as OBJ groups", 34));
        m_layer_group_names_control.SelectedIndex = (int)ExportObjPlugIn.Instance.ExportGroupNameLayerNames;
        m_layer_group_names_control.Orientation = Orientation.Vertical;

        m_merge_groups_check.Text = Localization.LocalizeString("Merge nested group/layer names", 95);
        m_merge_groups_check.Checked = ExportObjPlugIn.Instance.MergeNestedGroupingNames;

        m_group_sort_check.Text = Localization.LocalizeString("Sort by OBJ groups", 35);
        m_group_sort_check.Checked = ExportObjPlugIn.Instance.SortObjGroups;

        var groupbox_grouping = new GroupBox
        {
          Text = Localization.LocalizeString("Export Rhino layer/group names", 36),
          Content = new TableLayout
          {
            Spacing = new Size(5, 5),
            Rows =
            {
              new TableRow(m_layer_group_names_control),
              new TableRow(m_merge_groups_check),
              new TableRow(m_group_sort_check)
            }
          }
        };

        pageNaming.Content = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(0, 0, 0, 5),
          Rows =
          {
            groupbox_names,
            groupbox_grouping
          }
        };
        return pageNaming;
      }
      /// <summary>
      /// Builds the Curves tab with a single radio list whose items follow the PolylineExportType
      /// numbering.
      /// </summary>
      Control CurveTab()
      {
        var panel = new Panel();
        m_polyline_control.Items.Add(LOC.STR("Degree 1 bspline"));
        m_polyline_control.Items.Add(LOC.STR("One OBJ line with multiple OBJ vertices"));
        m_polyline_control.Items.Add(LOC.STR("Multiple OBJ lines with 2 OBJ vertices"));
        m_polyline_control.SelectedIndex = (int)ExportObjPlugIn.Instance.PolylineType;
        m_polyline_control.Orientation = Orientation.Vertical;

        var groupbox_polyline = new GroupBox
        {
          Text = LOC.STR("Export polylines as"),
          Content = new TableLayout
          {
            Rows =
            {
              // use a second table layout so the group box sizes itself properly
              new TableLayout
              {
                Spacing = new Size(5, 5),
                Rows = { m_polyline_control }
              }
            }
          }
        };
        panel.Content = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(0, 0, 0, 10),
          Rows =
          {
            groupbox_polyline,
          }
        };
        return panel;
      }
      /// <summary>
      /// Builds the Meshes tab: welding mode, SubD meshing, ngon options and the per-mesh export
      /// switches.
      /// </summary>
      Control MeshTab()
      {
        var page_mesh = new Panel();
        // Items follow the VertexWelding numbering, because the index is cast on save.
        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Unmodified", 37));
        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Welded", 38));
        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Completely unwelded", 39));
        m_vertex_welding_control.SelectedIndex = (int)ExportObjPlugIn.Instance.VertexWelding;
        m_vertex_welding_control.Orientation = Orientation.Vertical;

        var groupbox_welding = new GroupBox
        {
          Text = Localization.LocalizeString("Vertex welding", 40),
          Content = new TableLayout { Spacing = new Size(5, 5), Rows = { new TableRow(m_vertex_welding_control) } }
        };

        m_label_subd_level_control.Text = Localization.LocalizeString("Subdivision level", 89);
        m_label_subd_level_control.TextAlignment = Eto.Forms.TextAlignment.Left;
        m_check_subd_mesh_location.Text = Localization.LocalizeString("Use control net", 90);
        // Checked only when SubD meshing is ControlNet. SaveSettings maps checked to ControlNet
        // and unchecked to SurfaceLimit.
        m_check_subd_mesh_location.Checked = FileObjWriteOptions.SubDMeshing.ControlNet == ExportObjPlugIn.Instance.SubDMeshing;
        m_check_subd_mesh_location.CheckedChanged += (sender, e) => SubDMeshLocationChanged();
        // The slider snaps to whole levels from 1 to 5. A stored density outside that range is
        // clamped for display, so 9 shows as 5, and that clamped value is what OK saves.
        m_slider_subd_level_control.SnapToTick = true;
        m_slider_subd_level_control.TickFrequency = 1;
        m_slider_subd_level_control.MinValue = 1;
        m_slider_subd_level_control.MaxValue = 5;
        m_slider_subd_level_control.Value = RhinoMath.Clamp(ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity, 1, 5);

        var groupbox_subd = new GroupBox
        {
          Text = Localization.LocalizeString("SubD meshing", 98),
          Content = new TableLayout
          {
            Rows =
            {
              new TableLayout
              {
                Spacing = new Size(5, 5),
                Rows =
                {
                  m_check_subd_mesh_location,
                  new TableLayout(new TableRow
                  {
                    Cells =
                    {
                      m_slider_subd_level_control,
                      m_label_subd_level_control,
                    }
                  })
                  {
                    Spacing = new Size(5, 5)
                  },
                }
              },
            }
          }
        };

        // The order None, Preserve, Create follows the NGons numbering. Index 2 is the Create case
        // that NgonModeChanged tests.
        m_ngon_mode_control.Items.Add(Localization.LocalizeString("None", 41));
        m_ngon_mode_control.Items.Add(Localization.LocalizeString("Preserve", 67));
        m_ngon_mode_control.Items.Add(Localization.LocalizeString("Create", 110));
        m_ngon_mode_control.SelectedIndex = (int)ExportObjPlugIn.Instance.NgonMode;
        m_ngon_mode_control.Orientation = Orientation.Vertical;
        m_ngon_mode_control.SelectedIndexChanged += (sender, e) => NgonModeChanged();

        m_include_unwelded_edges_check.Text = Localization.LocalizeString("Include unwelded edges", 42);
        m_include_unwelded_edges_check.Checked = ExportObjPlugIn.Instance.IncludeUnweldedEdges;
        m_cull_unnecessary_vertexes_check.Text = Localization.LocalizeString("Cull unnecessary vertexes", 43);
        m_cull_unnecessary_vertexes_check.Checked = ExportObjPlugIn.Instance.CullUnnecessaryVertexes;

        // The minimum face count cannot go below 2, and no maximum is set here.
        m_ngon_min_count_control.Increment = 1;
        m_ngon_min_count_control.Width = 45;
        m_ngon_min_count_control.MinValue = 2;
        m_ngon_min_count_control.Value = ExportObjPlugIn.Instance.MinFaceCount;
        var min_count_layout = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(10, 0, 0, 0),
          Rows =
          {
            new TableRow(m_ngon_min_count_control, new Label { Text = Localization.LocalizeString("Minimum face count", 44), TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Center })
          }
        };

        var groupbox_ngon = new GroupBox
        {
          Text = Localization.LocalizeString("NGons", 45),
          Content = new TableLayout
          {
            Spacing = new Size(5, 5),
            Rows =
            {
              m_ngon_mode_control,
              null,
              min_count_layout,
              null,
            }
          }
        };

        m_export_tcs_check.Text = Localization.LocalizeString("Export texture coordinates", 46);
        m_export_tcs_check.Checked = ExportObjPlugIn.Instance.ExportTcs;

        m_export_normals_check.Text = Localization.LocalizeString("Export vertex normals", 47);
        m_export_normals_check.Checked = ExportObjPlugIn.Instance.ExportNormals;

        m_export_vcs_check.Text = Localization.LocalizeString("Export vertex colors", 48);
        m_export_vcs_check.Checked = ExportObjPlugIn.Instance.ExportVcs;

        m_export_open_meshes_check.Text = Localization.LocalizeString("Export open meshes", 49);
        m_export_open_meshes_check.Checked = ExportObjPlugIn.Instance.ExportOpenMeshes;

        m_export_triangles_check.Text = Localization.LocalizeString("Export as triangles", 92);
        m_export_triangles_check.Checked = ExportObjPlugIn.Instance.ExportAsTriangles;

        m_use_render_meshes_check.Text = Localization.LocalizeString("Use render meshes", 115);
        m_use_render_meshes_check.Checked = ExportObjPlugIn.Instance.UseRenderMeshes;

        // The SubD and ngon groups sit between the welding choice and the plain check boxes.
        page_mesh.Content = new TableLayout
        {
          Spacing = new Size(5, 5),
          Padding = new Padding(0, 0, 0, 10),
          Rows =
          {
            groupbox_welding,
            groupbox_subd,
            groupbox_ngon,
            m_export_tcs_check,
            m_export_normals_check,
            m_export_vcs_check,
            m_export_open_meshes_check,
            m_export_triangles_check,
            m_use_render_meshes_check
          }
        };

        return page_mesh;
      }

      /// <summary>
      /// The underscore-name and display-color options apply only when material definitions are
      /// exported, so they follow that check box. Checked is a nullable bool in Eto, and comparing
      /// with true treats null as unchecked.
      /// </summary>
      void MaterialDefExportChanged()
      {
        m_underscore_material_names_check.Enabled = true == m_material_definitions_check.Checked;

        m_use_display_color_check.Enabled = true == m_material_definitions_check.Checked;
      }

      /// <summary>
      /// The trim curve type applies only when surfaces are saved as NURBS, the first item.
      /// </summary>
      void GeometryTypeChanged()
      {
        m_save_trim_curves_as_control.Enabled = (0 == m_save_objects_as_control.SelectedIndex);
      }

      /// <summary>
      /// When object names are exported as OBJ groups (item 1), layer/group export is forced to its
      /// first item, no export, and locked together with the merge option. Any other choice unlocks
      /// both without restoring the earlier selection.
      /// </summary>
      void  ObjectNamingChanged()
      {
        if( 1 == m_object_names_control.SelectedIndex )
        {
          m_layer_group_names_control.SelectedIndex = 0;
          m_layer_group_names_control.Enabled = false;
          m_merge_groups_check.Enabled = false;
        }
        else
        {
          m_layer_group_names_control.Enabled = true;
          m_merge_groups_check.Enabled = true;
        }
      }

      /// <summary>
      /// Only Create (item 2) uses the minimum face count, unwelded-edge and culling settings, so
      /// they are enabled only then. Their values are kept while they are disabled.
      /// </summary>
      void NgonModeChanged()
      {
        if( 2 == m_ngon_mode_control.SelectedIndex )
        {
          m_include_unwelded_edges_check.Enabled = m_cull_unnecessary_vertexes_check.Enabled = m_ngon_min_count_control.Enabled = true;
        }
        else
        {
          m_include_unwelded_edges_check.Enabled = m_cull_unnecessary_vertexes_check.Enabled = m_ngon_min_count_control.Enabled = false;
        }
      }

      /// <summary>
      /// The subdivision level applies only to surface-limit meshing, so the slider and its label
      /// are disabled while Use control net is checked.
      /// </summary>
      void SubDMeshLocationChanged()
      {
        m_slider_subd_level_control.Enabled = false == m_check_subd_mesh_location.Checked;
        m_label_subd_level_control.Enabled = false == m_check_subd_mesh_location.Checked;
      }

      /// <summary>
      /// Saves the window position and every setting before closing, so RunDialog already sees the
      /// new ShowOptionsDialog when ShowModal returns.
      /// </summary>
      void OnOk(Result result)
      {
        this.SavePosition();
        SaveSettings();
        Close(result);
      }

      /// <summary>
      /// Writes every control back to the plug-in properties, disabled ones included, so values set
      /// before a control was disabled still persist. Radio indexes are cast to their enums, and
      /// stepper values are cast to int.
      /// </summary>
      void SaveSettings()
      {
        // The don't-show-again box is inverted: checked turns the dialog off for later exports.
        ExportObjPlugIn.Instance.ShowOptionsDialog = (m_do_not_display_this_dialog_check.Checked == false);
        ExportObjPlugIn.Instance.ObjectType = (FileObjWriteOptions.GeometryType)m_save_objects_as_control.SelectedIndex;
        ExportObjPlugIn.Instance.TrimCurveType = (FileObjWriteOptions.CurveType)m_save_trim_curves_as_control.SelectedIndex;
        ExportObjPlugIn.Instance.EolType = (FileObjWriteOptions.AsciiEol)m_eol_control.SelectedIndex;
        ExportObjPlugIn.Instance.ExportMaterialDefinitions = (true == m_material_definitions_check.Checked);
        ExportObjPlugIn.Instance.UseDisplayColorForMaterial = (true == m_use_display_color_check.Checked);
        ExportObjPlugIn.Instance.MapZtoY = (true == m_transform_z_to_y_check.Checked);
        ExportObjPlugIn.Instance.WrapLongLines = (true == m_wrap_long_lines_check.Checked);
        ExportObjPlugIn.Instance.SignificantDigits = (int)m_significant_digits_control.Value;
        ExportObjPlugIn.Instance.ExportObjectNames = (FileObjWriteOptions.ObjObjectNames)m_object_names_control.SelectedIndex;
        ExportObjPlugIn.Instance.ExportGroupNameLayerNames = (FileObjWriteOptions.ObjGroupNames)m_layer_group_names_control.SelectedIndex;
        ExportObjPlugIn.Instance.SortObjGroups = (true == m_group_sort_check.Checked);
        ExportObjPlugIn.Instance.MergeNestedGroupingNames = (true == m_merge_groups_check.Checked);
        ExportObjPlugIn.Instance.PolylineType = (FileObjWriteOptions.PolylineExportType)m_polyline_control.SelectedIndex;
        ExportObjPlugIn.Instance.VertexWelding = (FileObjWriteOptions.VertexWelding)m_vertex_welding_control.SelectedIndex;
        // Maps the check box to a SubD mode: checked gives ControlNet, unchecked gives
        // SurfaceLimit.
        ExportObjPlugIn.Instance.SubDMeshing = (true == m_check_subd_mesh_location.Checked) ? FileObjWriteOptions.SubDMeshing.ControlNet : FileObjWriteOptions.SubDMeshing.SurfaceLimit;
        // The slider value is always within 1 to 5, so the stored density from the dialog never
        // needs clamping.
        ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity = m_slider_subd_level_control.Value;
        ExportObjPlugIn.Instance.NgonMode = (FileObjWriteOptions.NGons)m_ngon_mode_control.SelectedIndex;
        ExportObjPlugIn.Instance.IncludeUnweldedEdges = (true == m_include_unwelded_edges_check.Checked);
        ExportObjPlugIn.Instance.MinFaceCount = (int)m_ngon_min_count_control.Value;
        ExportObjPlugIn.Instance.CullUnnecessaryVertexes = (true == m_cull_unnecessary_vertexes_check.Checked);
        ExportObjPlugIn.Instance.ExportTcs = (true == m_export_tcs_check.Checked);
        ExportObjPlugIn.Instance.ExportNormals = (true == m_export_normals_check.Checked);
        ExportObjPlugIn.Instance.ExportVcs = (true == m_export_vcs_check.Checked);
        ExportObjPlugIn.Instance.ExportOpenMeshes = (true == m_export_open_meshes_check.Checked);
        ExportObjPlugIn.Instance.UseRenderMeshes = (true == m_use_render_meshes_check.Checked);
        ExportObjPlugIn.Instance.UnderbarMaterialNames = (true == m_underscore_material_names_check.Checked);
        ExportObjPlugIn.Instance.ExportAsTriangles = (true == m_export_triangles_check.Checked);
      }
    }

    /// <summary>
    /// Command-line counterpart of the dialog, used for scripted exports. Each option picked is
    /// written straight to its plug-in property, so changes persist even if the prompt later ends
    /// with Cancel. It returns Cancel only when the prompt result is Cancel; Enter with nothing
    /// picked, or any other result that is not an option, ends with Success.
    /// </summary>
    static Result RunCommandLine()
    {
      // Each array lists its choices in the enum's numeric order. The stored enum integer is
      // passed as the current list position, and a picked position is cast straight back.
      var object_types_strs = new[] { Localization.LocalizeCommandOptionValue("NURBS", 71), Localization.LocalizeCommandOptionValue("Mesh", 72) };

      var curve_type_strs = new[] { Localization.LocalizeCommandOptionValue("Polylines", 74), Localization.LocalizeCommandOptionValue("Curves", 73) };

      var object_names_strs = new[] { Localization.LocalizeCommandOptionValue("DoNotExportObjectNames", 75), Localization.LocalizeCommandOptionValue("ExportObjectsAsOBJGroups", 76), Localization.LocalizeCommandOptionValue("ExportObjectsAsOBJObjects", 77) };

      var group_names_strs = new[] { Localization.LocalizeCommandOptionValue("DoNotExportGroupNames", 78), Localization.LocalizeCommandOptionValue("ExportLayersAsOBJGroups", 79), Localization.LocalizeCommandOptionValue("ExportGroupsAsOBJGroups", 80) };

      var eol_strs = new[] { Localization.LocalizeCommandOptionValue("CRLF", 81), Localization.LocalizeCommandOptionValue("LF", 82), Localization.LocalizeCommandOptionValue("CR", 83) };

      var welding_strs = new[] { Localization.LocalizeCommandOptionValue("Unmodified", 84), Localization.LocalizeCommandOptionValue("Welded", 85), Localization.LocalizeCommandOptionValue("CompletelyUnwelded", 86) };

      var subd_meshing_strs = new[] { Localization.LocalizeCommandOptionValue("FromSurface", 103), Localization.LocalizeCommandOptionValue("FromControlNet", 104) };

      var ngon_mode_strs = new[] { Localization.LocalizeCommandOptionValue("None", 112), Localization.LocalizeCommandOptionValue("Preserve", 113), Localization.LocalizeCommandOptionValue("Create", 114) };

      // Toggle labels: false shows No and true shows Yes.
      var no_string = Localization.LocalizeCommandOptionValue("No", 87);
      var yes_string = Localization.LocalizeCommandOptionValue("Yes", 88);

      // Toggle and integer options are created once, outside the loop, so their CurrentValue
      // survives the option list being rebuilt on every pass.
      var merge_nested_group_layer_names = new OptionToggle(Instance.MergeNestedGroupingNames, no_string, yes_string);
      var sort_by_obj_groups = new OptionToggle(Instance.SortObjGroups, no_string, yes_string);

      var export_tcs = new OptionToggle(Instance.ExportTcs, no_string, yes_string);
      var export_normals = new OptionToggle(Instance.ExportNormals, no_string, yes_string);
      var export_vcs = new OptionToggle(Instance.ExportVcs, no_string, yes_string);
      var export_open_meshes = new OptionToggle(Instance.ExportOpenMeshes, no_string, yes_string);
      var export_as_triangles = new OptionToggle(Instance.ExportAsTriangles, no_string, yes_string);
      var use_render_meshes = new OptionToggle(Instance.UseRenderMeshes, no_string, yes_string);
      // The lower limit of 2 matches the dialog's minimum face count.
      var min_face_count = new OptionInteger(Instance.MinFaceCount, true, 2);
      var include_unwelded_edges = new OptionToggle(Instance.IncludeUnweldedEdges, no_string, yes_string);
      var cull_unnecessary_vertexes = new OptionToggle(Instance.CullUnnecessaryVertexes, no_string, yes_string);

      var export_material_definitions = new OptionToggle(Instance.ExportMaterialDefinitions, no_string, yes_string);
      var use_display_color = new OptionToggle(Instance.UseDisplayColorForMaterial, no_string, yes_string);
      var underscore_material_names = new OptionToggle(Instance.UnderbarMaterialNames, no_string, yes_string);

      var map_z_to_y = new OptionToggle(Instance.MapZtoY, no_string, yes_string);
      var wrap_long_lines = new OptionToggle(Instance.WrapLongLines, no_string, yes_string);
      // Bounded to 1..17 like the dialog stepper.
      var significant_digits = new OptionInteger(Instance.SignificantDigits, 1, 17);

      // Starts from the stored density clamped to 1..5 and is itself bounded to 1..5.
      Rhino.Input.Custom.OptionInteger subd_level = new OptionInteger(RhinoMath.Clamp(ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity, 1, 5), 1, 5);

      var go = new GetOption();
      go.SetCommandPrompt(Localization.LocalizeString("Choose OBJ option", 50));
      // Pressing Enter without choosing returns Nothing, which ends the loop and accepts the
      // current settings.
      go.AcceptNothing(true);
      var res = Rhino.Input.GetResult.Option;
      // Each pass rebuilds the option list from the current settings and waits for one pick. The
      // loop continues as long as the user picks options.
      while (Rhino.Input.GetResult.Option == res)
      {
        // Indexes of conditional options start at -1 on every pass, so an option that was not
        // added this time cannot match the one picked.
        int trim_curve_option_index = -1;
        int rhino_group_layer_option_index = -1;
        int sort_by_obj_groups_option_index = -1;
        int merge_nested_layer_group_names_index = -1;
        int min_face_count_index = -1;
        int include_unwelded_edges_option_index = -1;
        int cull_unnecessary_vertexes_option_index = -1;
        int underscore_material_names_index = -1;
        int use_display_color_index = -1;
        int subd_level_option_index = -1;

        // Clearing before re-adding lets options appear or vanish as the settings they depend on
        // change. For example, TrimCurves appears on the pass after Geometry is set to NURBS.
        go.ClearCommandOptions();

        // List options take the stored enum integer as the current position.
        int geometry_index = go.AddOptionList(Localization.LocalizeCommandOptionName("Geometry", 51), object_types_strs, (int)Instance.ObjectType);
        // Trim curves matter only for NURBS output, as in the dialog.
        if (Instance.ObjectType == FileObjWriteOptions.GeometryType.NurbsOrNothing)
          trim_curve_option_index = go.AddOptionList(Localization.LocalizeCommandOptionName("TrimCurves", 52), curve_type_strs, (int)Instance.TrimCurveType);
        int eol_index = go.AddOptionList(Localization.LocalizeCommandOptionName("EndOfLine", 53), eol_strs, (int)Instance.EolType);

        int object_names_index = go.AddOptionList(Localization.LocalizeCommandOptionName("ExportRhinoObjectNames", 54), object_names_strs, (int)Instance.ExportObjectNames);
        // Layer/group naming is hidden when object names go into OBJ objects. Its merge and sort
        // toggles also need a layer/group mode other than None.
        if (FileObjWriteOptions.ObjObjectNames.NamesEmbeddedInOBJObjects != Instance.ExportObjectNames)
          rhino_group_layer_option_index = go.AddOptionList(Localization.LocalizeCommandOptionName("ExportRhinoGroupOrLayerNames", 55), group_names_strs, (int)Instance.ExportGroupNameLayerNames);
        if (FileObjWriteOptions.ObjObjectNames.NamesEmbeddedInOBJObjects != Instance.ExportObjectNames && Instance.ExportGroupNameLayerNames != FileObjWriteOptions.ObjGroupNames.None)
        {
          merge_nested_layer_group_names_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("MergeNestedLayerGroupNames", 100), ref merge_nested_group_layer_names);
          sort_by_obj_groups_option_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("SortByOBJGroups", 56), ref sort_by_obj_groups);
        }

        int material_option_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMaterialDefinitions", 57), ref export_material_definitions);
        // The material-name and display-color toggles are shown only while material definitions
        // are exported. This reads the stored property, which is updated when the material toggle
        // itself is picked.
        if (Instance.ExportMaterialDefinitions)
        {
          underscore_material_names_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ChangeWhitespaceToUnderscores", 58), ref underscore_material_names);
          use_display_color_index = go.AddOptionToggle(Localization.LocalizeString("UseDisplayColorForMaterial", 99), ref use_display_color);
        }

        int z_to_y_option_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("YUp", 59), ref map_z_to_y);
        int wrap_long_lines_output_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("WrapLongLines", 60), ref wrap_long_lines);
        int precision_index = go.AddOptionInteger(Localization.LocalizeCommandOptionName("WritePrecision", 61), ref significant_digits);

        int tcs_output_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshTextureCoordinates", 62), ref export_tcs);
        int normals_output_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshVertexNormals", 63), ref export_normals);
        int vcs_output_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshVertexColors", 64), ref export_vcs);
        int open_meshes_output_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportOpenMeshes", 65), ref export_open_meshes);
        int export_triangles_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshAsTriangles", 93), ref export_as_triangles);
        int use_render_mesh_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("UseRenderMeshes", 96), ref use_render_meshes);

        int welding_index = go.AddOptionList(Localization.LocalizeCommandOptionName("VertexWelding", 66), welding_strs, (int)Instance.VertexWelding);
        int subd_mesh_option_index = go.AddOptionList(Localization.LocalizeCommandOptionName("SubDMeshing", 101), subd_meshing_strs, (int)Instance.SubDMeshing);

        // The subdivision level applies only to surface-limit meshing, matching the dialog's
        // slider gating.
        if (Instance.SubDMeshing == FileObjWriteOptions.SubDMeshing.SurfaceLimit)
        {
          subd_level_option_index = go.AddOptionInteger(Localization.LocalizeString("SubDLevel", 91), ref subd_level);
        }

        int ngon_mode_option_index = go.AddOptionList(Localization.LocalizeCommandOptionName("NgonMode", 111), ngon_mode_strs, (int)Instance.NgonMode);

        // Ngon detail options are shown only for Create, matching NgonModeChanged in the dialog.
        if (FileObjWriteOptions.NGons.Create == Instance.NgonMode)
        {
          min_face_count_index = go.AddOptionInteger(Localization.LocalizeCommandOptionName("MinFaceCount", 68), ref min_face_count);
          include_unwelded_edges_option_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("IncludeUnWeldedEdges", 69), ref include_unwelded_edges);
          cull_unnecessary_vertexes_option_index = go.AddOptionToggle(Localization.LocalizeCommandOptionName("CullUnnecessaryVertexes", 70), ref cull_unnecessary_vertexes);
        }

        // Waits for the user's input; Option means an option was clicked or typed.
        res = go.Get();

        if (Rhino.Input.GetResult.Option == res)
        {
          // The picked option's index is compared with each index recorded this pass. The first
          // match stores the value and restarts the loop, so the list is rebuilt with it.
          CommandLineOption option = go.Option();

          if (geometry_index == option.Index)
          {
            // List options report the chosen position, which is cast to the enum.
            Instance.ObjectType = (FileObjWriteOptions.GeometryType)option.CurrentListOptionIndex;
            continue;
          }
          if (trim_curve_option_index == option.Index)
          {
            Instance.TrimCurveType = (FileObjWriteOptions.CurveType)option.CurrentListOptionIndex;
            continue;
          }
          if (object_names_index == option.Index)
          {
            Instance.ExportObjectNames = (FileObjWriteOptions.ObjObjectNames)option.CurrentListOptionIndex;
            // Choosing names embedded in OBJ objects also resets layer/group naming to None,
            // because that option is hidden in that mode and could not otherwise be changed.
            if (FileObjWriteOptions.ObjObjectNames.NamesEmbeddedInOBJObjects == Instance.ExportObjectNames)
            {
              Instance.ExportGroupNameLayerNames = FileObjWriteOptions.ObjGroupNames.None;
            }
            continue;
          }
          if (rhino_group_layer_option_index == option.Index)
          {
            Instance.ExportGroupNameLayerNames = (FileObjWriteOptions.ObjGroupNames)option.CurrentListOptionIndex;
            continue;
          }
          if (material_option_index == option.Index)
          {
            // Picking a toggle flips its bound OptionToggle, and CurrentValue holds the new state.
            Instance.ExportMaterialDefinitions = export_material_definitions.CurrentValue;
            continue;
          }
          if (use_display_color_index == option.Index)
          {
            Instance.UseDisplayColorForMaterial = use_display_color.CurrentValue;
            continue;
          }
          if (underscore_material_names_index == option.Index)
          {
            Instance.UnderbarMaterialNames = underscore_material_names.CurrentValue;
            continue;
          }
          if (z_to_y_option_index == option.Index)
          {
            Instance.MapZtoY = map_z_to_y.CurrentValue;
            continue;
          }
          if (welding_index == option.Index)
          {
            Instance.VertexWelding = (FileObjWriteOptions.VertexWelding)option.CurrentListOptionIndex;
            continue;
          }
          if (subd_mesh_option_index == option.Index)
          {
            Instance.SubDMeshing = (FileObjWriteOptions.SubDMeshing)option.CurrentListOptionIndex;
            continue;
          }

          if (subd_level_option_index == option.Index)
          {
            // Clamped again to 1..5 before storing.
            Instance.SubDSurfaceMeshingDensity = RhinoMath.Clamp(subd_level.CurrentValue, 1, 5);
            continue;
          }

          if (sort_by_obj_groups_option_index == option.Index)
          {
            Instance.SortObjGroups = sort_by_obj_groups.CurrentValue;
            continue;
          }
          if (merge_nested_layer_group_names_index == option.Index)
          {
            Instance.MergeNestedGroupingNames = merge_nested_group_layer_names.CurrentValue;
            continue;
          }
          if (eol_index == option.Index)
          {
            Instance.EolType = (FileObjWriteOptions.AsciiEol)option.CurrentListOptionIndex;
            continue;
          }
          if (precision_index == option.Index)
          {
            // The OptionInteger bounds already keep this value between 1 and 17.
            Instance.SignificantDigits = significant_digits.CurrentValue;
            continue;
          }
          if (wrap_long_lines_output_index == option.Index)
          {
            Instance.WrapLongLines = wrap_long_lines.CurrentValue;
            continue;
          }
          if (tcs_output_index == option.Index)
          {
            Instance.ExportTcs = export_tcs.CurrentValue;
            continue;
          }
          if (open_meshes_output_index == option.Index)
          {
            Instance.ExportOpenMeshes = export_open_meshes.CurrentValue;
            continue;
          }
          if (use_render_mesh_index == option.Index)
          {
            Instance.UseRenderMeshes = use_render_meshes.CurrentValue;
            continue;
          }
          if (normals_output_index == option.Index)
          {
            Instance.ExportNormals = export_normals.CurrentValue;
            continue;
          }
          if (vcs_output_index == option.Index)
          {
            Instance.ExportVcs = export_vcs.CurrentValue;
            continue;
          }
          if (ngon_mode_option_index == option.Index)
          {
            Instance.NgonMode = (FileObjWriteOptions.NGons)option.CurrentListOptionIndex;
            continue;
          }
          if (min_face_count_index == option.Index)
          {
            // The OptionInteger lower limit keeps this value at 2 or more.
            Instance.MinFaceCount = min_face_count.CurrentValue;
            continue;
          }
          if (include_unwelded_edges_option_index == option.Index)
          {
            Instance.IncludeUnweldedEdges = include_unwelded_edges.CurrentValue;
            continue;
          }
          if (cull_unnecessary_vertexes_option_index == option.Index)
          {
            Instance.CullUnnecessaryVertexes = cull_unnecessary_vertexes.CurrentValue;
            continue;
          }

          if(export_triangles_index==option.Index)
          {
            Instance.ExportAsTriangles = export_as_triangles.CurrentValue;
            continue;
          }
        }
      }
      // Only a Cancel result gives Cancel. Everything else, including Nothing from Enter, gives
      // Success, and WriteFile then writes with the settings stored in the loop.
      return Rhino.Input.GetResult.Cancel == res ? Result.Cancel : Result.Success;
    }
  }
}
