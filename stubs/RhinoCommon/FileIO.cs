// Stand-in for Rhino's SDK (RhinoCommon): export plug-in base classes, the OBJ write options and Rhino's OBJ
// writer, which here writes only the document's mesh vertices and faces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino.PlugIns
{
  public abstract class PlugIn
  {
    public PersistentSettings Settings { get; } = new PersistentSettings();

    protected internal virtual void ResetMessageBoxes()
    {
    }
  }

  public abstract class FileExportPlugIn : PlugIn
  {
    protected internal abstract FileTypeList AddFileTypes(FileWriteOptions options);

    protected internal abstract WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options);

    protected internal virtual void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
    }

    // Host side: the file types that Rhino's Export dialog lists for this plug-in.
    public FileTypeList FileTypes(FileWriteOptions options)
    {
      return AddFileTypes(options);
    }
  }

  public class FileTypeList
  {
    public List<string> Descriptions { get; } = new List<string>();
    public List<string> Extensions { get; } = new List<string>();

    // There is no file dialog here, so no Options button in it either.
    public int AddFileType(string description, string extension, bool showOptionsButtonInFileDialog)
    {
      Descriptions.Add(description);
      Extensions.Add(extension);
      return Descriptions.Count - 1;
    }
  }

  public enum WriteFileResult
  {
    Cancel,
    Success
  }
}

namespace Rhino.FileIO
{
  public class FileWriteOptions
  {
    public bool SuppressDialogBoxes { get; set; }
    public string DestinationFileName { get; set; }
  }

  public class FileObjWriteOptions
  {
    public enum GeometryType { NurbsOrNothing, Meshes }
    public enum CurveType { Polylines, Curves }
    public enum AsciiEol { CRLF, LF, CR }
    public enum ObjObjectNames { None, AsOBJGroups, NamesEmbeddedInOBJObjects }
    public enum ObjGroupNames { None, LayersAsOBJGroups, GroupsAsOBJGroups }
    public enum PolylineExportType { FreeformBspline, SingleLine, MultipleLines }
    public enum VertexWelding { Unmodified, Welded, Unwelded }
    public enum SubDMeshing { SurfaceLimit, ControlNet }
    public enum NGons { None, Preserve, Create }

    public FileObjWriteOptions(FileWriteOptions writeOptions)
    {
    }

    public GeometryType ObjectType { get; set; }
    public CurveType TrimCurveType { get; set; }
    public AsciiEol EolType { get; set; }
    public bool MapZtoY { get; set; }
    public VertexWelding MeshType { get; set; }
    public PolylineExportType PolylineType { get; set; }
    public SubDMeshing SubDMeshType { get; set; }
    public bool ExportMaterialDefinitions { get; set; }
    public bool UseDisplayColorForMaterial { get; set; }
    public bool ExportTcs { get; set; }
    public bool ExportOpenMeshes { get; set; }
    public bool UseRenderMeshes { get; set; }
    public bool ExportNormals { get; set; }
    public bool ExportVcs { get; set; }
    public ObjObjectNames ExportObjectNames { get; set; }
    public ObjGroupNames ExportGroupNameLayerNames { get; set; }
    public bool MergeNestedGroupingNames { get; set; }
    public bool SortObjGroups { get; set; }
    public int SignificantDigits { get; set; }
    public bool WrapLongLines { get; set; }
    public MeshingParameters MeshParameters { get; set; }
    public NGons NgonMode { get; set; }
    public int MinNgonFaceCount { get; set; }
    public bool IncludeUnweldedEdgesInNgons { get; set; }
    public bool CullUnnecessaryVertexesInNgons { get; set; }
    public bool UnderbarMaterialNames { get; set; }
    public bool ExportAsTriangles { get; set; }
    public string ActualFilePathOnMac { get; set; }
    public bool UseSimpleDialog { get; set; }
    public int SubDSurfaceMeshingDensity { get; set; }
  }

  // Rhino's OBJ writer, cut down to what this stand-in's documents hold: meshes.
  public static class FileObj
  {
    /// <summary>
    /// Rhino's own OBJ writer also writes normals, texture coordinates, materials and groups as its
    /// options ask, but this one reads only EolType, MapZtoY and SignificantDigits, and returns
    /// Success unless writing throws. A SignificantDigits of 0 gives the format G0, which .NET
    /// treats like plain G.
    /// </summary>
    public static WriteFileResult Write(string filename, RhinoDoc doc, FileObjWriteOptions options)
    {
      var eol = new[] { "\r\n", "\n", "\r" }[(int)options.EolType];
      var text = new StringBuilder();
      // OBJ vertex numbers start at 1 and count across the whole file, so each mesh's face indices
      // are offset by the vertices written before it. After the 8-vertex box, the triangle's
      // vertex 0 is written as 9.
      int first_vertex = 1;
      foreach (var mesh in doc.Objects)
      {
        foreach (var v in mesh.Vertices)
        {
          // Rhino's z becomes OBJ's y.
          var xyz = options.MapZtoY ? new[] { v[0], v[2], -v[1] } : v;
          text.Append("v ").Append(string.Join(" ", xyz.Select(d => d.ToString("G" + options.SignificantDigits, CultureInfo.InvariantCulture)))).Append(eol);
        }
        foreach (var f in mesh.Faces)
          text.Append("f ").Append(string.Join(" ", f.Select(i => i + first_vertex))).Append(eol);
        first_vertex += mesh.Vertices.Count;
      }
      File.WriteAllText(filename, text.ToString());
      return WriteFileResult.Success;
    }
  }
}

namespace Rhino.Geometry
{
  public class MeshingParameters
  {
    public static MeshingParameters Default => new MeshingParameters();

    public bool JaggedSeams { get; set; }
    public bool RefineGrid { get; set; } = true;
    public bool SimplePlanes { get; set; }
    public bool ComputeCurvature { get; set; }
    public bool ClosedObjectPostProcess { get; set; }
    public int GridMinCount { get; set; }
    public int GridMaxCount { get; set; }
    public double GridAngle { get; set; } = Math.PI / 9;
    public double GridAspectRatio { get; set; } = 6;
    public double GridAmplification { get; set; } = 1;
    public double Tolerance { get; set; }
    public double MinimumTolerance { get; set; }
    public double RelativeTolerance { get; set; }
    public double MinimumEdgeLength { get; set; } = 0.0001;
    public double MaximumEdgeLength { get; set; }
    public double RefineAngle { get; set; } = Math.PI / 9;
  }

  public class Mesh
  {
    public MeshVertexList Vertices { get; } = new MeshVertexList();
    public MeshFaceList Faces { get; } = new MeshFaceList();
  }

  public class MeshVertexList : List<double[]>
  {
    public int Add(double x, double y, double z)
    {
      Add(new[] { x, y, z });
      return Count - 1;
    }
  }

  public class MeshFaceList : List<int[]>
  {
    public int AddFace(int vertex1, int vertex2, int vertex3)
    {
      // Here a triangle is kept as three indices, so the writer prints three for that face.
      // RhinoCommon's MeshFace holds four and marks a triangle by repeating its third index.
      Add(new[] { vertex1, vertex2, vertex3 });
      return Count - 1;
    }

    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
    {
      Add(new[] { vertex1, vertex2, vertex3, vertex4 });
      return Count - 1;
    }
  }
}
