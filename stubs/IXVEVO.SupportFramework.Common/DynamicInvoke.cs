// Stand-in for the support framework's late-bound invoker: calls a property or method of a type in an
// assembly named by name (loaded beside the program) or by .dll path, through reflection.
using System;
using System.Linq;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class DynamicInvoke
    {
        /// <summary>[0] the object the last call ran on (null for a static member), [1] its argument array,
        /// holding the values of ref and out parameters after the call.</summary>
        public static object[] LastParameterSet = new object[2];

        /// <summary>
        /// Returns the value of the property (isProperty) or the result of the method, or null when the assembly,
        /// type or member can't be had or the call fails. An instance member runs on instance, or on a new
        /// object of the type when none is passed; the member itself tells static from instance.
        /// </summary>
        public static object Invoke(string assemblyName, string typeName, string memberName, object[] args, object instance, bool reserved, bool isProperty)
        {
            try
            {
                Assembly assembly = assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                    ? Assembly.LoadFrom(assemblyName)
                    : Assembly.Load(assemblyName);
                Type type = assembly.GetType(typeName);
                if (type == null)
                {
                    return null;
                }

                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
                MethodInfo method;
                if (isProperty)
                {
                    PropertyInfo property = type.GetProperty(memberName, flags);
                    method = property == null ? null : property.GetGetMethod(true);
                }
                else
                {
                    int count = args == null ? 0 : args.Length;
                    method = type.GetMethods(flags).FirstOrDefault(m => m.Name == memberName && m.GetParameters().Length == count);
                }
                if (method == null)
                {
                    return null;
                }

                object target = method.IsStatic ? null : (instance ?? Activator.CreateInstance(type, true));
                object result = method.Invoke(target, args);
                LastParameterSet = new object[] { target, args };
                return result;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("DynamicInvoke of " + typeName + "." + memberName + " in " + assemblyName + " failed: " + ex.Message);
                }
                return null;
            }
        }
    }
}
