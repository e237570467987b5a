/*
 * Renders a Type as C#-like text, such as Dictionary<String, List<Int32>> or Int32[]. It recurses
 * through array element types and generic arguments and uses the framework's simple names without
 * namespaces.
 */
using System;

namespace TallaRen.Timex.TimexSharedStandard.Log
{
    public static class TimexTypeNameFormatter
    {
        public static string GetFriendlyTypeName(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (type.IsGenericParameter)
            {
                return type.Name;
            }

            if (type.IsArray)
            {
                return GetFriendlyTypeName(type.GetElementType()) + "[]";
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            var typeName = type.Name;
            var backtickIndex = typeName.IndexOf('`');
            // Strips the arity suffix such as `1. An open definition like List<> keeps its
            // parameter names, giving List<T>.
            var baseName = backtickIndex > 0 ? typeName.Substring(0, backtickIndex) : typeName;
            var genericArguments = Array.ConvertAll(type.GetGenericArguments(), GetFriendlyTypeName);
            return baseName + "<" + string.Join(", ", genericArguments) + ">";
        }
    }
}
