// Part of the BepInEx replacement: BepInEx ships its own Harmony, in which a prefix may write `ref bool __runOriginal`
// to skip the original. This teaches the registry's Harmony (Lib.Harmony) the same before any plug-in patches.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace BepInEx
{
    internal static class HarmonyXCompat
    {
        private static bool _installed;

        internal static void Install()
        {
            if (_installed) return;
            _installed = true;
            MethodInfo emit = AccessTools.Method(AccessTools.TypeByName("HarmonyLib.MethodCreatorTools"), "EmitCallParameter");
            new Harmony("BepInEx.HarmonyXCompat").Patch(emit, postfix: new HarmonyMethod(typeof(HarmonyXCompat), nameof(EmitCallParameter)));
        }

        /// The run-original flag is handed to a prefix by address when the prefix takes it by ref.
        private static void EmitCallParameter(object __0, MethodInfo __1, List<CodeInstruction> __result)
        {
            if (!__1.GetParameters().Any(p => p.Name == "__runOriginal" && p.ParameterType.IsByRef)) return;
            object runOriginal = Traverse.Create(__0).Field("config").Field("runOriginalVariable").GetValue();
            foreach (CodeInstruction code in __result.Where(c => c.opcode == OpCodes.Ldloc && c.operand == runOriginal))
                code.opcode = OpCodes.Ldloca;
        }
    }
}
