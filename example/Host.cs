// The start: the host's part and no more. Like BepInEx it loads the plug-in from ZenMap.dll; like the
// game it brings up a single-player world with the prefabs the plug-in works on, and runs frames.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZenMap.Example
{
    /// <summary>
    /// Builds a throwaway game scene for examples: the templates are made once and kept across
    /// worlds, while each StartWorld call creates a fresh set of game systems that StopWorld tears
    /// down again.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// StartWorld gives this same session id to both ZDOMan and ZRoutedRpc.
        /// </summary>
        public const long SessionID = 2001;
        public static BaseUnityPlugin Plugin;
        /// <summary>
        /// Inactive, scene-independent parent of every template. Because it is inactive, components
        /// on the templates stay dormant. Object.Instantiate of one of them gives an active copy
        /// outside this container.
        /// </summary>
        private static GameObject _prefabs;
        /// <summary>
        /// Filled by the first StartWorld call and reused afterwards, so the templates are never
        /// rebuilt.
        /// </summary>
        private static GameObject[] _prefabList;

        public static BaseUnityPlugin LoadPlugin()
        {
            // Unity's bool test is false for a destroyed component as well as for null, so a
            // plug-in that was destroyed is loaded again. Otherwise repeat calls return the same
            // instance.
            if (Plugin) return Plugin;
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ZenMap.dll"));
            // Takes the first type in the assembly that carries BepInPlugin. First throws if
            // ZenMap.dll has no such type.
            Type type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var manager = new GameObject("BepInEx_Manager");
            // Kept out of scene unloading so the plug-in outlives StopWorld.
            Object.DontDestroyOnLoad(manager);
            // The manager object is active, so adding the component runs the plug-in's Awake at
            // once.
            Plugin = (BaseUnityPlugin)manager.AddComponent(type);
            return Plugin;
        }

        private static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            // Needs _prefabs to exist, so this may only run from inside CreatePrefabs, after the
            // container has been made.
            go.transform.SetParent(_prefabs.transform);
            foreach (Type component in components) go.AddComponent(component);
            return go;
        }

        private static GameObject Item(string name, string displayName, int stack = 50)
        {
            GameObject go = Prefab(name, typeof(ItemDrop));
            // Each item gets its own SharedData with a blank 32x32 icon. Stack size defaults to 50
            // unless given, e.g. 100 for BronzeNails and 1 for the hammer, armour and saddle.
            go.GetComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = displayName, m_maxStackSize = stack, m_weight = 0.5f,
                m_icons = new[] { Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero) }
            };
            return go;
        }

        private static GameObject Piece(string name, string displayName, params Type[] components)
        {
            // ZNetView and Piece are always added first, and any extra types after them.
            GameObject go = Prefab(name, new[] { typeof(ZNetView), typeof(Piece) }.Concat(components).ToArray());
            go.GetComponent<Piece>().m_name = displayName;
            return go;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static GameObject[] CreatePrefabs()
        {
            _prefabs = new GameObject("_Prefabs");
            // Deactivated before any child is added, so no template component ever wakes up.
            _prefabs.SetActive(false);
            Object.DontDestroyOnLoad(_prefabs);
            // Positions matter: index 1 (Hammer) gets the piece table, 8 (Wood) is the bonfire
            // fuel and 9 (SaddleLox) is the lox saddle item. ArmorRagsChest is the base prefab
            // that MapPin clones for its craftable pin.
            GameObject[] items =
            {
                Item("ArmorRagsChest", "$item_chest_rags", 1), Item("Hammer", "$item_hammer", 1), Item("Resin", "$item_resin"),
                Item("Guck", "$item_guck"), Item("MeadPoisonResist", "$item_mead_poisonresist"), Item("LoxPelt", "$item_loxpelt"),
                Item("BronzeNails", "$item_bronzenails", 100), Item("LeatherScraps", "$item_leatherscraps"), Item("Wood", "$item_wood"),
                Item("SaddleLox", "$item_saddle_lox", 1)
            };
            GameObject table = Piece("piece_cartographytable", "$piece_cartographytable", typeof(MapTable));
            MapTable mapTable = table.GetComponent<MapTable>();
            mapTable.m_readSwitch = Child<Switch>(table, "ReadMap");
            mapTable.m_writeSwitch = Child<Switch>(table, "WriteMap");
            // The effect prefab sits under the container but is left out of the returned list, so
            // it does not reach ZNetScene's prefabs.
            mapTable.m_writeEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = Prefab("vfx_MapWrite") } };
            GameObject bonfire = Piece("bonfire", "$piece_bonfire", typeof(Fireplace));
            bonfire.GetComponent<Fireplace>().m_fuelItem = items[8].GetComponent<ItemDrop>();
            GameObject lox = Prefab("Lox", typeof(ZNetView), typeof(Character), typeof(Tameable));
            lox.GetComponent<Character>().m_name = "$enemy_lox";
            lox.GetComponent<Tameable>().m_saddleItem = items[9].GetComponent<ItemDrop>();
            lox.GetComponent<Tameable>().m_saddle = Child<Sadle>(lox, "Saddle");
            GameObject player = Prefab("Player", typeof(ZNetView), typeof(Player), typeof(PlayerController));
            GameObject[] pieces =
            {
                table, Piece("sign", "$piece_sign", typeof(Sign)), bonfire, Piece("portal_wood", "$piece_portal", typeof(TeleportWorld)),
                Piece("portal_stone", "$piece_portal", typeof(TeleportWorld)), Piece("Cart", "$tool_cart"),
                Piece("Catapult", "$piece_catapult"), Piece("BatteringRam", "$piece_batteringram"),
                Piece("guard_stone", "$piece_guardstone", typeof(PrivateArea)), Piece("piece_workbench", "$piece_workbench", typeof(CraftingStation)),
                Piece("piece_artisanstation", "$piece_artisanstation", typeof(CraftingStation))
            };
            // Display names are built from the prefab name, e.g. VikingShip_Ashlands gives
            // $ship_vikingship_ashlands. Each ship also gets a child ShipControlls object.
            GameObject[] ships = new[] { "Raft", "Karve", "VikingShip", "VikingShip_Ashlands" }.Select(name =>
            {
                GameObject ship = Piece(name, "$ship_" + name.ToLowerInvariant(), typeof(Ship));
                Child<ShipControlls>(ship, "controls");
                return ship;
            }).ToArray();
            // The hammer's piece table lists only the pieces array; the ships are not in it.
            PieceTable hammerPieces = items[1].AddComponent<PieceTable>();
            hammerPieces.m_pieces.AddRange(pieces);
            GameObject[] others =
            {
                Prefab("Player_tombstone", typeof(ZNetView), typeof(TombStone)), lox, player,
                Prefab("Vegvisir_Eikthyr", typeof(Vegvisir))
            };
            // others[3] is the Vegvisir template, so reordering others needs this index changed.
            Vegvisir vegvisir = others[3].GetComponent<Vegvisir>();
            vegvisir.m_locationName = "Eikthyrnir";
            vegvisir.m_pinName = "$enemy_eikthyr";
            // The order is items, pieces, ships, others. StartWorld gives ZNetScene all of them
            // and ObjectDB only those with an ItemDrop.
            return items.Concat(pieces).Concat(ships).Concat(others).ToArray();
        }

        /// <summary>
        /// The holder starts inactive so setup can fill fields before the component's Awake and
        /// OnEnable run. Those run on the SetActive(true) that follows.
        /// </summary>
        private static T Add<T>(GameObject root, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.transform.SetParent(root.transform);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// Brings up a single-player world as the game does, and spawns the local player at the origin.
        public static Player StartWorld(int seed = 1234)
        {
            // Templates are created on the first call only; later worlds reuse the same objects.
            GameObject[] prefabs = _prefabList ??= CreatePrefabs();
            var world = new GameObject("_GameMain");
            ZNet.m_isServer = true;
            ZNet.m_openServer = false;
            Game.m_noMap = false;
            Add<ZNet>(world);
            new ZDOMan(SessionID);
            new ZRoutedRpc(SessionID);
            new WorldGenerator(seed);
            Add<ZoneSystem>(world);
            Add<EnvMan>(world);
            // ZNetScene is added ahead of ObjectDB. The Jotunn stub's postfix on ObjectDB.Awake
            // reads ZNetScene's prefabs when its instance is set, and registers custom items such
            // as ZenMapPin into both lists.
            Add<ZNetScene>(world, scene => scene.m_prefabs = prefabs.ToList());
            Add<ObjectDB>(world, db => db.m_items = prefabs.Where(p => p.GetComponent<ItemDrop>()).ToList());
            Add<Game>(world, game => game.m_playerPrefab = prefabs.First(p => p.name == "Player"));
            Add<Chat>(world);
            Add<MessageHud>(world);
            Add<Hud>(world);
            Add<TextInput>(world);
            Add<InventoryGui>(world);
            // Added after ObjectDB and the HUD pieces. Its Awake is where MapPinIcon appends the
            // custom pin sprites.
            Add<Minimap>(world);
            Engine.RunFrame();
            // Spawns through Game at the world origin, using the Player template set as
            // m_playerPrefab above.
            return Game.instance.SpawnPlayer(Vector3.zero);
        }

        /// Ends the world as the game does on logout: shutdown, one more frame, then the scene is unloaded.
        public static void StopWorld()
        {
            // Follows the game's logout order: Shutdown, one frame, then the scene unload. The
            // prefab container and the plug-in manager are marked DontDestroyOnLoad ahead of this
            // step.
            Game.instance.Shutdown();
            Engine.RunFrame();
            Engine.UnloadScene();
        }

        /// <summary>
        /// Looks the template up in the current ZNetScene, so it works only between StartWorld and
        /// StopWorld. The copy is placed unrotated.
        /// </summary>
        public static GameObject Spawn(string prefab, Vector3 position) =>
            Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity);
    }
}
