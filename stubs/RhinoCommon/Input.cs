// Stand-in for Rhino's SDK (RhinoCommon): Rhino's command line, read from the console. The prompt is printed
// with its options as Name=Value; a typed Name=Value sets a list option, a toggle or an integer, a bare toggle name
// flips it, an empty line or the end of input ends the prompt, and a line holding Escape cancels it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Input
{
  public enum GetResult
  {
    Option,
    Nothing,
    Cancel
  }
}

namespace Rhino.Input.Custom
{
  public class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue)
    {
      CurrentValue = initialValue;
      OffValue = offValue;
      OnValue = onValue;
    }

    public bool CurrentValue { get; set; }
    internal string OffValue { get; }
    internal string OnValue { get; }
  }

  public class OptionInteger
  {
    public OptionInteger(int initialValue, int lowerLimit, int upperLimit)
    {
      CurrentValue = initialValue;
      LowerLimit = lowerLimit;
      UpperLimit = upperLimit;
    }

    public OptionInteger(int initialValue, bool setLowerLimit, int limit)
      : this(initialValue, setLowerLimit ? limit : int.MinValue, setLowerLimit ? int.MaxValue : limit)
    {
    }

    public int CurrentValue { get; set; }
    internal int LowerLimit { get; }
    internal int UpperLimit { get; }
  }

  public class CommandLineOption
  {
    internal string Name;
    internal string[] ListValues;
    internal OptionToggle Toggle;
    internal OptionInteger Integer;

    public int Index { get; internal set; }
    public int CurrentListOptionIndex { get; internal set; }

    internal string Value =>
      ListValues != null ? ListValues[CurrentListOptionIndex]
      : Toggle != null ? (Toggle.CurrentValue ? Toggle.OnValue : Toggle.OffValue)
      : Integer.CurrentValue.ToString(CultureInfo.InvariantCulture);

    // Takes what was typed after "Name=" (null for a bare name); returns what is wrong with it, or null.
    internal string Set(string typed)
    {
      // A bare name only flips a toggle. For a list or integer option it arrives as null, matches
      // no list value and fails to parse, so the message is printed. Rhino would instead ask for
      // the value.
      if (Toggle != null && typed == null)
        Toggle.CurrentValue = !Toggle.CurrentValue;
      else if (Toggle != null && string.Equals(typed, Toggle.OnValue, StringComparison.OrdinalIgnoreCase))
        Toggle.CurrentValue = true;
      else if (Toggle != null && string.Equals(typed, Toggle.OffValue, StringComparison.OrdinalIgnoreCase))
        Toggle.CurrentValue = false;
      else if (Toggle != null)
        return Name + " is " + Toggle.OffValue + " or " + Toggle.OnValue;
      else if (ListValues != null)
      {
        int index = Array.FindIndex(ListValues, v => string.Equals(v, typed, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
          return Name + " is one of " + string.Join(", ", ListValues);
        CurrentListOptionIndex = index;
      }
      else if (!int.TryParse(typed, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) || value < Integer.LowerLimit || value > Integer.UpperLimit)
        return Name + " is a whole number from " + Integer.LowerLimit + (Integer.UpperLimit == int.MaxValue ? " up" : " to " + Integer.UpperLimit);
      else
        Integer.CurrentValue = value;
      return null;
    }
  }

  public class GetOption
  {
    string m_prompt;
    bool m_accept_nothing;
    readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
    CommandLineOption m_option;

    public void SetCommandPrompt(string prompt)
    {
      m_prompt = prompt;
    }

    public void AcceptNothing(bool enable)
    {
      m_accept_nothing = enable;
    }

    public void ClearCommandOptions()
    {
      m_options.Clear();
    }

    int AddOption(CommandLineOption option)
    {
      m_options.Add(option);
      option.Index = m_options.Count;
      return option.Index;
    }

    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex)
    {
      return AddOption(new CommandLineOption { Name = englishOptionName, ListValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });
    }

    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue)
    {
      return AddOption(new CommandLineOption { Name = englishName, Toggle = toggleValue });
    }

    public int AddOptionInteger(string englishName, ref OptionInteger intValue)
    {
      return AddOption(new CommandLineOption { Name = englishName, Integer = intValue });
    }

    public GetResult Get()
    {
      while (true)
      {
        Console.WriteLine(m_prompt + " ( " + string.Join(" ", m_options.Select(o => o.Name + "=" + o.Value)) + " ):");
        var line = Console.ReadLine();
        // The end of input counts as Nothing even when AcceptNothing is off, so a script that runs
        // out of lines ends the prompt instead of waiting.
        if (line == null || (line.Trim().Length == 0 && m_accept_nothing))
          return GetResult.Nothing;
        if (line.Trim() == "\u001b")
          return GetResult.Cancel;
        var typed = line.Split(new[] { '=' }, 2);
        // Only a whole option name matches here, in any case. Rhino's command line also takes a
        // shortened name.
        var option = m_options.FirstOrDefault(o => string.Equals(o.Name, typed[0].Trim(), StringComparison.OrdinalIgnoreCase));
        var error = option == null ? "Unknown option: " + line.Trim() : option.Set(typed.Length > 1 ? typed[1].Trim() : null);
        if (error == null)
        {
          m_option = option;
          return GetResult.Option;
        }
        Console.WriteLine(error);
      }
    }

    public CommandLineOption Option()
    {
      return m_option;
    }
  }
}
