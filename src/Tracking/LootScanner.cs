/*
 * Counts a stage's loot by scanning the live scene for active purchase interactables and barrels,
 * and merges the findings into stage.Loot keyed by Unity instance ID. Tokens that match an ignore
 * pattern are dropped. Tokens containing "TERMINAL" are grouped by ClusterShops so that each group
 * is recorded as one shop entry. All other interactables are recorded with the category that
 * Classify picks. Record only ever sets Used, so a looted entry stays looted across repeated
 * scans, and any earlier entry missing from the current pass is also marked used. A final scan
 * also logs a summary and any uncategorised tokens, and any exception is logged once under the
 * "loot-scan" key.
 */
using System;
using System.Collections.Generic;
using RoR2;
using StageDebrief.Core;
using StageDebrief.Data;
using UnityEngine;

namespace StageDebrief.Tracking
{
// Counts loot by scanning purchasable interactables and barrels.
// Loot recorded earlier in the stage that can no longer be found counts as used.
internal static class LootScanner
{
    /// <summary>
    /// Matched by substring in IsIgnored, not as whole tokens, so a pattern found anywhere in the
    /// upper-cased token excludes that interactable.
    /// </summary>
    private static readonly string[] Ignored =
    {
        "DUPLICATOR", "SCRAPPER", "SHRINE_CLEANSE", "NEWT", "TELEPORTER", "PORTAL",
        "MOON", "BAZAAR", "LUNAR_TERMINAL", "LUNAR_REROLL", "SEER", "COLOSSUS",
        "ACCESS_CODES", "FAN",
    };

    // The shop renders as many PurchaseInteraction terminals (one per displayed item) but is only one shop.
    private const float ShopClusterRadius = 12f;

    /// <summary>
    /// Can be called many times during a stage; each call merges into the same stage.Loot. The
    /// final flag only adds logging.
    /// </summary>
    public static void Scan(StageRecord stage, bool final)
    {
        if (stage == null) return;
        try
        {
            // Holds every ID recorded in this pass. The disappearance rule at the end of Scan
            // reads it.
            HashSet<int> seen = new HashSet<int>();
            List<PurchaseInteraction> terminals = new List<PurchaseInteraction>();
            foreach (PurchaseInteraction interaction in UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>())
            {
                // A destroyed Unity object tests false here. An inactive one is skipped, so it is
                // not added to seen and any earlier entry for it becomes used.
                if (!interaction || !interaction.gameObject.activeInHierarchy) continue;
                // A null token becomes empty. An empty string contains no pattern, so the item is
                // not ignored and goes on to Classify.
                string token = (interaction.displayNameToken ?? "").ToUpperInvariant();
                if (IsIgnored(token)) continue;
                // The ignore check runs first, so "LUNAR_TERMINAL" never reaches shop clustering.
                if (token.Contains("TERMINAL"))
                {
                    terminals.Add(interaction);   // shops are clustered below
                    continue;
                }

                int id = interaction.GetInstanceID();
                seen.Add(id);
                // An interaction that is no longer available counts as used.
                Record(stage, id, Classify(interaction, token), token, used: !interaction.available);
            }

            foreach (List<PurchaseInteraction> cluster in ClusterShops(terminals))
            {
                // Keying on the smallest member ID makes the key independent of the order
                // FindObjectsOfType returns; for IDs -120, -98 and -134 the key is -134.
                int id = cluster[0].GetInstanceID();
                foreach (PurchaseInteraction member in cluster) id = Math.Min(id, member.GetInstanceID());
                // A shop counts as used only once every terminal in its cluster is unavailable.
                bool anyAvailable = false;
                foreach (PurchaseInteraction member in cluster)
                {
                    anyAvailable |= member.available;
                }
                seen.Add(id);
                // ClusterShops groups only identical tokens, so the first member's token stands
                // for the whole cluster.
                Record(stage, id, LootCategory.Shops, (cluster[0].displayNameToken ?? "").ToUpperInvariant(), !anyAvailable);
            }

            foreach (BarrelInteraction barrel in UnityEngine.Object.FindObjectsOfType<BarrelInteraction>())
            {
                if (!barrel || !barrel.gameObject.activeInHierarchy) continue;
                int id = barrel.GetInstanceID();
                seen.Add(id);
                Record(stage, id, LootCategory.Barrels, "BARREL", barrel.Networkopened);
            }

            // Loot that was recorded before but is gone now was opened (or destroyed).
            foreach (KeyValuePair<int, LootEntry> pair in stage.Loot)
            {
                // An entry from an earlier scan that no pass found this time is treated as opened
                // or destroyed.
                if (!seen.Contains(pair.Key))
                {
                    pair.Value.Used = true;
                }
            }

            // Set even when nothing was found.
            stage.LootScanned = true;
            if (final)
            {
                LogOtherTokens(stage);
                Log.Info("Loot on " + stage.SceneName + ": " +
                         string.Join(", ", stage.LootSummary().ConvertAll(l => string.Format("{0} {1}/{2}", l.Category, l.Used, l.Present))) +
                         string.Format(" (missed {0})", stage.LootMissed()));
            }
        }
        catch (Exception e) { Log.ErrorOnce("loot-scan", e); }
    }

    /// <summary>
    /// The first sighting of an ID fixes its category and token. A duplicate ID keeps the first
    /// values, and Used can only move from false to true.
    /// </summary>
    private static void Record(StageRecord stage, int id, LootCategory category, string token, bool used)
    {
        if (!stage.Loot.TryGetValue(id, out LootEntry entry))
        {
            entry = new LootEntry { Category = category, Token = token };
            stage.Loot[id] = entry;
        }
        entry.Used |= used;
    }

    private static bool IsIgnored(string token)
    {
        foreach (string pattern in Ignored) if (token.Contains(pattern)) return true;
        return false;
    }

    /// <summary>
    /// Order decides ties: a token containing both "DRONE" and "SHRINE" counts as Drones. Barrel
    /// tokens on purchase interactions go to Chests, not Barrels.
    /// </summary>
    private static LootCategory Classify(PurchaseInteraction interaction, string token)
    {
        if (interaction.isDrone || token.Contains("DRONE") || token.Contains("TURRET")) return LootCategory.Drones;
        if (interaction.isShrine || interaction.isGoldShrine || token.Contains("SHRINE")) return LootCategory.Shrines;
        if (token.Contains("CHEST") || token.Contains("LOCKBOX") || token.Contains("BARREL") || token.Contains("CACHE"))
            return LootCategory.Chests;
        return LootCategory.Other;
    }

    /// <summary>
    /// Greedy single pass. Each terminal joins the first cluster that has an identical token and
    /// whose first member is within 12 units, and distance is measured only to that seed. For
    /// terminals 10 units apart in a row at 0, 10 and 20, the third is 20 from the seed (400 &gt;
    /// 144) and starts a new cluster.
    /// </summary>
    private static List<List<PurchaseInteraction>> ClusterShops(List<PurchaseInteraction> terminals)
    {
        List<List<PurchaseInteraction>> clusters = new List<List<PurchaseInteraction>>();
        foreach (PurchaseInteraction terminal in terminals)
        {
            Vector3 position = terminal.transform.position;
            List<PurchaseInteraction> home = null;
            foreach (List<PurchaseInteraction> cluster in clusters)
            {
                // The raw tokens are compared exactly, with case, not upper-cased.
                if (cluster[0].displayNameToken != terminal.displayNameToken) continue;
                // Squared lengths are compared (radius 12 gives 144), which avoids a square root.
                if ((cluster[0].transform.position - position).sqrMagnitude <= ShopClusterRadius * ShopClusterRadius)
                {
                    home = cluster;
                    break;
                }
            }
            // No cluster matched, so this terminal becomes the seed of a new one.
            if (home == null)
            {
                home = new List<PurchaseInteraction>();
                clusters.Add(home);
            }
            home.Add(terminal);
        }
        return clusters;
    }

    // Logs the tokens of interactables that fit no category.
    private static void LogOtherTokens(StageRecord stage)
    {
        // SortedSet removes duplicate tokens and sorts them alphabetically for the log line.
        SortedSet<string> other = new SortedSet<string>();
        foreach (LootEntry entry in stage.Loot.Values) if (entry.Category == LootCategory.Other) other.Add(entry.Token);
        if (other.Count > 0)
            Log.Info("Uncategorised interactables on " + stage.SceneName + " (not counted): " + string.Join(", ", other));
    }
}
}
