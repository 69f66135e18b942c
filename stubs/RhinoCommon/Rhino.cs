// Stand-in for Rhino's SDK (RhinoCommon): the application, documents and plug-in settings that Export_OBJ
// calls, and the few calls that Rhino itself makes to load an export plug-in and export through it.
// Rhino is a CAD host and is not rebuilt here: there is no main window, no geometry kernel, no real file dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace Rhino
{
  public static class RhinoApp
  {
    static readonly List<PlugIn> m_plugins = new List<PlugIn>();

    // There is no Rhino main window here.
    public static IntPtr MainWindowHandle()
    {
      return IntPtr.Zero;
    }

    // Host side: Rhino creates the plug-in class that an assembly holds, once, and keeps it loaded.
    public static PlugIn LoadPlugIn(Assembly assembly)
    {
      var type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(PlugIn)) && !t.IsAbstract);
      var plugin = m_plugins.FirstOrDefault(p => p.GetType() == type);
      if (plugin == null)
      {
        plugin = (PlugIn)Activator.CreateInstance(type);
        m_plugins.Add(plugin);
      }
      return plugin;
    }

    // Host side: the loaded export plug-in whose file types list the path's extension, and that file type's index.
    public static FileExportPlugIn FindExportPlugIn(string path, FileWriteOptions options, out int index)
    {
      var extension = Path.GetExtension(path).TrimStart('.');
      foreach (var plugin in m_plugins.OfType<FileExportPlugIn>())
      {
        index = plugin.FileTypes(options).Extensions.FindIndex(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
          return plugin;
      }
      index = -1;
      return null;
    }

    // Host side: the Options button of Rhino's Export dialog, with the file type of the path chosen.
    public static void ShowExportOptions(string path)
    {
      var plugin = FindExportPlugIn(path, new FileWriteOptions(), out int index);
      var types = plugin.FileTypes(new FileWriteOptions());
      plugin.DisplayOptionsDialog(MainWindowHandle(), types.Descriptions[index], types.Extensions[index]);
    }

    // Host side: Rhino's ResetMessageBoxes command.
    public static void ResetMessageBoxes()
    {
      foreach (var plugin in m_plugins)
        plugin.ResetMessageBoxes();
    }
  }

  public class RhinoDoc
  {
    RhinoDoc(bool headless)
    {
      IsHeadless = headless;
    }

    public static RhinoDoc Create(string modelTemplateFileName)
    {
      return new RhinoDoc(false);
    }

    public static RhinoDoc CreateHeadless(string modelTemplateFileName)
    {
      return new RhinoDoc(true);
    }

    public bool IsHeadless { get; }

    public ObjectTable Objects { get; } = new ObjectTable();

    // Rhino's Export: the loaded export plug-in for the path's extension writes the file.
    public WriteFileResult WriteFile(string path, FileWriteOptions options)
    {
      var plugin = RhinoApp.FindExportPlugIn(path, options, out int index);
      if (plugin == null)
        throw new NotSupportedException("No export plug-in is loaded for " + path);
      options.DestinationFileName = path;
      return plugin.WriteFile(path, index, this, options);
    }
  }

  // The document's objects: meshes only.
  public class ObjectTable : List<Mesh>
  {
    public void AddMesh(Mesh mesh)
    {
      Add(mesh);
    }
  }

  // A plug-in's settings, kept in memory.
  public class PersistentSettings
  {
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    T Get<T>(string key, T defaultValue)
    {
      return m_values.TryGetValue(key, out object value) ? (T)value : defaultValue;
    }

    public bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
    public int GetInteger(string key, int defaultValue) { return Get(key, defaultValue); }
    public double GetDouble(string key, double defaultValue) { return Get(key, defaultValue); }
    public void SetBool(string key, bool value) { m_values[key] = value; }
    public void SetInteger(string key, int value) { m_values[key] = value; }
    public void SetDouble(string key, double value) { m_values[key] = value; }
  }

  public static class RhinoMath
  {
    public static int Clamp(int value, int minValue, int maxValue)
    {
      return Math.Min(Math.Max(value, minValue), maxValue);
    }
  }
}

namespace Rhino.Commands
{
  public enum Result
  {
    Success,
    Cancel
  }
}

namespace Rhino.Runtime
{
  public static class HostUtils
  {
    public static bool RunningOnWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
  }
}
