// Stands in for MonoMod.RuntimeDetour's HookEndpointManager, which the registry does not serve:
// a small replacement that hands the detouring on to Lib.Harmony. Only what the plugin calls:
// instance methods with no parameters, hooked by an Action<Action<T>, T>.
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, Delegate> hooks = new Dictionary<MethodBase, Delegate>();
        [ThreadStatic]
        private static bool runOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.ContainsKey(method))
            {
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            hooks[method] = hook;
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out var stored) && stored.Equals(hook))
            {
                harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
                hooks.Remove(method);
            }
        }

        // Runs the hook in place of the method; the hook's orig lets the method's own body run once.
        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            var hook = hooks[__originalMethod];
            Action<object> run = self =>
            {
                runOriginal = true;
                __originalMethod.Invoke(self, null);
            };
            hook.DynamicInvoke(Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, run.Target, run.Method), __instance);
            return false;
        }
    }
}
