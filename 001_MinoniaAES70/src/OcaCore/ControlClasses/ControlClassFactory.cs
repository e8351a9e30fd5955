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
    /// <summary>
    /// Maps class identifications to proxy types so that objects found on a device can be built as
    /// the matching proxy class.
    /// </summary>
    public static class ControlClassFactory
    {
        public static bool LoadExternalClasses { get; set; }

        /// <summary>
        /// Runs once, on first use of the factory. LoadExternalClasses has to be set before
        /// anything touches this class, or add-on classes are never loaded.
        /// </summary>
        static ControlClassFactory()
        {
            controlClasses = new ConcurrentDictionary<int, Type>();
            // Only concrete OcaRoot subclasses that carry the control-class attribute qualify; the
            // attribute type has to match exactly, so subclasses of the attribute are not counted.
            List<Type> aesControlClasses = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && t.IsSubclassOf(typeof(OcaRoot)) && !t.IsAbstract && t.GetCustomAttributes().Any(atr => atr.GetType() == typeof(OcaControlClassAttribute))).ToList();

            if (LoadExternalClasses)
            {
                List<Type> externalTypes = GetExternalTypes(LoadExternalAssemblies());
                aesControlClasses.AddRange(externalTypes);
            }

            foreach (Type c in aesControlClasses)
            {
                // Reads the static field each class declares. A type without that field makes
                // GetField return null and throws here, and every add-on type is passed in without
                // any filtering.
                object classIdentification = c.GetField(nameof(OcaRoot.ClassIdentification)).GetValue(new OcaClassIdentification());
                if (classIdentification == null)
                {
                    continue;
                }
                // Keyed by hash code, so two identifications with the same hash collide; TryAdd
                // keeps the first type seen and silently drops the rest.
                controlClasses.TryAdd(classIdentification.GetHashCode(), c);
            }
        }

        private static List<Assembly> LoadExternalAssemblies()
        {
            // The folder is resolved against the current working directory, not the application
            // folder, so where it is looked for depends on how the process was started.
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

        private static ConcurrentDictionary<int, Type> controlClasses;

        public static OcaRoot CreateControlClass(OcaClassIdentification classID, IOcpGateway gateway, OcaONo oNo)
        {
            // Unknown class identifications return null instead of throwing, so callers must check
            // the result.
            if (!controlClasses.TryGetValue(classID.GetHashCode(), out var type))
            {
                return null;
            }
            // The type needs a constructor taking (IOcpGateway, uint), or Activator throws.
            return (OcaRoot)Activator.CreateInstance(type, gateway, oNo.Value);
        }

        public static OcaRoot CreateManagerClass(OcaClassIdentification classID, IOcpGateway gateway)
        {
            if (!controlClasses.TryGetValue(classID.GetHashCode(), out var type))
            {
                return null;
            }
            // Manager classes are built with the gateway alone, so the type needs an (IOcpGateway)
            // constructor.
            return (OcaRoot)Activator.CreateInstance(type, gateway);
        }

    }
}
