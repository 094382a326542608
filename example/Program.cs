// Starts ZenMap as the game would: the plug-in is loaded, a single-player world comes up, the player
// spawns, frames run for a few seconds of game time, and the world shuts down.
using UnityEngine;
using ZenMap.Example;

Host.LoadPlugin();
Player player = Host.StartWorld();
Engine.RunSeconds(5f);
System.Console.WriteLine($"World running: nomap={Game.m_noMap} player={player.GetPlayerName()} day={EnvMan.instance.GetCurrentDay()}");
Host.StopWorld();
System.Console.WriteLine("World stopped");
