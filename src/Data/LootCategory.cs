/*
 * Names six categories of loot source for the Data namespace.
 */
namespace StageDebrief.Data
{
    public enum LootCategory
    {
        Chests,
        Shops,
        Drones,
        Shrines,
        Barrels,
        Other
    }
}
