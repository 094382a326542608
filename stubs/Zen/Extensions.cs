// Small working replacement for the Zen mod library's extension methods, written from their callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Zen.Lib.Config;

namespace Zen.Common.Extension
{
    public static class DictionaryExtensions
    {
        public static void Copy<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            foreach (var (key, value) in source) target[key] = value;
        }

        public static IEnumerable<(TKey, TValue)> AsTuple<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) =>
            dictionary.Select(kv => (kv.Key, kv.Value));
    }
}

namespace Zen.Lib
{
    public static class Extensions
    {
        private static readonly ConditionalWeakTable<ItemDrop.ItemData, string> TooltipExtras = new();

        public static string Localize(this string text) => Localization.instance.Localize(text);
        public static string Localize(this string text, params string[] words) => Localization.instance.Localize(text, words);
        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);
        public static string RemoveRichTextTags(this string text) => Regex.Replace(text, "<[^>]*>", string.Empty);

        public static string ToProperCase(this string text, bool lowerRest) =>
            string.Join(" ", text.Split(' ').Select(word => word.Length == 0 ? word
                : char.ToUpper(word[0], CultureInfo.InvariantCulture) + (lowerRest ? word.Substring(1).ToLowerInvariant() : word.Substring(1))));

        public static Vector3 XZY(this Vector3 v) => new(v.x, v.z, v.y);
        public static float DistanceTo(this Vector3 a, Vector3 b) => Vector3.Distance(a, b);
        public static float DistanceToXZ(this Vector3 a, Vector3 b) => Utils.DistanceXZ(a, b);
        public static bool Approximately(this Vector3 a, Vector3 b) => Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
        public static bool CanAccessWard(this Vector3 point) => PrivateArea.CheckAccess(point, 0f, false);

        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> source) => source.Select((item, index) => (item, index));

        public static void NextFrame(this MonoBehaviour owner, Action action) => owner.StartCoroutine(RunNextFrame(action));

        private static IEnumerator RunNextFrame(Action action)
        {
            yield return null;
            action();
        }

        public static string GetPrefabName(this GameObject go) => Utils.GetPrefabName(go);
        public static string GetPrefabName(this Component component) => Utils.GetPrefabName(component.gameObject);
        public static string GetPrefabName(this ItemDrop.ItemData item) => item.m_dropPrefab ? Utils.GetPrefabName(item.m_dropPrefab) : "";
        public static string GetPrefabName(this ZDO zdo) => ZNetScene.instance.GetPrefab(zdo.GetPrefab())?.name ?? "";
        public static string GetName(this ItemDrop.ItemData item) => item.m_shared.m_name;
        public static bool IsPlayerCreated(this ZDO zdo) => zdo.GetLong(ZDOVars.s_creator) != 0L;
        public static void SetTooltipExtra(this ItemDrop.ItemData item, string text) => TooltipExtras.AddOrUpdate(item, text);

        public static bool IsReady(this Player player) => player && player.m_nview && player.m_nview.IsValid();

        public static T GetControlled<T>(this Player player) where T : Component
        {
            IDoodadController controller = player.GetDoodadController();
            return controller as T ?? (controller as Component)?.GetComponentInParent<T>();
        }

        public static bool IsShipCaptain(this Player player) => player.GetControlled<Ship>();

        public static bool ContainsItemByPrefab(this Inventory inventory, string prefabName) =>
            inventory.GetAllItems().Any(item => item.GetPrefabName() == prefabName);

        public static bool TryAddItem(this Inventory inventory, GameObject prefab, int amount, out ItemDrop.ItemData item) =>
            (item = inventory.AddItem(prefab, amount)) != null;

        public static void Unregister(this ZRoutedRpc rpc, string name) => rpc.m_functions.Remove(name.GetStableHashCode());

        public static RequirementConfig[] ToRequirementConfigs(this StringList list) =>
            list.Select(entry => entry.Split(':')).Where(parts => parts.Length == 2 && int.TryParse(parts[1], out _))
                .Select(parts => new RequirementConfig(parts[0].Trim(), int.Parse(parts[1], CultureInfo.InvariantCulture))).ToArray();

        public static Piece.Requirement[] ToRequirements(this StringList list) =>
            list.ToRequirementConfigs().Select(config => config.GetRequirement()).Where(requirement => requirement != null).ToArray();

        /// Puts the item's icon texture on the materials of its dropped model whose name contains materialName.
        public static void ApplyTextureToPrefab(this CustomItem item, Texture2D texture, float smoothness, Vector2 scale, Vector2 offset,
            string materialName, bool replaceMain, Texture2D normal)
        {
            foreach (Renderer renderer in item.ItemPrefab.GetComponentsInChildren<Renderer>())
            {
                Material material = renderer.material;
                if (material != null && material.name.Contains(materialName)) material.mainTexture = texture;
            }
        }
    }
}
