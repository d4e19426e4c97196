/*
 * Turns each registered computed-field expression into a descriptor. The called method's name
 * becomes the field name. The return type is unwrapped from Task and Nullable. Concrete class
 * return types that are neither content nor listed scalar types have their public properties
 * recorded as sub-fields with indexing types. ParseAll builds the list once under a lock and
 * caches it for the whole process.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using EPiServer.DataAbstraction;
using EPiServer.DataAnnotations;
using EPiServer.Core;
using Dalnonix.Graph.Core.Configuration;
using Dalnonix.Graph.Core.Models;

namespace Dalnonix.Graph.Cms.Query.Configuration;

// The parsed result is cached process-wide after the first call.
internal static class ConventionFieldParser
{
    private static readonly Lock Lock = new();
    private static IReadOnlyList<ParsedComputedField>? _cached;

    /// <summary>
    /// The unlocked read serves the common path. The second check inside the lock stops two threads
    /// that both missed from parsing twice. After the first call the provider argument is ignored
    /// until ResetCache clears the cache.
    /// </summary>
    public static IReadOnlyList<ParsedComputedField> ParseAll(IGraphConventionsProvider provider)
    {
        if (_cached is not null)
        {
            return _cached;
        }

        using (Lock.EnterScope())
        {
            if (_cached is not null)
            {
                return _cached;
            }

            var result = new List<ParsedComputedField>();

            foreach (var (sourceType, definitions) in provider.ComputedFields)
            {
                foreach (var definition in definitions)
                {
                    var parsed = ParseRegistration(definition, sourceType);
                    // Registrations whose body is not a method call are dropped silently.
                    if (parsed is not null)
                    {
                        result.Add(parsed);
                    }
                }
            }

            _cached = result;
            return result;
        }
    }

    internal static void ResetCache()
    {
        _cached = null;
    }

    private static ParsedComputedField? ParseRegistration(ComputedFieldDefinition definition, Type sourceType)
    {
        var body = definition.Body;

        // A conversion node wrapping the call, such as boxing to object, is stripped so the method
        // call beneath it is found.
        if (body is UnaryExpression { NodeType: ExpressionType.Convert } convert)
        {
            body = convert.Operand;
        }

        if (body is not MethodCallExpression methodCall)
        {
            return null;
        }

        var methodInfo = methodCall.Method;
        // Example: a body calling GetSummary() yields the field name GetSummary, with nothing
        // stripped.
        var fieldName = methodInfo.Name;
        var returnType = methodInfo.ReturnType;

        // Task<Address> becomes Address and int? becomes int. One layer of each is removed, Task
        // first.
        if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
        {
            returnType = returnType.GetGenericArguments()[0];
        }

        if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            returnType = Nullable.GetUnderlyingType(returnType)!;
        }

        var indexingType = definition.IndexingMode;

        IReadOnlyList<ParsedComputedFieldSubProperty>? subProperties = null;
        if (IsPocoType(returnType))
        {
            subProperties = ScanPocoProperties(returnType);
        }

        return new ParsedComputedField
        {
            FieldName = fieldName,
            ReturnType = returnType,
            IndexingType = indexingType,
            SourceType = sourceType,
            SubProperties = subProperties
        };
    }

    /// <summary>
    /// Reads every public, readable, non-indexer instance property, including inherited ones.
    /// SearchableAttribute takes precedence and means Searchable. Otherwise IndexingTypeAttribute
    /// supplies the value. With neither, the enum's default value is stored.
    /// </summary>
    private static List<ParsedComputedFieldSubProperty> ScanPocoProperties(Type pocoType)
    {
        var properties = pocoType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var result = new List<ParsedComputedFieldSubProperty>();

        foreach (var property in properties)
        {
            if (!property.CanRead || property.GetIndexParameters().Length > 0)
            {
                continue;
            }

            var indexingType = default(IndexingType);

            var hasSearchable = property.GetCustomAttribute<SearchableAttribute>(inherit: true) is not null;
            if (hasSearchable)
            {
                indexingType = IndexingType.Searchable;
            }
            else
            {
                var indexingAttr = property.GetCustomAttribute<IndexingTypeAttribute>(inherit: true);
                if (indexingAttr is not null)
                {
                    indexingType = indexingAttr.IndexingType;
                }
            }

            result.Add(new ParsedComputedFieldSubProperty
            {
                PropertyName = property.Name,
                IndexingType = indexingType
            });
        }

        return result;
    }

    /// <summary>
    /// Nullable&lt;T&gt; and other structs fail IsClass, so only concrete reference types are
    /// scanned. String and XhtmlString are excluded through IsPrimitiveGraphType.
    /// </summary>
    private static bool IsPocoType(Type? type)
    {
        return type is not null
            && type.IsClass
            && !type.IsAbstract
            && !type.IsAssignableTo(typeof(IContentData))
            && !IsPrimitiveGraphType(type);
    }

    private static bool IsPrimitiveGraphType(Type type)
    {
        return type == typeof(string)
            || type == typeof(int)
            || type == typeof(long)
            || type == typeof(float)
            || type == typeof(double)
            || type == typeof(decimal)
            || type == typeof(bool)
            || type == typeof(DateTime)
            || type == typeof(DateTimeOffset)
            || type == typeof(XhtmlString);
    }
}
