/*
 * Follows one world start: nomap is set within 2.5 seconds, and the Guid to ZDO index is rebuilt
 * only once god mode turns the map on. Leaving god mode restores nomap, and stopping the world
 * unregisters the tracking RPC.
 */
using Xunit;
using ZenMap.Example;

namespace ZenMap.Tests;

public class StartTests : WorldTest
{
    [Fact]
    public void WorldStartSetsNoMapRebuildsIndexAfterDelayAndShutsDown()
    {
        Seconds(2.5f);
        Assert.True(ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoMap));
        Assert.True(Game.m_noMap);
        Assert.DoesNotContain("Rebuilding Guid to ZDO index", Log);

        Player.SetGodMode(true);
        Seconds(1f);
        Assert.Contains("Rebuilding Guid to ZDO index", Log);
        Assert.False(Game.m_noMap);

        Player.SetGodMode(false);
        Seconds(1f);
        Assert.True(Game.m_noMap);

        Host.StopWorld();
        Assert.DoesNotContain(ZRoutedRpc.instance.m_functions.Keys, key => key == "RPC_MapStopTrackingZDO".GetStableHashCode());
    }
}
