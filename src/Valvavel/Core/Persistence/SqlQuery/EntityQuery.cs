/*
 * Collects equality terms for a WHERE clause and renders them with numbered parameters. AddCompare
 * stores each field name with its value, and ToSql builds the text while appending one named value
 * per term to the caller's list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvavel.Core.Persistence.SqlQuery
{
  public enum CompareOperator
  {
    Equal,
  }

  /// <summary>A filter over one entity's table: its terms are joined with AND.</summary>
  public sealed class EntityQuery
  {
    public WherePhrase WherePhrase { get; } = new WherePhrase();
  }

  public sealed class WherePhrase
  {
    public TermCollection Terms { get; } = new TermCollection();
  }

  public sealed class TermCollection
  {
    private readonly List<KeyValuePair<string, object>> _terms = new List<KeyValuePair<string, object>>();

    /// <summary>Adds the term field = value (Equal is the only operator).</summary>
    public void AddCompare(IFieldInfo field, CompareOperator compareOperator, object value)
    {
      _terms.Add(new KeyValuePair<string, object>(field.Name, value));
    }

    internal string ToSql(List<KeyValuePair<string, object>> values)
    {
      // With no terms the result is empty text and no values are added.
      if (_terms.Count == 0)
      {
        return string.Empty;
      }

      // Example: terms Name = "x" and Age = 3 give " WHERE [Name] = @p0 AND [Age] = @p1" and add
      // p0 and p1 to values; numbering restarts at p0 on each call. ToList runs the lazy Select
      // once, so each value is added only once.
      var conditions = _terms.Select((term, i) =>
      {
        values.Add(new KeyValuePair<string, object>("p" + i, term.Value));
        return $"[{term.Key}] = @p{i}";
      });
      return " WHERE " + string.Join(" AND ", conditions.ToList());
    }
  }
}
