// Does Rhino's part for the Export_OBJ plug-in: loads it, lists the file types it offers, builds a document with
// two meshes (a box and a triangle) and exports it to FILE.obj the way Rhino's Export does.
//   ExportObjHost.exe FILE.obj            the options dialog first
//   ExportObjHost.exe -scripted FILE.obj  the options on the command line, read from standard input
//   ExportObjHost.exe -headless FILE.obj  no UI at all
using System;
using Export_OBJ;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace ExportObjHost
{
  public static class Program
  {
    static int Main(string[] args)
    {
      var mode = args.Length == 2 ? args[0] : "";
      if (args.Length < 1 || args.Length > 2 || (mode != "" && mode != "-scripted" && mode != "-headless"))
      {
        Console.Error.WriteLine("usage: ExportObjHost.exe [-scripted|-headless] FILE.obj");
        return 2;
      }
      var plugin = (FileExportPlugIn)RhinoApp.LoadPlugIn(typeof(ExportObjPlugIn).Assembly);
      var types = plugin.FileTypes(new FileWriteOptions());
      for (int i = 0; i < types.Descriptions.Count; i++)
        Console.WriteLine("File type: " + types.Descriptions[i] + ", extension " + types.Extensions[i]);

      var doc = CreateDocument(mode == "-headless");
      var result = doc.WriteFile(args[args.Length - 1], new FileWriteOptions { SuppressDialogBoxes = mode == "-scripted" });
      Console.WriteLine("Export: " + result);
      return result == WriteFileResult.Success ? 0 : 1;
    }

    // A 1 x 2 x 3 box (8 vertices, 6 quads) and a triangle above it.
    public static RhinoDoc CreateDocument(bool headless)
    {
      var doc = headless ? RhinoDoc.CreateHeadless(null) : RhinoDoc.Create(null);
      var box = new Mesh();
      for (int i = 0; i < 8; i++)
        box.Vertices.Add(i & 1, 2 * (i >> 1 & 1), 3 * (i >> 2)); // vertex i = x + 2y + 4z
      box.Faces.AddFace(0, 2, 3, 1);
      box.Faces.AddFace(4, 5, 7, 6);
      box.Faces.AddFace(0, 1, 5, 4);
      box.Faces.AddFace(1, 3, 7, 5);
      box.Faces.AddFace(3, 2, 6, 7);
      box.Faces.AddFace(2, 0, 4, 6);
      doc.Objects.AddMesh(box);

      var triangle = new Mesh();
      triangle.Vertices.Add(0.1, 0.2, 3.5);
      triangle.Vertices.Add(1.1, 0.2, 3.5);
      triangle.Vertices.Add(0.1, 1.3, 3.5);
      triangle.Faces.AddFace(0, 1, 2);
      doc.Objects.AddMesh(triangle);
      return doc;
    }
  }
}
