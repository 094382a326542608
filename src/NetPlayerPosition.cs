/*
 * Makes player map positions public. A prefix on ZNet's server sync sets the local player's public
 * reference position to true, or with PinPvPStealth to true only while PvP is off, leaving it
 * untouched in god mode. A transpiler on three ZNet methods removes every test of
 * PlayerInfo.m_publicPosition, so each player's info is handled as public.
 */
#nullable disable
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Zen.Lib;

namespace ZenMap
{
  [HarmonyPatch]
  internal static class NetPlayerPosition
  {
    [HarmonyPrefix]
    [HarmonyPatch(typeof(ZNet), "SendServerSyncPlayerData")]
    private static void ZNet_SendServerSyncPlayerData(ZNet __instance)
    {
      // With no local player or in god mode, the current setting is left unchanged.
      if (!Player.m_localPlayer) return;
      if (Player.m_localPlayer.InGodMode()) return;
      if (Configs.PinPvPStealth.Value)
        __instance.SetPublicReferencePosition(!Player.m_localPlayer.IsPVPEnabled());
      else
        __instance.SetPublicReferencePosition(true);
    }

    [HarmonyPatch]
    private static class AlwaysShowPlayerPosition
    {
      [JetBrains.Annotations.UsedImplicitly]
      private static IEnumerable<System.Reflection.MethodInfo> TargetMethods()
      {
        return new[]
        {
          AccessTools.DeclaredMethod(typeof(ZNet), "UpdatePlayerList"),
          AccessTools.DeclaredMethod(typeof(ZNet), "WritePlayerInfo"),
          AccessTools.DeclaredMethod(typeof(ZNet), "RPC_PlayerList")
        };
      }

      [JetBrains.Annotations.UsedImplicitly]
      private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
      {
        // The match starts at ldfld, so stepping back one reaches the load of the PlayerInfo.
        // Turning the load, ldfld and brfalse into nops keeps the stack balanced and removes the
        // branch, so the code path for public positions always runs.
        void Change(CodeMatcher cm)
        {
          cm.Advance(-1);
          cm.SetAndAdvance(OpCodes.Nop, null);
          cm.SetAndAdvance(OpCodes.Nop, null);
          cm.SetAndAdvance(OpCodes.Nop, null);
        }

        // Repeat rewrites every occurrence. A target method without the pattern fails the patch
        // through ThrowIfInvalid.
        return new CodeMatcher(codes)
          .MatchStartForward(new CodeMatch(OpCodes.Ldfld, AccessTools.DeclaredField(typeof(ZNet.PlayerInfo), "m_publicPosition")),
            new CodeMatch(OpCodes.Brfalse))
          .ThrowIfInvalid("Unable to match IL")
          .Repeat(Change)
          .InstructionEnumeration();
      }
    }
  }
}
