/*
 * Creates framework objects while letting code in configured custom namespaces replace them. A
 * call searches the executing assembly for a concrete subclass in one of those namespaces and
 * instantiates that subclass instead of the base type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Optimum.Library
{
    static class Create
    {
        /// <summary>
        /// The subclass is created through Activator.CreateInstance, so it needs a public
        /// parameterless constructor.
        /// </summary>
        public static MenuBuilder MenuBuilder()
        {
            var subclass = FindCustomSubclass<MenuBuilder>();
            if (subclass != null) return (MenuBuilder)Activator.CreateInstance(subclass);
            return new MenuBuilder();
        }

        private static Type FindCustomSubclass<T>() where T : class => FindCustomSubclass(typeof(T));

        /// <summary>
        /// Namespaces are tried from last to first, so the last configured namespace wins. A
        /// namespace matches exactly or as a parent: "A.B" matches "A.B" and "A.B.C" but not
        /// "A.BC". IsSubclassOf excludes the type itself, and within a namespace the first match in
        /// GetTypes order is returned. Returns null when nothing matches.
        /// </summary>
        public static Type FindCustomSubclass(Type type)
        {
            foreach (var customNamespace in Settings.CustomNamespaces.AsEnumerable().Reverse())
            {
                var subclass = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(x =>
                    x.Namespace != null && (x.Namespace == customNamespace || x.Namespace.StartsWith(customNamespace + ".")) &&
                    x.IsSubclassOf(type) && !x.IsAbstract);
                if (subclass != null) return subclass;
            }

            return null;
        }
    }
}
