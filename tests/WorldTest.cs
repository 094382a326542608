using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Xunit;
using ZenMap.Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenMap.Tests;

/// <summary>
/// Each test runs in a fresh single-player world brought up by the example's host, with the plug-in
/// loaded once per process as BepInEx does.
/// </summary>
public abstract class WorldTest : IDisposable, ILogListener
{
    protected readonly Player Player;
    protected readonly List<string> Log = new();

    protected WorldTest()
    {
        Host.LoadPlugin();
        Logger.Listeners.Add(this);
        Player = Host.StartWorld();
    }

    public void Dispose()
    {
        Logger.Listeners.Remove(this);
        if (Game.instance) Host.StopWorld();
        // A test's world ends sooner than a game's: what the plug-in scheduled in it ends with it.
        Host.Plugin.StopAllCoroutines();
    }

    void ILogListener.LogEvent(object sender, LogEventArgs eventArgs) => Log.Add(eventArgs.Data.ToString());

    protected static void Seconds(float seconds) => Engine.RunSeconds(seconds);

    /// Runs act with a config value set, and puts the value back after.
    protected static void With<T>(BepInEx.Configuration.ConfigEntry<T> entry, T value, Action act)
    {
        T old = entry.Value;
        try { entry.Value = value; act(); } finally { entry.Value = old; }
    }
}
