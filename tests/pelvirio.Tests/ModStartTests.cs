/*
 * Starts a host and checks what both sides set up: the same two mod systems, one shared network
 * channel with 27 message types that each have a handler, item and entity classes, client-only
 * renderer classes, and a config file written with the values the mod holds. A second test shows
 * that a supplied config overrides only the keys it names. Because PelviRio.config is static and
 * shared by every host, test parallelization is turned off for the assembly.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using pelvirio.src.system;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class ModStartTests
    {
        [Fact]
        public void TheModStartsOnBothSidesWithItsChannelClassesAndConfig()
        {
            HostRunner host = TestHost.Start();

            // Names are sorted so that the order in which systems are registered does not matter.
            Assert.Equal(new[] { "NetworkHandlerVC", "PelviRio" }, host.ServerModSystems.Select(system => system.GetType().Name).OrderBy(name => name));
            Assert.Equal(new[] { "NetworkHandlerVC", "PelviRio" }, host.ClientModSystems.Select(system => system.GetType().Name).OrderBy(name => name));

            NetworkChannel serverChannel = host.Server.ServerNetwork.Channels["pelvirio-networkchannel"];
            NetworkChannel clientChannel = host.Client.ClientNetwork.Channels["pelvirio-networkchannel"];
            foreach (NetworkChannel channel in new[] { serverChannel, clientChannel })
            {
                Assert.Equal(27, channel.MessageTypes.Distinct().Count());
                // Matching sorted type lists mean that every registered message type has a handler
                // and no handler lacks a type.
                Assert.Equal(channel.MessageTypes.OrderBy(type => type.Name), channel.Handlers.Keys.OrderBy(type => type.Name));
            }
            Assert.Same(clientChannel, NetworkHandlerVC.clientChannel);

            // The client world is cast so both worlds fit one array and share the same checks.
            foreach (var world in new[] { host.ServerWorld, (GameWorld)host.ClientWorld })
            {
                Assert.Equal(12, world.ClassRegistry.ItemClasses.Count);
                Assert.Equal(new[] { "EntityMachineFlyingVC", "EntityThrownMachineFlyingVC" }, world.ClassRegistry.EntityClasses.Keys.OrderBy(name => name));
                Assert.Equal("ItemKitTierFrameVC", world.GetItem(new Vintagestory.API.Common.AssetLocation("pelvirio:machineupgradetierframe-2")).GetType().Name);
                Assert.DoesNotContain(((Vintagestory.API.Common.Logger)world.Logger).Lines, line => line.Contains("not registered") || line.Contains("not found"));
            }
            // Renderer classes are registered only on the client side.
            Assert.Empty(host.ServerWorld.ClassRegistry.EntityRendererClasses);
            Assert.Equal(new[] { "EntityMachineShapeRenderer", "EntityThrownShapeRenderer" }, host.ClientWorld.ClassRegistry.EntityRendererClasses.Keys.OrderBy(name => name));

            // The config folder starts empty, so this file was written by the mod, and its values
            // must agree with the static config.
            JObject written = JObject.Parse(File.ReadAllText(Path.Combine(host.Server.ConfigFolder, "pelvirio.json")));
            Assert.Equal(PelviRio.config.Charcoal_MaxBurnTime, (int)written["Charcoal_MaxBurnTime"]);
            Assert.True((bool)written["MaxAltitude_Restriction"]);
        }

        [Fact]
        public void AChangedConfigValueIsWhatTheModHolds()
        {
            // The host is not kept, because only the static config is checked.
            TestHost.Start("{ \"Charcoal_MaxBurnTime\": 7, \"MaxAltitude_Restriction\": false }");

            Assert.Equal(7, PelviRio.config.Charcoal_MaxBurnTime);
            Assert.False(PelviRio.config.MaxAltitude_Restriction);
            // Keys left out of the supplied JSON keep the default that a new PelviRioConfig holds.
            Assert.Equal(new PelviRioConfig().Coke_MaxBurnTime, PelviRio.config.Coke_MaxBurnTime);
        }
    }
}
