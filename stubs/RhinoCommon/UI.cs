// Stand-in for Rhino's SDK (RhinoCommon): Rhino's UI helpers. Text is English only, there is no Rhino main window
// (so dialogs have no owner), help prints the topic it would open, and dialog positions are kept in memory.
using System;
using System.Collections.Generic;
using Eto.Forms;

namespace Rhino.UI
{
  public static class Localization
  {
    public static string LocalizeString(string english, int contextId) { return english; }
    public static string LocalizeCommandOptionName(string english, int contextId) { return english; }
    public static string LocalizeCommandOptionValue(string english, int contextId) { return english; }
  }

  public static class LOC
  {
    public static string STR(string english) { return english; }
  }

  public interface IHelp
  {
    string HelpUrl { get; }
  }

  public static class RhinoHelp
  {
    public static void Show(string helpTopicLink)
    {
      Console.WriteLine("Help topic: " + helpTopicLink);
    }
  }

  public static class RhinoEtoApp
  {
    public static Window MainWindow => null;
  }

  public static class EtoExtensions
  {
    static readonly Dictionary<string, Eto.Drawing.Point> m_positions = new Dictionary<string, Eto.Drawing.Point>();

    public static void RestorePosition(this Window window)
    {
      if (m_positions.TryGetValue(window.GetType().FullName, out var location))
        window.Location = location;
    }

    public static void SavePosition(this Window window)
    {
      m_positions[window.GetType().FullName] = window.Location;
    }
  }
}

namespace Rhino.UI.Runtime
{
  public class PlatformServiceProvider
  {
    public static PlatformServiceProvider Service { get; } = new PlatformServiceProvider();

    // No Rhino main window here, so no Eto window stands for any handle.
    public Window GetEtoWindow(IntPtr windowHandle)
    {
      return null;
    }
  }
}
