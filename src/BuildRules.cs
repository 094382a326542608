/*
 * Restricts building the cartography table. A transpiler sends the enabled check in
 * PieceTable.UpdateAvailable through RequirePiece, which can withhold that piece from players not
 * in god mode, depending on config.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Zen.Lib;

namespace ZenMap;

[HarmonyPatch]
internal static class BuildRules
{
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
    private static IEnumerable<CodeInstruction> PieceTable_UpdateAvailable(IEnumerable<CodeInstruction> codes)
    {
        CodeMatch pieceEnabled = new(
            OpCodes.Ldfld,
            AccessTools.DeclaredField(typeof(Piece), nameof(Piece.m_enabled))
        );

        Func<Piece, Player, bool> requirePiece = RequirePiece;

        // Only the first m_enabled load is rewritten. It becomes a nop, preceded by loading
        // argument 2 as the player and calling RequirePiece. The call consumes the piece already
        // on the stack and leaves a bool, just as the field load did.
        return new CodeMatcher(codes)
            .MatchStartForward(pieceEnabled)
            .ThrowIfInvalid("Unable to match IL sequence")
            .Set(OpCodes.Nop, null)
            .Insert(
                new CodeInstruction(OpCodes.Ldarg_2),
                new CodeInstruction(OpCodes.Call, requirePiece.Method)
            )
            .InstructionEnumeration();
    }

    internal static bool RequirePiece(Piece piece, Player player)
    {
        // Players in god mode, and every other piece, keep the game's own enabled value.
        if (player.InGodMode() || piece.m_name != "$piece_cartographytable")
        {
            return piece.m_enabled;
        }

        return !Configs.BuildMapTableAdminOnly.Value && piece.m_enabled;
    }
}
