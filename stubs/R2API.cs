// Stand-in for R2API: the submodule attribute, CommandHelper (registers the calling assembly's
// [ConCommand] methods with the game console), the prefab clone helper, and R2API.Utils'
// reflection helpers that reach non-public members.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace R2API
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submodules) { }
    }

    public static class CommandHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToConsoleWhenReady()
        {
            // This stub registers at once, so RoR2.Console.instance must already exist; R2API
            // defers registration until the console has loaded.
            RoR2.Console.instance.RegisterCommands(Assembly.GetCallingAssembly());
        }
    }

    public static class PrefabAPI
    {
        /// <summary>Copies the object into a new prefab of the given name, kept out of the scene.</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork)
        {
            // registerNetwork is ignored here, while R2API registers the clone as a network prefab
            // when it is set.
            GameObject clone = g.Copy(false);
            clone.name = nameToSet;
            foreach(Transform t in clone.transform.Tree()) {
                t.gameObject.MarkPrefab();
            }
            return clone;
        }
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T GetFieldValue<T>(this object instance, string fieldName) => (T)instance.GetType().GetField(fieldName, All).GetValue(instance);
        public static void SetFieldValue<T>(this object instance, string fieldName, T value) => instance.GetType().GetField(fieldName, All).SetValue(instance, value);
        public static void SetPropertyValue<T>(this object instance, string propName, T value) => instance.GetType().GetProperty(propName, All).GetSetMethod(true).Invoke(instance, new object[] { value });
        public static object InvokeMethod(this object instance, string methodName, params object[] methodParams) => Method(instance, methodName, methodParams).Invoke(instance, methodParams);
        public static T InvokeMethod<T>(this object instance, string methodName, params object[] methodParams) => (T)instance.InvokeMethod(methodName, methodParams);

        static MethodInfo Method(object instance, string methodName, object[] methodParams)
        {
            foreach(MethodInfo method in instance.GetType().GetMethods(All)) {
                if(method.Name == methodName && method.GetParameters().Length == methodParams.Length) {
                    return method;
                }
            }
            throw new MissingMethodException(instance.GetType().Name, methodName);
        }
    }
}
