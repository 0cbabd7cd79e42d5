using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelvirio.Tests
{
    /// <summary>
    /// Starts the mod from the test's output folder, where its build puts it, with a fresh config folder
    /// </summary>
    public static class TestHost
    {
        public const string Player = "player1";

        /// <summary>
        /// Tests run one at a time because they read static state, such as PelviRio.config and
        /// NetworkHandlerVC.clientChannel, that each started host sets.
        /// </summary>
        public static HostRunner Start(string configJson = null)
        {
            // A new folder for every start, so one test's config never reaches another. It is
            // created only when a config is given.
            string configFolder = Path.Combine(Path.GetTempPath(), "pelvirio-tests-" + Guid.NewGuid().ToString("N"));
            if (configJson != null)
            {
                Directory.CreateDirectory(configFolder);
                File.WriteAllText(Path.Combine(configFolder, "pelvirio.json"), configJson);
            }
            return HostRunner.Start(AppContext.BaseDirectory, configFolder);
        }

        /// <summary>
        /// A started mod with one player who has thrown the airship item and waited until the machine stands
        /// </summary>
        public static (HostRunner host, Entity machine) Deploy(string itemCode = "pelvirio:machineflyingairshipv1", Action<ItemStack> storedValues = null, string configJson = null)
        {
            HostRunner host = Start(configJson);
            host.AddPlayer(Player, "Rio");
            host.GiveRightHand(Player, itemCode);
            // Applied to the held stack before the throw, so the values travel to the machine.
            storedValues?.Invoke(host.ServerPlayer(Player).Entity.RightHandItemSlot.Itemstack);
            host.UseHeldItem(Player, 1f);
            host.Ticks(45);
            // Single() fails unless exactly one airship of any version stands after the 45 ticks.
            Entity machine = host.ServerWorld.LoadedEntities.Values.Single(entity => entity.Code.Path.StartsWith("entitymachineflyingairship"));
            return (host, machine);
        }

        /// <summary>
        /// Returns null once the entity is gone from the client.
        /// </summary>
        public static Entity Client(this HostRunner host, Entity serverEntity)
        {
            return host.ClientCopy(serverEntity);
        }
    }
}
