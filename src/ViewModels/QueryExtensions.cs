using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Grid helpers over any query: the filters of a filters&lt;T&gt; set, a "field dir" sort
    /// expression, and a DataTables page.
    /// </summary>
    public static class QueryExtensions
    {
        /// <summary>
        /// Turns each FilterItem into a test on the member named by its field. Items of type "or"
        /// are joined with OR, the others with AND, and the two groups with AND. Items on an unknown
        /// member are skipped and named in filterMessage.
        /// </summary>
        public static IQueryable<T> ApplyQueryFilters<T>(this IQueryable<T> query, filters<string> filters, out string filterMessage)
        {
            filterMessage = "Data has been filtered";
            if (filters?.filters == null || filters.filters.Count == 0) return query;

            var x = Expression.Parameter(typeof(T), "x");
            Expression and = null, or = null;
            var unknown = new List<string>();
            foreach (var item in filters.filters)
            {
                var prop = Member(typeof(T), item.field);
                if (prop == null)
                {
                    unknown.Add(item.field);
                    continue;
                }
                var test = Test(Expression.Property(x, prop), item.@operator, item.value);
                if (item.type == "or") or = or == null ? test : Expression.OrElse(or, test);
                else and = and == null ? test : Expression.AndAlso(and, test);
            }
            if (unknown.Count > 0) filterMessage = "Unknown filter field: " + string.Join(", ", unknown);

            var body = and == null ? or : or == null ? and : Expression.AndAlso(and, or);
            return body == null ? query : query.Where(Expression.Lambda<Func<T, bool>>(body, x));
        }

        /// <summary>
        /// Sorts by a comma-separated list of "field [asc|desc]". The placeholder "@0", or an empty
        /// expression, leaves the query in its own order; unknown fields are skipped.
        /// </summary>
        public static IQueryable<T> OrderUsingSortExpression<T>(this IQueryable<T> query, string sortExpression)
        {
            if (string.IsNullOrWhiteSpace(sortExpression) || sortExpression.Trim() == "@0") return query;

            var first = true;
            foreach (var part in sortExpression.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var words = part.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var prop = words.Length > 0 ? Member(typeof(T), words[0]) : null;
                if (prop == null) continue;
                var desc = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                query = OrderBy(query, prop, desc, first);
                first = false;
            }
            return query;
        }

        /// <summary>
        /// A DataTables page: the text search over every member, the sort column ("asc" ascends,
        /// anything else descends), then start/length unless getAllData is true.
        /// </summary>
        public static object ToDataTable<T>(this IQueryable<T> query, DataTablePagingViewModel request)
        {
            var recordsTotal = query.Count();
            var search = request.searchValue;
            if (!string.IsNullOrWhiteSpace(search) && search != "null")
            {
                var x = Expression.Parameter(typeof(T), "x");
                Expression any = null;
                foreach (var prop in typeof(T).GetProperties().Where(p => p.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute>() == null))
                {
                    var test = Text(Expression.Property(x, prop), "Contains", search);
                    any = any == null ? test : Expression.OrElse(any, test);
                }
                if (any != null) query = query.Where(Expression.Lambda<Func<T, bool>>(any, x));
            }

            var sort = Member(typeof(T), request.sortColumn);
            if (sort != null) query = OrderBy(query, sort, request.sortDirection != "asc", true);

            var recordsFiltered = query.Count();
            if (request.getAllData != true) query = query.Skip(request.start).Take(request.length);

            return new
            {
                draw = request.draw,
                recordsTotal,
                recordsFiltered,
                data = query.ToList()
            };
        }

        static PropertyInfo Member(Type type, string name) =>
            string.IsNullOrEmpty(name) ? null : type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

        static IQueryable<T> OrderBy<T>(IQueryable<T> query, PropertyInfo prop, bool desc, bool first)
        {
            var x = Expression.Parameter(typeof(T), "x");
            var method = (first ? "OrderBy" : "ThenBy") + (desc ? "Descending" : "");
            var call = Expression.Call(typeof(Queryable), method, new[] { typeof(T), prop.PropertyType },
                query.Expression, Expression.Quote(Expression.Lambda(Expression.Property(x, prop), x)));
            return query.Provider.CreateQuery<T>(call);
        }

        /// <summary>
        /// One filter test: contains, startswith and endswith compare lower-cased text; eq, neq,
        /// gt, gte, lt and lte compare the value converted to the member's type.
        /// </summary>
        static Expression Test(MemberExpression member, string op, string value)
        {
            op = op?.ToLower();
            if (op == "contains" || op == "startswith" || op == "endswith")
                return Text(member, op == "contains" ? "Contains" : op == "startswith" ? "StartsWith" : "EndsWith", value ?? "");

            var type = member.Type;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var constant = Expression.Constant(value == null ? null : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture), type);
            return op switch
            {
                "neq" => Expression.NotEqual(member, constant),
                "gt" => Expression.GreaterThan(member, constant),
                "gte" => Expression.GreaterThanOrEqual(member, constant),
                "lt" => Expression.LessThan(member, constant),
                "lte" => Expression.LessThanOrEqual(member, constant),
                _ => Expression.Equal(member, constant)
            };
        }

        /// <summary>The member's lower-cased text (never null) tested with a string method.</summary>
        static Expression Text(MemberExpression member, string method, string value)
        {
            var type = member.Type;
            Expression text = type == typeof(string) ? member : Expression.Call(member, "ToString", Type.EmptyTypes);
            Expression test = Expression.Call(Expression.Call(text, "ToLower", Type.EmptyTypes), method, Type.EmptyTypes, Expression.Constant(value.ToLower()));
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null
                ? test
                : Expression.AndAlso(Expression.NotEqual(member, Expression.Constant(null, type)), test);
        }
    }
}
