using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// The metadata of one database: its schema and the SQL of its named selects and commands.
  /// The text is the schema, followed by sections headed "-- name: Owner.Name", where Owner is the
  /// class of the query entity or action and Name the select or command.
  /// </summary>
  public sealed class SqlCatalog
  {
    private const string NameMarker = "-- name:";
    private readonly Dictionary<string, string> _statements = new Dictionary<string, string>();

    public SqlCatalog(string text)
    {
      var sections = new Dictionary<string, StringBuilder>();
      var schema = new StringBuilder();
      var current = schema;
      using (var reader = new StringReader(text))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          if (line.StartsWith(NameMarker, StringComparison.Ordinal))
          {
            current = new StringBuilder();
            sections[line.Substring(NameMarker.Length).Trim()] = current;
            continue;
          }

          current.AppendLine(line);
        }
      }

      Schema = schema.ToString();
      foreach (var section in sections)
      {
        _statements[section.Key] = section.Value.ToString().Trim();
      }
    }

    /// <summary>The CREATE statements of the database.</summary>
    public string Schema { get; }

    public static SqlCatalog FromResource(Type typeInAssembly, string resourceName)
    {
      using (var stream = typeInAssembly.Assembly.GetManifestResourceStream(resourceName))
      {
        if (stream == null)
        {
          throw new InvalidOperationException($"Resource {resourceName} not found.");
        }

        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
          return new SqlCatalog(reader.ReadToEnd());
        }
      }
    }

    public string GetStatement(Type owner, string name)
    {
      string sql;
      if (!_statements.TryGetValue(owner.Name + "." + name, out sql))
      {
        throw new InvalidOperationException($"No SQL for {owner.Name}.{name}.");
      }

      return sql;
    }
  }
}
