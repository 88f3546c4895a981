// Stand-in for DevExtreme.AspNet.Data, which NuGet here does not serve: a data grid's filter,
// sort and skip/take applied in memory.
using System.Collections;
using static System.StringComparison;

namespace DevExtreme.AspNet.Data
{
    public class SortingInfo
    {
        public string Selector { get; set; }
        public bool Desc { get; set; }
    }

    public class DataSourceLoadOptionsBase
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public SortingInfo[] Sort { get; set; }
        public IList Filter { get; set; }
    }

    public class LoadResult
    {
        public IEnumerable data { get; set; }
        public int totalCount { get; set; }
    }

    public static class DataSourceLoader
    {
        public static LoadResult Load<T>(IEnumerable<T> source, DataSourceLoadOptionsBase options)
        {
            options ??= new();
            var rows = source.Where(row => options.Filter == null || Matches(row, options.Filter));
            foreach (var sort in options.Sort ?? [])
            {
                Func<T, object> key = row => ValueOf(row, sort.Selector);
                rows = rows is IOrderedEnumerable<T> sorted
                    ? sort.Desc ? sorted.ThenByDescending(key) : sorted.ThenBy(key)
                    : sort.Desc ? rows.OrderByDescending(key) : rows.OrderBy(key);
            }
            var list = rows.ToList();
            var page = list.Skip(options.Skip);
            // totalCount is always the filtered count here, whereas DevExtreme leaves it at -1
            // unless RequireTotalCount is set.
            return new LoadResult { data = (options.Take > 0 ? page.Take(options.Take) : page).ToList(), totalCount = list.Count };
        }

        private static object ValueOf(object row, string selector) => row.GetType().GetProperty(selector)?.GetValue(row);

        private static bool Matches(object row, IList filter)
        {
            // [selector, operation, value], or such criteria joined by "and" / "or".
            if (filter[0] is IList first)
            {
                var result = Matches(row, first);
                for (var i = 1; i + 1 < filter.Count; i += 2)
                {
                    var next = Matches(row, (IList)filter[i + 1]);
                    result = filter[i].ToString() == "or" ? result || next : result && next;
                }
                return result;
            }
            var value = ValueOf(row, filter[0].ToString())?.ToString() ?? "";
            var target = filter[2]?.ToString() ?? "";
            // Only these five operations work in this stub; others such as "<" and "notcontains",
            // which DevExtreme supports, throw here.
            return filter[1].ToString() switch
            {
                "=" => value.Equals(target, OrdinalIgnoreCase),
                "<>" => !value.Equals(target, OrdinalIgnoreCase),
                "contains" => value.Contains(target, OrdinalIgnoreCase),
                "startswith" => value.StartsWith(target, OrdinalIgnoreCase),
                "endswith" => value.EndsWith(target, OrdinalIgnoreCase),
                var operation => throw new NotSupportedException($"Filter operation {operation}")
            };
        }
    }
}
