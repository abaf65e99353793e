/*
 * Reads and writes XML files relative to Application.dataPath with XmlSerializer. It also finds
 * concrete subclasses of a type, optionally keyed to an attribute they carry, by reflecting over
 * the assembly that declares that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

namespace Utils {
    public static class FileAndClassUtils {
        public static void SerializeToXML<T>(T payload, string outputFilePath) {
            // A null payload or path writes nothing and reports no error.
            if (payload == null || outputFilePath == null) return;
            string fullPath = Path.Combine(Application.dataPath, outputFilePath);
            using (var sw = new StreamWriter(fullPath)) {
                var xmls = new XmlSerializer(typeof(T));
                xmls.Serialize(sw, payload);
                sw.Flush();
            }
        }

        public static T DeserializeFromXML<T>(string inputFilePath) {
            if (inputFilePath == null) return default(T);
            string finalPath = Path.Combine(Application.dataPath, inputFilePath);

            // A null path or a missing file yields default(T), which is null for reference types,
            // rather than an exception.
            if (!File.Exists(finalPath)) return default(T);

            using (FileStream fs = File.OpenRead(finalPath)) {
                var xmls = new XmlSerializer(typeof(T));
                return (T)xmls.Deserialize(fs);
            }
        }

        public static List<Type> GetSubTypesOf<T>() {
            // Only types in T's own assembly are scanned, and T itself is excluded.
            var types = Assembly.GetAssembly(typeof(T))
                .GetTypes()
                .Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(T)));
            var result = new List<Type>();
            foreach (var type in types) result.Add(type);
            return result;
        }

        public static Dictionary<Type, A> GetSubTypesOfAnnotatedBy<T, A>() {
            // && binds tighter than ||, so T itself is always included, even if abstract,
            // alongside its concrete subclasses.
            var types = Assembly.GetAssembly(typeof(T))
                .GetTypes()
                .Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(T)) ||
                                 myType == typeof(T));
            var result = new Dictionary<Type, A>();
            foreach (var type in types) {
                // Inherit is false, so an attribute declared only on a base class does not count,
                // and types without it are skipped.
                var attribute = (A)type.GetCustomAttributes(typeof(A), false).FirstOrDefault();
                if (attribute == null) continue;
                result.Add(type, attribute);
            }

            return result;
        }
    }
}
