// Replacement for Eto.Forms, handing the work to Windows Forms (run by Mono here): each control wraps the matching
// Windows Forms control and a Dialog<T> is a real modal form. Before a dialog shows, its controls are measured
// from the inside out and placed from the outside in; a TableLayout gives each column and row the room that its
// largest cell asks for, and the spare room to its null rows and cells (the last row or column where there are
// none). Only what Export_OBJ's dialogs call is here.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SystemDrawing = System.Drawing;
using WinForms = System.Windows.Forms;

namespace Eto.Forms
{
  public enum Orientation { Horizontal, Vertical }
  public enum TextAlignment { Left, Center, Right }
  public enum VerticalAlignment { Top, Center, Bottom }

  // A list that tells its owner of each item added to it.
  public class ItemCollection<T> : Collection<T>
  {
    readonly Action<T> m_added;

    internal ItemCollection(Action<T> added)
    {
      m_added = added;
    }

    /// <summary>
    /// Only insertions reach the native control. Removing or replacing an item leaves what was
    /// already added, unlike Eto's RadioButtonList items and TabControl pages, which follow
    /// removals.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
      base.InsertItem(index, item);
      m_added(item);
    }
  }

  public class Control
  {
    internal readonly WinForms.Control m_native;
    int m_width = -1;

    internal Control(WinForms.Control native)
    {
      m_native = native;
    }

    public bool Enabled
    {
      get { return m_native.Enabled; }
      set { m_native.Enabled = value; }
    }

    public int Width
    {
      get { return m_native.Width; }
      set { m_width = m_native.Width = value; }
    }

    // The size that the control asks for: a Width that was set, else what its content needs.
    internal SystemDrawing.Size PreferredSize
    {
      get
      {
        var size = Measure();
        return new SystemDrawing.Size(m_width >= 0 ? m_width : size.Width, size.Height);
      }
    }

    internal virtual SystemDrawing.Size Measure()
    {
      return m_native.GetPreferredSize(SystemDrawing.Size.Empty);
    }

    // Places the control, and what it holds inside it.
    internal virtual void Arrange(SystemDrawing.Rectangle bounds)
    {
      m_native.Bounds = bounds;
    }

    internal static SystemDrawing.Size Max(SystemDrawing.Size a, SystemDrawing.Size b)
    {
      return new SystemDrawing.Size(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
    }
  }

  public class TextControl : Control
  {
    internal TextControl(WinForms.Control native)
      : base(native)
    {
    }

    public string Text
    {
      get { return m_native.Text; }
      set { m_native.Text = value; }
    }
  }

  public class Panel : Control
  {
    Control m_content;

    public Panel()
      : this(new WinForms.Panel())
    {
    }

    internal Panel(WinForms.Control native)
      : base(native)
    {
    }

    public Control Content
    {
      get { return m_content; }
      // A null Content throws here at value.m_native, while Eto accepts null and leaves the panel
      // empty.
      set
      {
        m_native.Controls.Clear();
        m_content = value;
        m_native.Controls.Add(value.m_native);
      }
    }

    // The content's size and the panel's frame (border, caption) around it.
    internal override SystemDrawing.Size Measure()
    {
      return m_content.PreferredSize + (m_native.Size - m_native.DisplayRectangle.Size);
    }

    internal override void Arrange(SystemDrawing.Rectangle bounds)
    {
      base.Arrange(bounds);
      m_content.Arrange(m_native.DisplayRectangle);
    }
  }

  public class GroupBox : Panel
  {
    public GroupBox()
      : base(new WinForms.GroupBox())
    {
    }

    // Wide enough for its caption too.
    internal override SystemDrawing.Size Measure()
    {
      return Max(base.Measure(), WinForms.TextRenderer.MeasureText(Text, m_native.Font) + new SystemDrawing.Size(20, 0));
    }

    public string Text
    {
      get { return m_native.Text; }
      set { m_native.Text = value; }
    }
  }

  public class TabPage : Panel
  {
    public TabPage()
      : base(new WinForms.TabPage())
    {
    }

    public string Text
    {
      get { return m_native.Text; }
      set { m_native.Text = value; }
    }
  }

  public class Window : Panel
  {
    internal Window()
      : base(new WinForms.Form { StartPosition = WinForms.FormStartPosition.CenterScreen, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false })
    {
    }

    internal WinForms.Form Form => (WinForms.Form)m_native;

    public string Title
    {
      get { return Form.Text; }
      set { Form.Text = value; }
    }

    public bool Resizable
    {
      get { return Form.FormBorderStyle == WinForms.FormBorderStyle.Sizable; }
      set { Form.FormBorderStyle = value ? WinForms.FormBorderStyle.Sizable : WinForms.FormBorderStyle.FixedDialog; }
    }

    public Point Location
    {
      get { return new Point(Form.Location.X, Form.Location.Y); }
      set
      {
        Form.StartPosition = WinForms.FormStartPosition.Manual;
        Form.Location = new SystemDrawing.Point(value.X, value.Y);
      }
    }
  }

  public class Dialog<T> : Window
  {
    Button m_default_button;
    Button m_abort_button;

    public T Result { get; set; }

    // Enter presses it.
    public Button DefaultButton
    {
      get { return m_default_button; }
      set
      {
        m_default_button = value;
        Form.AcceptButton = (WinForms.IButtonControl)value.m_native;
      }
    }

    // Escape presses it.
    public Button AbortButton
    {
      get { return m_abort_button; }
      set
      {
        m_abort_button = value;
        Form.CancelButton = (WinForms.IButtonControl)value.m_native;
      }
    }

    public void Close(T result)
    {
      Result = result;
      Form.Close();
    }

    public T ShowModal(Control owner)
    {
      Form.ClientSize = Content.PreferredSize;
      Content.Arrange(Form.ClientRectangle);
      // The form is disposed as soon as ShowDialog returns, so each dialog can be shown only once
      // here. Eto's ShowModal leaves the dialog undisposed, for the caller to show again or
      // dispose.
      using (Form)
        Form.ShowDialog(owner?.m_native);
      return Result;
    }
  }

  public class Button : TextControl
  {
    public Button()
      : base(new WinForms.Button())
    {
      m_native.Click += (sender, e) => Click?.Invoke(this, e);
    }

    public event EventHandler<EventArgs> Click;
  }

  public class Label : TextControl
  {
    TextAlignment m_text_alignment;
    VerticalAlignment m_vertical_alignment;

    public Label()
      : base(new WinForms.Label())
    {
    }

    public TextAlignment TextAlignment
    {
      get { return m_text_alignment; }
      set { m_text_alignment = value; Align(); }
    }

    public VerticalAlignment VerticalAlignment
    {
      get { return m_vertical_alignment; }
      set { m_vertical_alignment = value; Align(); }
    }

    // ContentAlignment has a bit a place: left, center, right, then a gap, in rows top, middle, bottom.
    void Align()
    {
      ((WinForms.Label)m_native).TextAlign = (SystemDrawing.ContentAlignment)(1 << ((int)m_text_alignment + 4 * (int)m_vertical_alignment));
    }
  }

  public class CheckBox : TextControl
  {
    public CheckBox()
      : base(new WinForms.CheckBox { AutoSize = true })
    {
      Box.CheckedChanged += (sender, e) => CheckedChanged?.Invoke(this, e);
    }

    WinForms.CheckBox Box => (WinForms.CheckBox)m_native;

    /// <summary>
    /// Checked never reads null here, and setting null unchecks the box, because the native box has
    /// only two states. Eto's CheckBox with ThreeState set gives null for its indeterminate state.
    /// </summary>
    public bool? Checked
    {
      get { return Box.Checked; }
      set { Box.Checked = value == true; }
    }

    public event EventHandler<EventArgs> CheckedChanged;
  }

  public class RadioButtonList : Control
  {
    public RadioButtonList()
      : base(new WinForms.FlowLayoutPanel { AutoSize = true, AutoSizeMode = WinForms.AutoSizeMode.GrowAndShrink, WrapContents = false })
    {
      Items = new ItemCollection<string>(AddButton);
    }

    public ItemCollection<string> Items { get; }

    public event EventHandler<EventArgs> SelectedIndexChanged;

    WinForms.RadioButton[] Buttons => m_native.Controls.Cast<WinForms.RadioButton>().ToArray();

    public int SelectedIndex
    {
      get { return Array.FindIndex(Buttons, b => b.Checked); }
      set
      {
        var buttons = Buttons;
        for (int i = 0; i < buttons.Length; i++)
          buttons[i].Checked = i == value;
      }
    }

    public Orientation Orientation
    {
      get { return ((WinForms.FlowLayoutPanel)m_native).FlowDirection == WinForms.FlowDirection.TopDown ? Orientation.Vertical : Orientation.Horizontal; }
      set { ((WinForms.FlowLayoutPanel)m_native).FlowDirection = value == Orientation.Vertical ? WinForms.FlowDirection.TopDown : WinForms.FlowDirection.LeftToRight; }
    }

    void AddButton(string text)
    {
      var button = new WinForms.RadioButton { Text = text, AutoSize = true };
      button.CheckedChanged += (sender, e) =>
      {
        if (button.Checked)
          SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
      };
      m_native.Controls.Add(button);
    }
  }

  public class NumericStepper : Control
  {
    public NumericStepper()
      : base(new WinForms.NumericUpDown { Maximum = int.MaxValue })
    {
    }

    // Mono's NumericUpDown does not tell its preferred size.
    internal override SystemDrawing.Size Measure()
    {
      return m_native.Size;
    }

    WinForms.NumericUpDown Stepper => (WinForms.NumericUpDown)m_native;

    public double Increment
    {
      get { return (double)Stepper.Increment; }
      set { Stepper.Increment = (decimal)value; }
    }

    public double MinValue
    {
      get { return (double)Stepper.Minimum; }
      set { Stepper.Minimum = (decimal)value; }
    }

    public double MaxValue
    {
      get { return (double)Stepper.Maximum; }
      set { Stepper.Maximum = (decimal)value; }
    }

    public double Value
    {
      get { return (double)Stepper.Value; }
      set { Stepper.Value = (decimal)value; }
    }
  }

  public class Slider : Control
  {
    public Slider()
      : base(new WinForms.TrackBar())
    {
    }

    WinForms.TrackBar Bar => (WinForms.TrackBar)m_native;

    // A track bar stops at whole values only, which are its ticks here.
    public bool SnapToTick { get; set; }

    public int TickFrequency
    {
      get { return Bar.TickFrequency; }
      set { Bar.TickFrequency = value; }
    }

    public int MinValue
    {
      get { return Bar.Minimum; }
      set { Bar.Minimum = value; }
    }

    public int MaxValue
    {
      get { return Bar.Maximum; }
      set { Bar.Maximum = value; }
    }

    public int Value
    {
      get { return Bar.Value; }
      set { Bar.Value = value; }
    }
  }

  public class TabControl : Control
  {
    public TabControl()
      : base(new WinForms.TabControl())
    {
      Pages = new ItemCollection<TabPage>(page => ((WinForms.TabControl)m_native).TabPages.Add((WinForms.TabPage)page.m_native));
    }

    public ItemCollection<TabPage> Pages { get; }

    // The largest page and the tabs and frame around it, and room for every tab; the tabs are measured once
    // the control has a window.
    internal override SystemDrawing.Size Measure()
    {
      var tabs = (WinForms.TabControl)m_native;
      GC.KeepAlive(tabs.Handle);
      var frame = tabs.Size - tabs.DisplayRectangle.Size;
      var tab_strip = new SystemDrawing.Size(Enumerable.Range(0, tabs.TabCount).Max(i => tabs.GetTabRect(i).Right) + frame.Width, 0);
      return Max(Pages.Select(p => p.PreferredSize).Aggregate(Max) + frame, tab_strip);
    }

    internal override void Arrange(SystemDrawing.Rectangle bounds)
    {
      base.Arrange(bounds);
      foreach (var page in Pages)
        page.Arrange(m_native.DisplayRectangle);
    }
  }

  public class TableCell
  {
    public TableCell(Control control)
    {
      Control = control;
    }

    public Control Control { get; }

    public static implicit operator TableCell(Control control)
    {
      return new TableCell(control);
    }
  }

  public class TableRow
  {
    public TableRow(params TableCell[] cells)
    {
      Cells = new Collection<TableCell>(cells.ToList());
    }

    public Collection<TableCell> Cells { get; }

    public static implicit operator TableRow(Control control)
    {
      return new TableRow(control);
    }
  }

  public class TableLayout : Control
  {
    public TableLayout(params TableRow[] rows)
      : base(new WinForms.Panel())
    {
      Rows = new ItemCollection<TableRow>(AddRow);
      foreach (var row in rows)
        Rows.Add(row);
    }

    public ItemCollection<TableRow> Rows { get; }

    // Room between cells.
    public Size Spacing { get; set; }

    public Padding Padding { get; set; }

    void AddRow(TableRow row)
    {
      foreach (var cell in row?.Cells ?? Enumerable.Empty<TableCell>())
      {
        if (cell?.Control != null)
          m_native.Controls.Add(cell.Control.m_native);
      }
    }

    int ColumnCount => Rows.Select(r => r?.Cells.Count ?? 0).Concat(new[] { 1 }).Max();

    bool HasCell(int row, int column) => Rows[row] != null && column < Rows[row].Cells.Count;

    Control Cell(int row, int column) => HasCell(row, column) ? Rows[row].Cells[column]?.Control : null;

    // Each column as wide as its widest cell, each row as high as its highest.
    void MeasureCells(out int[] widths, out int[] heights)
    {
      widths = new int[ColumnCount];
      heights = new int[Rows.Count];
      for (int row = 0; row < heights.Length; row++)
      {
        for (int column = 0; column < widths.Length; column++)
        {
          var size = Cell(row, column)?.PreferredSize ?? SystemDrawing.Size.Empty;
          widths[column] = Math.Max(widths[column], size.Width);
          heights[row] = Math.Max(heights[row], size.Height);
        }
      }
    }

    // The cells' sizes with the spacing between them and the padding around them.
    static int Total(int[] sizes, int spacing, int padding)
    {
      return sizes.Sum() + spacing * Math.Max(0, sizes.Length - 1) + padding;
    }

    internal override SystemDrawing.Size Measure()
    {
      MeasureCells(out var widths, out var heights);
      return new SystemDrawing.Size(Total(widths, Spacing.Width, Padding.Left + Padding.Right), Total(heights, Spacing.Height, Padding.Top + Padding.Bottom));
    }

    internal override void Arrange(SystemDrawing.Rectangle bounds)
    {
      base.Arrange(bounds);
      MeasureCells(out var widths, out var heights);
      Share(widths, bounds.Width - Total(widths, Spacing.Width, Padding.Left + Padding.Right), column => Enumerable.Range(0, Rows.Count).Any(row => HasCell(row, column) && Cell(row, column) == null));
      Share(heights, bounds.Height - Total(heights, Spacing.Height, Padding.Top + Padding.Bottom), row => Rows[row] == null);
      int y = Padding.Top;
      for (int row = 0; row < heights.Length; row++)
      {
        int x = Padding.Left;
        for (int column = 0; column < widths.Length; column++)
        {
          Cell(row, column)?.Arrange(new SystemDrawing.Rectangle(x, y, widths[column], heights[row]));
          x += widths[column] + Spacing.Width;
        }
        y += heights[row] + Spacing.Height;
      }
    }

    // Shares the spare room among the columns or rows that scale: those with a null cell, else the last one.
    static void Share(int[] sizes, int spare, Func<int, bool> scales)
    {
      var scaling = Enumerable.Range(0, sizes.Length).Where(scales).DefaultIfEmpty(sizes.Length - 1).ToList();
      foreach (var i in scaling)
      {
        if (spare > 0 && i >= 0)
          sizes[i] += spare / scaling.Count;
      }
    }
  }
}
