// Stand-in for Sirenix.Utilities (Odin): the extension methods the project calls. Plain stand-in, not the product.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace Sirenix.Utilities
{
    public static class SirenixExtensions
    {
        public static bool SafeIsUnityNull(this object obj) => obj is UnityEngine.Object unityObject ? !unityObject : obj == null;

        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
            return source;
        }

        public static string SplitPascalCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            var builder = new StringBuilder(input.Length * 2);
            builder.Append(char.ToUpper(input[0]));
            for (int i = 1; i < input.Length; i++)
            {
                char current = input[i];
                char previous = input[i - 1];
                bool nextIsLower = i + 1 < input.Length && char.IsLower(input[i + 1]);
                if (current == '_')
                {
                    builder.Append(' ');
                    continue;
                }
                if (char.IsUpper(current) && previous != '_' && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower)))
                {
                    builder.Append(' ');
                }
                builder.Append(current);
            }
            return builder.ToString();
        }

        public static bool InheritsFrom(this Type type, Type baseType)
        {
            if (baseType.IsAssignableFrom(type))
            {
                return true;
            }
            if (!baseType.IsGenericTypeDefinition)
            {
                return false;
            }
            if (baseType.IsInterface)
            {
                return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == baseType);
            }
            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == baseType)
                {
                    return true;
                }
            }
            return false;
        }

        public static ImmutableList<T> ToImmutableList<T>(this IEnumerable<T> source) => ImmutableList.CreateRange(source);
    }
}
