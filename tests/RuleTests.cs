using System.Collections.Generic;
using RoR2;
using StageDebrief.Data;
using StageDebrief.Tracking;
using StageDebrief.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

namespace StageDebrief.Tests
{
    /// <summary>The rules under the jobs, called in process; the stand-ins' state is shared, so these run one at a time.</summary>
    public class RuleTests
    {
        [Fact]
        public void LootScan_ClassifiesInOrder_SkipsIgnored_ClustersShops_AndCountsVanishedAsUsed()
        {
            // Loading a scene destroys the roots left by earlier tests, so only the objects
            // spawned here get scanned.
            SceneManager.LoadScene("loot");
            Spawn("SHRINE_DRONE_NAME", 0, 0);
            Spawn("GOLDEN_ALTAR_NAME", 0, 0).isGoldShrine = true;
            Spawn("MYSTERY_BOX_NAME", 0, 0).isDrone = true;
            GameObject lockbox = Spawn("LOCKBOX_NAME", 0, 0).gameObject;
            Spawn("CATEGORYCHEST_CACHE_NAME", 0, 0);
            Spawn("SCRAPPER_NAME", 0, 0);
            Spawn("SHRINE_CLEANSE_NAME", 0, 0);
            Spawn("STATUE_NAME", 0, 0);
            Spawn("SHOP_TERMINAL_NAME", 0, 0);
            Spawn("SHOP_TERMINAL_NAME", 12, 0).available = false;
            Spawn("SHOP_TERMINAL_NAME", 0, 13).available = false;
            Spawn("OTHER_TERMINAL_NAME", 1, 0);
            var stage = new StageRecord { SceneName = "loot" };

            LootScanner.Scan(stage, final: false);
            // The lockbox is destroyed between the two scans. The frame has to run for the destroy
            // to take effect, so the final scan sees it gone and counts it as used.
            Object.Destroy(lockbox);
            Engine.RunFrame(0.1f);
            LootScanner.Scan(stage, final: true);

            Assert.Equal(new List<(LootCategory, int, int)>
            {
                (LootCategory.Chests, 1, 2),
                (LootCategory.Shops, 1, 3),
                (LootCategory.Drones, 0, 2),
                (LootCategory.Shrines, 0, 1),
            }, stage.LootSummary());
            // Missed is total minus used: 2+3+2+1 = 8 and 1+1+0+0 = 2, so 6.
            Assert.Equal(6, stage.LootMissed());
            Assert.Equal(9, stage.Loot.Count);
        }

        [Fact]
        public void StageRecord_GainsAndStatsNeverGoNegative_AndAnAbsentEndReadsAsTheStart()
        {
            var stage = new StageRecord();
            var start = new PlayerSnapshot { Stats = { ["totalKills"] = 120 } };
            start.Items[(ItemIndex)0] = new ItemCounts(2, 0);
            var end = new PlayerSnapshot { Stats = { ["totalKills"] = 100 } };
            end.Items[(ItemIndex)0] = new ItemCounts(1, 0);
            end.Items[(ItemIndex)1] = new ItemCounts(1, 2);
            stage.Start[1] = start;
            stage.End[1] = end;
            stage.Start[2] = end;

            // Kills fell from 120 to 100, and the delta is held at 0 instead of −20.
            Assert.Equal(0, stage.StatDelta(1, "totalKills"));
            // Item 0 dropped from 2 to 1 and counts as nothing gained. Item 1 is new, with 1 and
            // 2, so 3 gained.
            Assert.Equal(new Dictionary<ItemIndex, int> { [(ItemIndex)1] = 3 }, stage.ItemsGained(1));
            // Player 2 has a start but no end, so the end reads as the start and nothing is
            // gained.
            Assert.Empty(stage.ItemsGained(2));
            Assert.Equal(0, stage.StatDelta(2, "totalKills"));
        }

        [Fact]
        public void StatFormatting_UsesSuffixesUnitsAndClock()
        {
            // Below ten thousand the number keeps its digit grouping. Above that it takes a
            // suffix: K and M with one decimal, and B here with two.
            Assert.Equal("9,876", TrackedStats.Compact(9876));
            Assert.Equal("12.3K", TrackedStats.Compact(12345));
            Assert.Equal("4.5M", TrackedStats.Compact(4_500_000));
            Assert.Equal("2.25B", TrackedStats.Compact(2_250_000_000));
            Assert.Equal("$12.3K", TrackedStats.Format(StatFormat.Gold, 12345));
            Assert.Equal("850 m", TrackedStats.Format(StatFormat.Distance, 850));
            Assert.Equal("12.3 km", TrackedStats.Format(StatFormat.Distance, 12345));
            // 125.9 seconds shows as 02:05, with the fraction dropped. 3725.9 seconds passes the
            // hour (3600 + 120 + 5) and gains an hour field. A negative duration shows as 00:00.
            Assert.Equal("02:05", TrackedStats.Format(StatFormat.Seconds, 125.9));
            Assert.Equal("1:02:05", TrackedStats.Duration(3725.9f));
            Assert.Equal("00:00", TrackedStats.Duration(-3f));
        }

        [Fact]
        public void Preview_ThatFailsToLoad_GivesNoPicture_SoTheStageNameStays()
        {
            var scene = new SceneDef { cachedName = "void", previewTextureReference = new AssetReference("scenes/void/preview") };
            bool loaded = false;

            // Get gives false while nothing is loaded. After a frame the callback has still not
            // run, and a second Get still gives false.
            Assert.False(MapPreviews.Get(scene, texture => loaded = true));
            Engine.RunFrame(0.1f);
            Assert.False(loaded);
            Assert.False(MapPreviews.Get(scene, texture => loaded = true));
        }

        /// <summary>
        /// Makes a purchasable object named by its token at (x, 0, z). It returns the interaction
        /// so callers can set its flags.
        /// </summary>
        private static PurchaseInteraction Spawn(string token, float x, float z)
        {
            var go = new GameObject(token);
            go.transform.position = new Vector3(x, 0f, z);
            PurchaseInteraction interaction = go.AddComponent<PurchaseInteraction>();
            interaction.displayNameToken = token;
            return interaction;
        }
    }
}
