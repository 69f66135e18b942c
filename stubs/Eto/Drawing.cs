// Replacement for Eto.Drawing: the sizes, paddings and points that Export_OBJ's dialogs use.
namespace Eto.Drawing
{
  /// <summary>
  /// Eto's Padding also has a (horizontal, vertical) constructor; this stub lacks it.
  /// </summary>
  public struct Size
  {
    public Size(int width, int height)
    {
      Width = width;
      Height = height;
    }

    public int Width { get; }
    public int Height { get; }
  }

  public struct Point
  {
    public Point(int x, int y)
    {
      X = x;
      Y = y;
    }

    public int X { get; }
    public int Y { get; }
  }

  public struct Padding
  {
    public Padding(int all)
      : this(all, all, all, all)
    {
    }

    public Padding(int left, int top, int right, int bottom)
    {
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }

    public int Left { get; }
    public int Top { get; }
    public int Right { get; }
    public int Bottom { get; }
  }
}
