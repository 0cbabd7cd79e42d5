/*
 * Registers the mod's item classes, its entity classes and, on the client, its two entity
 * renderers under string names, and loads the settings that the machines read. Start runs on both
 * sides: it reads pelvirio.json into the static config field, and when nothing can be read it
 * writes a default file. After that it registers the items and entities, and StartClientSide then
 * adds the renderer classes.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using pelvirio.src.client;
using pelvirio.src.common;
using pelvirio.src.common.entity;
using pelvirio.src.common.item;

namespace pelvirio
{
    public class PelviRio : ModSystem
    {
        /// <summary>
        /// Every Start call assigns this field. When server and client run in one process, both
        /// sides write to it and share the value.
        /// </summary>
        public static PelviRioConfig config;

        public override bool ShouldLoad(EnumAppSide side)
        {
            // Loads on both sides, so both server and client register the items and entities.
            return true;
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            config = api.LoadModConfig<PelviRioConfig>("pelvirio.json");
            // LoadModConfig gives null when no pelvirio.json exists. The defaults are then used
            // and stored, so the file can be edited for the next start.
            if (config == null)
            {
                config = new PelviRioConfig();
                api.StoreModConfig(config, "pelvirio.json");
            }

            api.RegisterItemClass("ItemAirshipVC", typeof(ItemAirshipVC));
            api.RegisterItemClass("ItemAirshipAdminVC", typeof(ItemAirshipAdminVC));
            api.RegisterItemClass("ItemGenericVC", typeof(ItemGenericVC));
            api.RegisterItemClass("ItemKitAdminExpansionVC", typeof(ItemKitAdminExpansionVC));
            api.RegisterItemClass("ItemKitAdminMaxVC", typeof(ItemKitAdminMaxVC));
            api.RegisterItemClass("ItemKitAdminTierVC", typeof(ItemKitAdminTierVC));
            api.RegisterItemClass("ItemKitDurabilityVC", typeof(ItemKitDurabilityVC));
            api.RegisterItemClass("ItemKitEnergyVC", typeof(ItemKitEnergyVC));
            api.RegisterItemClass("ItemKitTierEngineVC", typeof(ItemKitTierEngineVC));
            api.RegisterItemClass("ItemKitTierFrameVC", typeof(ItemKitTierFrameVC));
            api.RegisterItemClass("ItemKitTierModuleVC", typeof(ItemKitTierModuleVC));

            api.RegisterEntity("EntityMachineFlyingVC", typeof(EntityMachineFlyingVC));
            api.RegisterEntity("EntityThrownMachineFlyingVC", typeof(EntityThrownMachineFlyingVC));
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);

            api.RegisterEntityRendererClass("EntityMachineShapeRenderer", typeof(EntityMachineShapeRenderer));
            api.RegisterEntityRendererClass("EntityThrownShapeRenderer", typeof(EntityThrownShapeRenderer));
        }
    }

    /// <summary>
    /// Is serialized to pelvirio.json, with the field names as the JSON keys. Renaming a field
    /// means an existing file no longer sets it, and the field keeps its default.
    /// </summary>
    public class PelviRioConfig
    {
        // stops the machines from climbing past the altitude of their module tier
        public bool MaxAltitude_Restriction = true;

        // burn time of one piece of fuel, in seconds
        public int Charcoal_MaxBurnTime = 40;
        public int Browncoal_MaxBurnTime = 30;
        public int Blackcoal_MaxBurnTime = 40;
        public int Anthracite_MaxBurnTime = 50;
        public int Coke_MaxBurnTime = 60;
        public int MachinePellets_MaxBurnTime = 80;
    }
}
