using System.Collections.Generic;
using System.Text;

namespace Lannetra.Components.ElsterUtilities
{
  /// <summary>
  /// Splits a whole command line (program first) into flags: "/name:value", "/name=value" or
  /// "/name value" ('-' works like '/'); double quotes group text with spaces.
  /// </summary>
  public class CommandLineParser
  {
    public CommandLineParser(string commandLine)
    {
      var flags = new List<CommandLineFlag>();
      var tokens = Tokenize(commandLine ?? string.Empty);
      // The first token is the program itself.
      for (var i = 1; i < tokens.Count; i++)
      {
        string option, argument;
        if (!IsFlag(tokens[i], out option, out argument))
        {
          continue;
        }

        string next, nextArgument;
        if (argument == null && i + 1 < tokens.Count && !IsFlag(tokens[i + 1], out next, out nextArgument))
        {
          argument = tokens[++i];
        }

        flags.Add(new CommandLineFlag(option, argument ?? string.Empty));
      }

      Flags = flags;
    }

    public IEnumerable<CommandLineFlag> Flags { get; }

    private static bool IsFlag(string token, out string option, out string argument)
    {
      option = argument = null;
      if (token.Length < 2 || (token[0] != '/' && token[0] != '-'))
      {
        return false;
      }

      var end = 1;
      while (end < token.Length && char.IsLetterOrDigit(token[end]))
      {
        end++;
      }

      // "/tmp/data" is a path, not a flag: a name ends at ':', '=' or the token's end.
      if (end == 1 || (end < token.Length && token[end] != ':' && token[end] != '='))
      {
        return false;
      }

      option = token.Substring(1, end - 1);
      argument = end < token.Length ? token.Substring(end + 1) : null;
      return true;
    }

    private static List<string> Tokenize(string commandLine)
    {
      var tokens = new List<string>();
      var current = new StringBuilder();
      var inQuotes = false;
      var inToken = false;
      foreach (var c in commandLine)
      {
        if (c == '"')
        {
          inQuotes = !inQuotes;
          inToken = true;
        }
        else if (char.IsWhiteSpace(c) && !inQuotes)
        {
          if (inToken)
          {
            tokens.Add(current.ToString());
            current.Clear();
            inToken = false;
          }
        }
        else
        {
          current.Append(c);
          inToken = true;
        }
      }

      if (inToken)
      {
        tokens.Add(current.ToString());
      }

      return tokens;
    }
  }

  /// <summary>One flag of a command line: its name without '/' and its value ("" if none).</summary>
  public class CommandLineFlag
  {
    public CommandLineFlag(string option, string argument)
    {
      Option = option;
      Argument = argument;
    }

    public string Option { get; }

    public string Argument { get; }
  }
}
