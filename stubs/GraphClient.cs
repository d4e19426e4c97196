/*
 * Stand-in for the content-search service's GraphQL endpoint that the core client's IGraphClient
 * talks to, which cannot be had here. JsonFileGraphClient answers a query from documents kept in a
 * JSON file (or string): an object whose property names are graph object names, each holding an
 * array of documents. It parses the query with GraphQL-Parser, filters the root object's documents
 * by the where and locale arguments, sorts them by orderBy (file order otherwise), pages them with
 * skip, limit and cursor, and returns whole documents as items together with total, cursor, facet
 * counts and autocomplete suggestions when those are selected. There is no ranking or scoring:
 * every answer is computed from the documents. A query it cannot parse, or a root object the file
 * does not hold, gets a GraphQL errors reply, as a server would send.
 */
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;
using Microsoft.Extensions.Logging;

namespace Dalnonix.Graph.Core.Client
{
    public class JsonFileGraphClient : IGraphClient
    {
        private const int DefaultLimit = 20;
        private const int DefaultAutocompleteLimit = 10;

        // Keys the service uses for scoring and query expansion; they do not filter, so they are skipped.
        private static readonly HashSet<string> IgnoredKeys =
            ["boost", "synonyms", "fuzzy", "decay", "factor", "highlight"];

        private readonly JsonElement _store;
        private readonly ILogger? _logger;

        /// <summary>Reads the documents from the JSON file at <paramref name="path"/>.</summary>
        public JsonFileGraphClient(string path, ILogger? logger = null)
            : this(JsonDocument.Parse(File.ReadAllText(path)).RootElement, logger)
        {
        }

        private JsonFileGraphClient(JsonElement store, ILogger? logger)
        {
            if (store.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("The documents must be a JSON object keyed by graph object name.");
            }

            _store = store;
            _logger = logger;
        }

        /// <summary>Takes the documents from a JSON string instead of a file.</summary>
        public static JsonFileGraphClient FromJson(string json, ILogger? logger = null) =>
            new(JsonDocument.Parse(json).RootElement, logger);

        /// <summary>
        /// The variables argument is never read, and a $variable written in the query makes the
        /// reply an errors object; a GraphQL server takes the values sent as variables and uses
        /// them wherever the query names them.
        /// </summary>
        public Task<T> QueryAsync<T>(string query, object variables, IDictionary<string, string>? headers, bool cache,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.LogInformation("GraphQL request, headers: {Headers}\n{Query}",
                string.Join(", ", (headers ?? new Dictionary<string, string>()).Select(h => $"{h.Key}: {h.Value}")), query);

            byte[] reply;
            try
            {
                reply = Answer(query);
            }
            catch (Exception ex) when (ex is QueryException or GraphQLParserException)
            {
                _logger?.LogWarning("GraphQL request failed: {Message}", ex.Message);
                reply = Write(w =>
                {
                    w.WriteStartObject();
                    w.WriteStartArray("errors");
                    w.WriteStartObject();
                    w.WriteString("message", ex.Message);
                    w.WriteEndObject();
                    w.WriteEndArray();
                    w.WriteEndObject();
                });
            }

            return Task.FromResult(JsonSerializer.Deserialize<T>(reply)!);
        }

        private byte[] Answer(string query)
        {
            // Only the first operation in the document is answered, and any others are ignored.
            // Under the GraphQL specification, a document with several operations needs an
            // operation name to choose one, and a request without that name is rejected.
            var operation = Parser.Parse(query).Definitions.OfType<GraphQLOperationDefinition>().FirstOrDefault()
                ?? throw new QueryException("The document holds no operation.");

            // Resolve every root field before writing, so an unknown one fails the whole reply.
            var roots = operation.SelectionSet.Selections.OfType<GraphQLField>().Select(field =>
                _store.TryGetProperty(field.Name.StringValue, out var documents) && documents.ValueKind == JsonValueKind.Array
                    ? (field, documents)
                    : throw new QueryException($"Cannot query field \"{field.Name.StringValue}\" on type \"Query\".")).ToList();

            return Write(w =>
            {
                w.WriteStartObject();
                w.WriteStartObject("data");
                foreach (var (field, documents) in roots)
                {
                    w.WritePropertyName(OutputName(field));
                    WriteRoot(w, field, documents);
                }

                w.WriteEndObject();
                w.WriteEndObject();
            });
        }

        private static void WriteRoot(Utf8JsonWriter w, GraphQLField root, JsonElement documents)
        {
            var args = Arguments(root);
            // Only plain fields are taken here and in every other selection set, so fragment
            // spreads and inline fragments add nothing to the reply. A GraphQL server expands them
            // into the fields they select.
            var selections = root.SelectionSet?.Selections.OfType<GraphQLField>().ToList() ?? [];

            var matched = documents.EnumerateArray()
                .Where(d => InLocale(d, args) && (!args.TryGetValue("where", out var where) || Matches([d], where)))
                .ToList();

            // Facet filters narrow the items and the other facets, but not the facet's own counts.
            var facetSelection = selections.FirstOrDefault(f => f.Name.StringValue == "facets")?.SelectionSet;
            var facetFilters = new List<(string[] Path, JsonElement Values)>();
            if (facetSelection is not null)
            {
                CollectFacetFilters(facetSelection, [], facetFilters);
            }

            var hits = matched.Where(d => facetFilters.All(f => HasAnyValue(d, f.Path, f.Values))).ToList();

            if (args.TryGetValue("orderBy", out var orderBy) && orderBy.ValueKind == JsonValueKind.Object)
            {
                var keys = new List<(string[] Path, bool Descending)>();
                CollectOrderKeys(orderBy, [], keys);
                hits = hits.OrderBy(d => d, Comparer<JsonElement>.Create((a, b) => CompareDocuments(a, b, keys))).ToList();
            }

            var offset = args.TryGetValue("cursor", out var cursor) && cursor.ValueKind == JsonValueKind.String
                ? DecodeCursor(cursor.GetString()!)
                : args.TryGetValue("skip", out var skip) && skip.ValueKind == JsonValueKind.Number ? skip.GetInt32() : 0;
            var limit = args.TryGetValue("limit", out var limitArg) && limitArg.ValueKind == JsonValueKind.Number
                ? limitArg.GetInt32()
                : DefaultLimit;
            var page = hits.Skip(offset).Take(limit).ToList();

            w.WriteStartObject();
            // A selected field other than the five handled below is left out of the reply without
            // any error. A GraphQL server instead either resolves the field or rejects the query
            // when it validates it against the schema.
            foreach (var field in selections)
            {
                switch (field.Name.StringValue)
                {
                    case "items":
                        w.WriteStartArray(OutputName(field));
                        page.ForEach(d => d.WriteTo(w));
                        w.WriteEndArray();
                        break;
                    case "total":
                        w.WriteNumber(OutputName(field), hits.Count);
                        break;
                    case "cursor":
                        // An empty cursor tells the caller that no page follows.
                        var hasMore = page.Count > 0 && offset + page.Count < hits.Count;
                        w.WriteString(OutputName(field), hasMore ? EncodeCursor(offset + page.Count) : "");
                        break;
                    case "facets" when field.SelectionSet is not null:
                        w.WritePropertyName(OutputName(field));
                        WriteFacets(w, field.SelectionSet, [], matched, facetFilters);
                        break;
                    case "autocomplete" when field.SelectionSet is not null:
                        w.WritePropertyName(OutputName(field));
                        WriteAutocomplete(w, field.SelectionSet, [], hits);
                        break;
                }
            }

            w.WriteEndObject();
        }

        // ---- where ----

        /// <summary>
        /// True when the values at the current path meet every key of <paramref name="condition"/>:
        /// a combinator, an operator, an ignored scoring key, or a nested field name.
        /// </summary>
        private static bool Matches(IReadOnlyList<JsonElement> values, JsonElement condition)
        {
            if (condition.ValueKind != JsonValueKind.Object)
            {
                throw new QueryException($"Expected an object as condition, got {condition.GetRawText()}.");
            }

            foreach (var property in condition.EnumerateObject())
            {
                var arg = property.Value;
                var ok = property.Name switch
                {
                    "_and" => AsList(arg).All(c => Matches(values, c)),
                    "_or" => AsList(arg).Any(c => Matches(values, c)),
                    "_not" => !AsList(arg).Any(c => Matches(values, c)),
                    "_fulltext" => Matches(values.SelectMany(AllStrings).ToList(), arg),
                    "eq" => values.Any(v => AreEqual(v, arg)),
                    "notEq" => !values.Any(v => AreEqual(v, arg)),
                    "in" => values.Any(v => AsList(arg).Any(a => AreEqual(v, a))),
                    "notIn" => !values.Any(v => AsList(arg).Any(a => AreEqual(v, a))),
                    "gt" => values.Any(v => Compare(v, arg) > 0),
                    "gte" => values.Any(v => Compare(v, arg) >= 0),
                    "lt" => values.Any(v => Compare(v, arg) < 0),
                    "lte" => values.Any(v => Compare(v, arg) <= 0),
                    "exist" => values.Any(v => v.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined))
                        == (arg.ValueKind == JsonValueKind.True),
                    "contains" => AnyText(values, t => t.Contains(Text(arg), StringComparison.OrdinalIgnoreCase)),
                    "startsWith" => AnyText(values, t => t.StartsWith(Text(arg), StringComparison.OrdinalIgnoreCase)),
                    "endsWith" => AnyText(values, t => t.EndsWith(Text(arg), StringComparison.OrdinalIgnoreCase)),
                    "like" => AnyText(values, t => Like(Text(arg)).IsMatch(t)),
                    "match" => AnyText(values, t => Words(t).Intersect(Words(Text(arg))).Any()),
                    "phrase" => AnyText(values, t => $" {string.Join(' ', Words(t))} ".Contains($" {string.Join(' ', Words(Text(arg)))} ")),
                    var key when IgnoredKeys.Contains(key) => true,
                    var key when arg.ValueKind == JsonValueKind.Object => Matches(Children(values, key), arg),
                    var key => throw new QueryException($"Unknown filter operator \"{key}\"."),
                };

                if (!ok)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool InLocale(JsonElement document, Dictionary<string, JsonElement> args)
        {
            if (!args.TryGetValue("locale", out var locale))
            {
                return true;
            }

            var wanted = AsList(locale).Select(l => NormalizeLocale(Text(l))).ToList();
            return wanted.Count == 0 || wanted.Contains("all") || ValuesAt(document, ["_metadata", "locale"])
                .Any(v => v.ValueKind == JsonValueKind.String && wanted.Contains(NormalizeLocale(v.GetString()!)));
        }

        private static string NormalizeLocale(string locale) => locale.Replace('-', '_').ToLowerInvariant();

        private static bool AnyText(IEnumerable<JsonElement> values, Func<string, bool> test) =>
            values.Any(v => v.ValueKind is JsonValueKind.String or JsonValueKind.Number && test(Text(v)));

        private static Regex Like(string pattern) =>
            new("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        private static IEnumerable<string> Words(string text) =>
            Regex.Matches(text, @"[\p{L}\p{N}]+").Select(m => m.Value.ToLowerInvariant());

        private static IEnumerable<JsonElement> AllStrings(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.String => [value],
            JsonValueKind.Array => value.EnumerateArray().SelectMany(AllStrings),
            JsonValueKind.Object => value.EnumerateObject().SelectMany(p => AllStrings(p.Value)),
            _ => [],
        };

        // ---- values and comparison ----

        /// <summary>
        /// The values of <paramref name="name"/> under each object in <paramref name="values"/>, with
        /// arrays flattened. A field found nowhere yields one undefined value, so that eq null,
        /// notEq and exist: false hold for it.
        /// </summary>
        private static List<JsonElement> Children(IEnumerable<JsonElement> values, string name)
        {
            var children = values
                .Where(v => v.ValueKind == JsonValueKind.Object && v.TryGetProperty(name, out _))
                .SelectMany(v => Flatten(v.GetProperty(name)))
                .ToList();
            return children.Count > 0 ? children : [default];
        }

        private static IEnumerable<JsonElement> Flatten(JsonElement value) =>
            value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().SelectMany(Flatten) : [value];

        private static List<JsonElement> ValuesAt(JsonElement document, IEnumerable<string> path) =>
            path.Aggregate(new List<JsonElement> { document }, Children);

        private static IEnumerable<JsonElement> AsList(JsonElement value) =>
            value.ValueKind == JsonValueKind.Array ? value.EnumerateArray() : [value];

        private static string Text(JsonElement value) => value.ValueKind switch
        {
            JsonValueKind.String => value.GetString()!,
            JsonValueKind.Number => value.GetRawText(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            _ => "",
        };

        private static bool AreEqual(JsonElement value, JsonElement expected) =>
            expected.ValueKind == JsonValueKind.Null
                ? value.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined
                : Compare(value, expected) == 0;

        /// <summary>
        /// Numbers compare as numbers (a number against a numeric string too), ISO dates as points
        /// in time, booleans and other strings ordinally; anything else is not comparable (null).
        /// </summary>
        private static int? Compare(JsonElement a, JsonElement b)
        {
            if ((a.ValueKind == JsonValueKind.Number || b.ValueKind == JsonValueKind.Number)
                && TryNumber(a, out var x) && TryNumber(b, out var y))
            {
                return x.CompareTo(y);
            }

            var bothStrings = a.ValueKind == JsonValueKind.String && b.ValueKind == JsonValueKind.String;
            if (bothStrings && TryDate(a.GetString()!, out var p) && TryDate(b.GetString()!, out var q))
            {
                return p.CompareTo(q);
            }

            var anyBoolean = a.ValueKind is JsonValueKind.True or JsonValueKind.False
                || b.ValueKind is JsonValueKind.True or JsonValueKind.False;
            var scalars = a.ValueKind is JsonValueKind.String or JsonValueKind.True or JsonValueKind.False
                && b.ValueKind is JsonValueKind.String or JsonValueKind.True or JsonValueKind.False;
            return bothStrings || (anyBoolean && scalars) ? Math.Sign(string.CompareOrdinal(Text(a), Text(b))) : null;
        }

        private static bool TryNumber(JsonElement value, out double number)
        {
            number = 0;
            return value.ValueKind == JsonValueKind.Number ? value.TryGetDouble(out number)
                : value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out number);
        }

        private static bool TryDate(string text, out DateTimeOffset date)
        {
            date = default;
            return Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}")
                && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
        }

        // ---- orderBy and paging ----

        private static void CollectOrderKeys(JsonElement orderBy, string[] path, List<(string[], bool)> keys)
        {
            foreach (var property in orderBy.EnumerateObject())
            {
                string[] fieldPath = [.. path, property.Name];
                if (property.Value.ValueKind == JsonValueKind.Object)
                {
                    CollectOrderKeys(property.Value, fieldPath, keys);
                }
                else if (property.Value.ValueKind == JsonValueKind.String && property.Value.GetString() is "ASC" or "DESC")
                {
                    keys.Add((fieldPath, property.Value.GetString() == "DESC"));
                }

                // Anything else (_ranking: RELEVANCE, _minimumScore: 0.5, ...) is about scoring and skipped.
            }
        }

        private static int CompareDocuments(JsonElement a, JsonElement b, List<(string[] Path, bool Descending)> keys)
        {
            foreach (var (path, descending) in keys)
            {
                var x = ValuesAt(a, path).FirstOrDefault(IsPresent);
                var y = ValuesAt(b, path).FirstOrDefault(IsPresent);

                // Documents without the field come last in either direction.
                var result = (IsPresent(x), IsPresent(y)) switch
                {
                    (false, false) => 0,
                    (false, true) => 1,
                    (true, false) => -1,
                    _ => (Compare(x, y) ?? x.ValueKind.CompareTo(y.ValueKind)) * (descending ? -1 : 1),
                };

                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        private static bool IsPresent(JsonElement value) =>
            value.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined);

        private static string EncodeCursor(int offset) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"offset:{offset.ToString(CultureInfo.InvariantCulture)}"));

        private static int DecodeCursor(string cursor)
        {
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(cursor));
                if (text.StartsWith("offset:", StringComparison.Ordinal)
                    && int.TryParse(text["offset:".Length..], NumberStyles.None, CultureInfo.InvariantCulture, out var offset))
                {
                    return offset;
                }
            }
            catch (FormatException)
            {
            }

            throw new QueryException($"Invalid cursor \"{cursor}\".");
        }

        // ---- facets ----

        /// <summary>
        /// A facet field is a leaf when it selects scalar fields (name, count); otherwise it groups
        /// the facets of a nested object.
        /// </summary>
        private static bool IsFacetLeaf(GraphQLField field) =>
            field.SelectionSet?.Selections.OfType<GraphQLField>().Any(f => f.SelectionSet is null) ?? true;

        private static void CollectFacetFilters(GraphQLSelectionSet set, string[] path, List<(string[], JsonElement)> filters)
        {
            foreach (var field in set.Selections.OfType<GraphQLField>())
            {
                string[] fieldPath = [.. path, field.Name.StringValue];
                if (!IsFacetLeaf(field))
                {
                    CollectFacetFilters(field.SelectionSet!, fieldPath, filters);
                }
                else if (Arguments(field).TryGetValue("filters", out var values) && AsList(values).Any())
                {
                    filters.Add((fieldPath, values));
                }
            }
        }

        private static bool HasAnyValue(JsonElement document, string[] path, JsonElement wanted) =>
            ValuesAt(document, path).Any(v => AsList(wanted).Any(w => AreEqual(v, w)));

        private static void WriteFacets(Utf8JsonWriter w, GraphQLSelectionSet set, string[] path, List<JsonElement> matched,
            List<(string[] Path, JsonElement Values)> filters)
        {
            w.WriteStartObject();
            foreach (var field in set.Selections.OfType<GraphQLField>())
            {
                string[] fieldPath = [.. path, field.Name.StringValue];
                w.WritePropertyName(OutputName(field));
                if (!IsFacetLeaf(field))
                {
                    WriteFacets(w, field.SelectionSet!, fieldPath, matched, filters);
                    continue;
                }

                var others = filters.Where(f => !f.Path.SequenceEqual(fieldPath)).ToList();
                var source = matched.Where(d => others.All(f => HasAnyValue(d, f.Path, f.Values))).ToList();
                var buckets = Buckets(source, fieldPath, Arguments(field));

                w.WriteStartArray();
                foreach (var (name, count) in buckets)
                {
                    w.WriteStartObject();
                    foreach (var sub in field.SelectionSet?.Selections.OfType<GraphQLField>() ?? [])
                    {
                        if (sub.Name.StringValue == "name")
                        {
                            w.WriteString(OutputName(sub), name);
                        }
                        else if (sub.Name.StringValue == "count")
                        {
                            w.WriteNumber(OutputName(sub), count);
                        }
                    }

                    w.WriteEndObject();
                }

                w.WriteEndArray();
            }

            w.WriteEndObject();
        }

        /// <summary>
        /// Counts documents per value of the field (a document counts once per distinct value), per
        /// range with ranges (from inclusive, to exclusive; every range listed, in the order given,
        /// named "from-to" with "*" for an open side), or per time bucket with unit/value. Value
        /// buckets sort by count (DESC) unless orderType is VALUE (ASC), and time buckets by time;
        /// orderBy sets the direction, ties go by name, and limit caps the list.
        /// </summary>
        private static List<(string Name, int Count)> Buckets(List<JsonElement> documents, string[] path,
            Dictionary<string, JsonElement> args)
        {
            var values = documents.Select(d => ValuesAt(d, path).Where(IsPresent).ToList()).ToList();
            List<(string Name, int Count)> buckets;

            if (args.TryGetValue("ranges", out var ranges) && ranges.ValueKind == JsonValueKind.Array)
            {
                buckets = ranges.EnumerateArray().Select(range =>
                {
                    var from = range.TryGetProperty("from", out var f) && f.ValueKind == JsonValueKind.Number ? f : default;
                    var to = range.TryGetProperty("to", out var t) && t.ValueKind == JsonValueKind.Number ? t : default;
                    var name = $"{(IsPresent(from) ? from.GetRawText() : "*")}-{(IsPresent(to) ? to.GetRawText() : "*")}";
                    var count = values.Count(vs => vs.Any(v => TryNumber(v, out _)
                        && (!IsPresent(from) || Compare(v, from) >= 0) && (!IsPresent(to) || Compare(v, to) < 0)));
                    return (name, count);
                }).ToList();
            }
            else
            {
                Func<JsonElement, string?> key = args.ContainsKey("unit") || args.ContainsKey("value")
                    ? v => TimeBucket(v, args)
                    : v => v.ValueKind is JsonValueKind.String or JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False
                        ? Text(v)
                        : null;
                buckets = values
                    .SelectMany(vs => vs.Select(key).OfType<string>().Distinct())
                    .GroupBy(name => name)
                    .Select(g => (g.Key, g.Count()))
                    .ToList();

                var byValue = (args.TryGetValue("orderType", out var orderType) && Text(orderType) == "VALUE")
                    || args.ContainsKey("unit") || args.ContainsKey("value");
                var descending = args.TryGetValue("orderBy", out var direction) ? Text(direction) == "DESC" : !byValue;
                Comparison<(string Name, int Count)> byName = (x, y) =>
                    double.TryParse(x.Name, NumberStyles.Float, CultureInfo.InvariantCulture, out var m)
                    && double.TryParse(y.Name, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
                        ? m.CompareTo(n)
                        : string.CompareOrdinal(x.Name, y.Name);
                buckets.Sort((x, y) =>
                {
                    var result = byValue ? byName(x, y) : x.Count.CompareTo(y.Count);
                    result = descending ? -result : result;
                    return result != 0 ? result : byName(x, y);
                });
            }

            return args.TryGetValue("limit", out var limit) && limit.ValueKind == JsonValueKind.Number
                ? buckets.Take(limit.GetInt32()).ToList()
                : buckets;
        }

        /// <summary>
        /// The start of the unit-sized (MINUTE, HOUR or DAY; DAY by default) interval of value
        /// units (1 by default) that holds the date, counted from the Unix epoch.
        /// </summary>
        private static string? TimeBucket(JsonElement value, Dictionary<string, JsonElement> args)
        {
            if (value.ValueKind != JsonValueKind.String || !TryDate(value.GetString()!, out var date))
            {
                return null;
            }

            var unit = args.TryGetValue("unit", out var u) ? Text(u) : "DAY";
            var size = (args.TryGetValue("value", out var n) && n.ValueKind == JsonValueKind.Number ? n.GetInt32() : 1) * unit switch
            {
                "MINUTE" => TimeSpan.TicksPerMinute,
                "HOUR" => TimeSpan.TicksPerHour,
                _ => TimeSpan.TicksPerDay,
            };
            var ticks = (date.UtcTicks - DateTime.UnixEpoch.Ticks) / size * size + DateTime.UnixEpoch.Ticks;
            return new DateTime(ticks, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        // ---- autocomplete ----

        /// <summary>
        /// For each field(value, limit): the distinct values (case-insensitively, first spelling kept,
        /// in document order) that start with value, case-insensitively. Nested selections nest.
        /// </summary>
        private static void WriteAutocomplete(Utf8JsonWriter w, GraphQLSelectionSet set, string[] path, List<JsonElement> hits)
        {
            w.WriteStartObject();
            foreach (var field in set.Selections.OfType<GraphQLField>())
            {
                string[] fieldPath = [.. path, field.Name.StringValue];
                w.WritePropertyName(OutputName(field));
                if (field.SelectionSet is not null)
                {
                    WriteAutocomplete(w, field.SelectionSet, fieldPath, hits);
                    continue;
                }

                var args = Arguments(field);
                var prefix = args.TryGetValue("value", out var value) ? Text(value) : "";
                var limit = args.TryGetValue("limit", out var l) && l.ValueKind == JsonValueKind.Number
                    ? l.GetInt32()
                    : DefaultAutocompleteLimit;
                w.WriteStartArray();
                foreach (var suggestion in hits
                    .SelectMany(d => ValuesAt(d, fieldPath))
                    .Where(v => v.ValueKind == JsonValueKind.String)
                    .Select(v => v.GetString()!)
                    .Where(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Take(limit))
                {
                    w.WriteStringValue(suggestion);
                }

                w.WriteEndArray();
            }

            w.WriteEndObject();
        }

        // ---- GraphQL and JSON plumbing ----

        private static string OutputName(GraphQLField field) => (field.Alias?.Name ?? field.Name).StringValue;

        /// <summary>
        /// The field's arguments as JSON: enum values become strings, and object fields keep their
        /// order and any repeated names.
        /// </summary>
        private static Dictionary<string, JsonElement> Arguments(GraphQLField field)
        {
            var arguments = new Dictionary<string, JsonElement>();
            foreach (var argument in field.Arguments?.Items ?? [])
            {
                using var document = JsonDocument.Parse(Write(w => WriteValue(w, argument.Value)));
                arguments[argument.Name.StringValue] = document.RootElement.Clone();
            }

            return arguments;
        }

        private static void WriteValue(Utf8JsonWriter w, GraphQLValue value)
        {
            switch (value)
            {
                case GraphQLObjectValue obj:
                    w.WriteStartObject();
                    foreach (var field in obj.Fields ?? [])
                    {
                        w.WritePropertyName(field.Name.StringValue);
                        WriteValue(w, field.Value);
                    }

                    w.WriteEndObject();
                    break;
                case GraphQLListValue list:
                    w.WriteStartArray();
                    foreach (var item in list.Values ?? [])
                    {
                        WriteValue(w, item);
                    }

                    w.WriteEndArray();
                    break;
                case GraphQLStringValue text:
                    w.WriteStringValue(text.Value.Span);
                    break;
                case GraphQLEnumValue enumValue:
                    w.WriteStringValue(enumValue.Name.StringValue);
                    break;
                case GraphQLIntValue number:
                    w.WriteRawValue(number.Value.Span);
                    break;
                case GraphQLFloatValue number:
                    w.WriteRawValue(number.Value.Span);
                    break;
                case GraphQLBooleanValue boolean:
                    w.WriteBooleanValue(boolean.BoolValue);
                    break;
                case GraphQLVariable variable:
                    throw new QueryException($"Variable \"${variable.Name.StringValue}\" is not supported.");
                default:
                    w.WriteNullValue();
                    break;
            }
        }

        private static byte[] Write(Action<Utf8JsonWriter> write)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                write(writer);
            }

            return stream.ToArray();
        }

        private sealed class QueryException(string message) : Exception(message);
    }
}
