/*
 * Tracks whether the local player carries a map item by hooking the inventory's weight
 * recalculation, which walks every item. Injected calls reset the state before the loop, check
 * each item after its weight is added, and check the outcome before the method ends;
 * Player.OnSpawned seeds the state directly. HaveMap and _isFound are shared across these calls. A
 * pass that finds a map requests a minimap pin refresh, and so does a pass that ends without one
 * while the minimap still shows compass-with-map pins.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Zen.Lib;

namespace ZenMap;

[HarmonyPatch]
internal static class InventoryCheck
{
    /// <summary>
    /// Latches true once a map item is seen in the current pass, so later items cannot clear
    /// HaveMap.
    /// </summary>
    private static bool _isFound;

    public static bool HaveMap { get; private set; }

    internal static void Init()
    {
        HaveMap = Player.m_localPlayer.GetInventory().ContainsItemByPrefab(MapItem.PrefabName);
        _isFound = false;
    }

    /// <summary>
    /// Only the local player's inventory counts; weight updates of any other inventory leave the
    /// state alone.
    /// </summary>
    private static bool IsValid(Inventory inv) =>
        Player.m_localPlayer && inv == Player.m_localPlayer.GetInventory();

    private static void Reset(Inventory inv)
    {
        if (IsValid(inv))
        {
            _isFound = false;
            HaveMap = false;
        }
    }

    private static void CheckIfHadMap(Inventory inv)
    {
        if (!IsValid(inv))
        {
            return;
        }

        if (!Minimap.instance)
        {
            return;
        }

        // Reached at the end of a pass with no map found while pins still show in compass-with-map
        // mode, so the minimap recomputes them.
        if (Minimap.instance.m_visibleIconTypes == MapPinType.VisibleTypes.CompassWithMap && !_isFound)
        {
            RequirePinUpdate();
        }
    }

    private static void CheckMapItem(Inventory inv, ItemDrop.ItemData item)
    {
        if (!IsValid(inv))
        {
            return;
        }

        if (_isFound)
        {
            return;
        }

        // Overwritten for each item until a map is found. For example, sword, map, shield gives
        // false, then true, which latches, and the shield is skipped.
        HaveMap = item.IsMapItem();

        if (!HaveMap)
        {
            return;
        }

        _isFound = true;
        RequirePinUpdate();
    }

    private static void RequirePinUpdate()
    {
        if (Minimap.instance)
        {
            Minimap.instance.m_pinUpdateRequired = true;
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static void Player_OnSpawned()
    {
        Init();
    }

    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.UpdateTotalWeight))]
    private static IEnumerable<CodeInstruction> Inventory_UpdateTotalWeight_Transpiler(
        IEnumerable<CodeInstruction> codes
    )
    {
        // arg_0 = Inventory
        // loc_1 = ItemDrop.ItemData
        CodeMatch increaseTotalWeight = new(
            OpCodes.Callvirt, // item.GetWeight()
            AccessTools.Method(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight))
        );

        CodeMatch afterTotalWeight = new(
            OpCodes.Add
        );

        CodeMatch assignTotalWeight = new(
            OpCodes.Stfld,
            AccessTools.Field(typeof(Inventory), nameof(Inventory.m_totalWeight))
        );

        CodeInstruction resetBeforeLoop = new(
            OpCodes.Ldarg_0
        );

        Action<Inventory> resetBeforeLoopAction = Reset;
        CodeInstruction resetBeforeLoopCall = new(
            OpCodes.Call,
            resetBeforeLoopAction.Method
        );

        CodeInstruction checkMap = new(
            OpCodes.Ldarg_0
        );

        CodeInstruction checkMapItem = new(
            OpCodes.Ldloc_1
        );

        Action<Inventory, ItemDrop.ItemData> checkMapItemAction = CheckMapItem;
        CodeInstruction checkMapCall = new(
            OpCodes.Call,
            checkMapItemAction.Method
        );

        CodeInstruction checkIfHadMap = new(
            OpCodes.Ldarg_0
        );

        Action<Inventory> checkIfHadMapAction = CheckIfHadMap;
        CodeInstruction checkIfHadMapCall = new(
            OpCodes.Call,
            checkIfHadMapAction.Method
        );

        // MatchEndForward stops on the m_totalWeight store, and Advance(1) places the per-item
        // check right after it, with local 1 as the current item. End places the final check
        // before the method's last instruction. ThrowIfInvalid makes patching fail if the pattern
        // is absent.
        return new CodeMatcher(codes)
            .Start()
            .Insert(resetBeforeLoop, resetBeforeLoopCall)
            .MatchEndForward(increaseTotalWeight, afterTotalWeight, assignTotalWeight)
            .ThrowIfInvalid("Unable to match IL")
            .Advance(1)
            .Insert(checkMap, checkMapItem, checkMapCall)
            .End()
            .Insert(checkIfHadMap, checkIfHadMapCall)
            .InstructionEnumeration();
    }
}
