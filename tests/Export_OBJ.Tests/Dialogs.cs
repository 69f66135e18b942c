using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Export_OBJ.Tests
{
  // Handles the dialogs that open while it is in use as a person would, from inside their modal loop: each
  // expected dialog, by title, gets its action in turn; any other dialog is closed and fails the test.
  sealed class Dialogs : IDisposable
  {
    readonly Queue<Tuple<string, Action<Form>>> m_expected = new Queue<Tuple<string, Action<Form>>>();
    readonly HashSet<Form> m_seen = new HashSet<Form>();
    readonly List<string> m_failures = new List<string>();

    public Dialogs()
    {
      // Idle fires inside a modal dialog's message loop, so the actions run while ShowDialog is
      // blocking the test.
      Application.Idle += OnIdle;
    }

    public Dialogs Expect(string title, Action<Form> action)
    {
      m_expected.Enqueue(Tuple.Create(title, action));
      return this;
    }

    void OnIdle(object sender, EventArgs e)
    {
      // Idle fires repeatedly while a form stays open; m_seen keeps each form from being handled
      // twice.
      var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && !m_seen.Contains(f));
      if (form == null)
        return;
      m_seen.Add(form);
      try
      {
        // Titles must open in the order they were expected.
        if (m_expected.Count == 0 || m_expected.Peek().Item1 != form.Text)
          throw new InvalidOperationException("unexpected dialog: " + form.Text);
        m_expected.Dequeue().Item2(form);
      }
      catch (Exception x)
      {
        m_failures.Add(x.ToString());
        // Closing lets ShowDialog return so the test does not hang; the failure is reported on
        // Dispose.
        form.Close();
      }
    }

    public void Dispose()
    {
      // Unhooked before asserting, so a failed test leaves no handler behind for later tests.
      Application.Idle -= OnIdle;
      Assert.True(m_failures.Count == 0, string.Join("\n", m_failures));
      Assert.True(m_expected.Count == 0, "dialog that did not open: " + m_expected.FirstOrDefault()?.Item1);
    }

    // The control of a dialog with this type and text.
    public static T Find<T>(Control parent, string text) where T : Control
    {
      // Throws unless exactly one control matches, so texts must be unique in the dialog.
      return All(parent).OfType<T>().Single(c => c.Text == text);
    }

    public static IEnumerable<Control> All(Control parent)
    {
      return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    public static void Press(Control parent, string text)
    {
      Find<Button>(parent, text).PerformClick();
    }

    public static void Choose(Control parent, string text)
    {
      Find<RadioButton>(parent, text).Checked = true;
    }
  }
}
