/*
 * Builds a lookup from OCA class identification to a concrete OcaRoot subclass, then creates proxy
 * objects from it. The table is built once, on first use, from this assembly's types that carry
 * OcaControlClass. When LoadExternalClasses is true, it also takes every type in the DLLs of a
 * ControlClasses folder under the working directory. Both create methods look up the hash of the
 * identification passed in and return null when nothing matches.
 */
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    public static class ControlClassFactory
    {
        public static bool LoadExternalClasses { get; set; }

        /// <summary>
        /// Runs once, on the first creation of a class, so LoadExternalClasses can be set before
        /// it.
        /// </summary>
        private static ConcurrentDictionary<int, Type> LoadControlClasses()
        {
            var controlClasses = new ConcurrentDictionary<int, Type>();
            // Only concrete OcaRoot subclasses whose attribute type equals
            // OcaControlClassAttribute exactly qualify. Built-in types are listed first, so on
            // equal keys they win over external ones.
            List<Type> aesControlClasses = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.IsSubclassOf(typeof(OcaRoot)) && !t.IsAbstract && t.GetCustomAttributes().Any(atr => atr.GetType() == typeof(OcaControlClassAttribute))).ToList();

            if (LoadExternalClasses)
            {
                // External types are not filtered here; types without a ClassIdentification field
                // drop out in the loop below.
                List<Type> externalTypes = GetExternalTypes(LoadExternalAssemblies());
                aesControlClasses.AddRange(externalTypes);
            }

            foreach (Type c in aesControlClasses)
            {
                // Reads the static field each class declares. An add-on type without that field
                // is skipped.
                object classIdentification = c.GetField(nameof(OcaRoot.ClassIdentification))?.GetValue(new OcaClassIdentification());
                if (classIdentification == null)
                {
                    continue;
                }
                // Keys are hash codes, so two identifications that hash alike collide, and TryAdd
                // keeps the first type seen.
                controlClasses.TryAdd(classIdentification.GetHashCode(), c);
            }
            return controlClasses;
        }

        private static List<Assembly> LoadExternalAssemblies()
        {
            // This path is resolved against the process working directory, not the executable's
            // folder. A missing folder yields no assemblies.
            var path = Path.Combine(Environment.CurrentDirectory, "ControlClasses");

            List<Assembly> assemblies = new List<Assembly>();

            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                return assemblies;
            }
            foreach (FileInfo file in di.GetFiles("*.dll"))
            {
                assemblies.Add(Assembly.LoadFrom(file.FullName));
            }
            return assemblies;
        }
        private static List<Type> GetExternalTypes(List<Assembly> assemblies)
        {
            List<Type> assemblyTypes = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                assemblyTypes.AddRange(assembly.GetTypes());
            }

            return assemblyTypes;
        }

        /// <summary>
        /// Lazy defers the scan to the first create call. In its default thread-safe mode it runs
        /// the scan once, even under concurrent first calls.
        /// </summary>
        private static readonly Lazy<ConcurrentDictionary<int, Type>> controlClasses = new Lazy<ConcurrentDictionary<int, Type>>(LoadControlClasses);

        public static OcaRoot CreateControlClass(OcaClassIdentification classID, IOcpGateway gateway, OcaONo oNo)
        {
            if (!controlClasses.Value.TryGetValue(classID.GetHashCode(), out var type))
            {
                return null;
            }
            // The type needs a constructor taking (IOcpGateway, uint), optionally followed by
            // parameters with defaults (such as a change handler), or Activator throws.
            return (OcaRoot)Activator.CreateInstance(type, BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance | BindingFlags.OptionalParamBinding,
                null, new object[] { gateway, oNo.Value }, null);
        }

        public static OcaRoot CreateManagerClass(OcaClassIdentification classID, IOcpGateway gateway)
        {
            if (!controlClasses.Value.TryGetValue(classID.GetHashCode(), out var type))
            {
                return null;
            }
            // This needs a public constructor taking only the gateway. Unknown identifications
            // return null rather than throwing.
            return (OcaRoot)Activator.CreateInstance(type, gateway);
        }

    }
}
