/*
 * Checks that using an airship item turns it into a standing machine. The held item is first
 * thrown as its own entity, which later lands and gives way to the machine, and that machine
 * carries the item's stored name, tiers, fuel, visuals and fuel-slot contents. A second test
 * deploys an item with nothing stored and checks the defaults. Results are read from the client
 * copy, so they also show that the machine's watched attributes and inventory reach the client.
 */
using System.Linq;
using pelvirio.src.common;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class DeployTests
    {
        [Fact]
        public void TheThrownAirshipBecomesTheMachineWithTheItemsStoredValues()
        {
            HostRunner host = TestHost.Start();
            host.AddPlayer(TestHost.Player, "Rio");
            host.GiveRightHand(TestHost.Player, "pelvirio:machineflyingairshipv1");
            ItemStack item = host.ServerPlayer(TestHost.Player).Entity.RightHandItemSlot.Itemstack;
            // These values are written into the held server stack before the throw, and the
            // spawned machine must carry each of them.
            item.Attributes.SetString("vc-machine-visual-stored-name", "Cloudbreaker");
            item.Attributes.SetInt("vc-machine-tier-frame", 2);
            item.Attributes.SetInt("vc-machine-tier-engine", 1);
            item.Attributes.SetInt("vc-machine-tier-module", 3);
            item.Attributes.SetInt("vc-machine-fuel-burntimeactive", 30);
            item.Attributes.SetInt("vc-machine-fuel-energyactive", 12);
            item.Attributes.SetInt("vc-machine-fuel-durabilityactive", 90);
            item.Attributes.SetInt("vc-machine-visual-texture-frame", 4);
            item.Attributes.SetInt("vc-machine-visual-model-base", 1);
            // Fuel slot 0 is given as two keys, the stack itself and its item code; the machine's
            // inventory[0] is checked against both the server and the client copy below.
            item.Attributes.SetItemstack("vc-invslot0", new ItemStack(host.ServerWorld.GetItem(new AssetLocation("game:coke")), 5));
            item.Attributes.SetString("vc-nameslot0", "game:coke");

            // Using the item throws it: the hand empties and exactly one thrown entity exists at
            // once, while no machine exists yet.
            host.UseHeldItem(TestHost.Player, 1f);

            Assert.True(host.ServerPlayer(TestHost.Player).Entity.RightHandItemSlot.Empty);
            Entity thrown = Assert.Single(host.ServerEntities("pelvirio:entitythrownflyingairship"));
            // There is no machine after 40 ticks, and after 42 the machine stands and the thrown
            // entity is dead, so the landing falls on the 41st or 42nd tick.
            host.Ticks(40);
            Assert.Empty(host.ServerEntities("pelvirio:entitymachineflyingairshipv1"));
            host.Ticks(2);

            Assert.False(thrown.Alive);
            // Both smoke emitters of the thrown entity must start 0.25 below its X and 0.1 above
            // its Z, to six decimal places.
            foreach (Vec3d smokeAt in new[] { ((EntityThrownMachineFlyingVC)thrown).particlesSmoke1.MinPos, ((EntityThrownMachineFlyingVC)thrown).particlesSmoke2.MinPos })
            {
                Assert.Equal(thrown.Pos.X - 0.25, smokeAt.X, 6);
                Assert.Equal(thrown.Pos.Z + 0.1, smokeAt.Z, 6);
            }
            EntityMachineBaseVC machine = (EntityMachineBaseVC)Assert.Single(host.ServerEntities("pelvirio:entitymachineflyingairshipv1"));
            // Reading from the client copy shows that the watched attributes were synced, not only
            // set on the server.
            EntityMachineBaseVC copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal("Cloudbreaker", copy.GetName());
            // The owner attribute holds player1, not the player name Rio, which is expected in the
            // info text instead.
            Assert.Equal("player1", copy.WatchedAttributes.GetString("vc-machine-status-owner"));
            Assert.Equal(new[] { 2, 1, 3 }, new[] { copy.GetTierFrame(), copy.GetTierEngine(), copy.GetTierModule() });
            Assert.Equal(30, copy.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            Assert.Equal(12, copy.GetEnergyActive());
            Assert.Equal(90, copy.GetDurabilityActive());
            // The totals are worked out, not copied from the item: tiers 2, 1 and 3 give 150
            // energy and 166 durability, against 50 and 100 for the untiered airship in the next
            // test.
            Assert.Equal(150, copy.WatchedAttributes.GetInt("vc-machine-fuel-energytotal"));
            Assert.Equal(166, copy.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal"));
            Assert.Equal(4, copy.GetTextureFrame());
            Assert.Equal(1, copy.GetModelBase());
            Assert.Equal("5x game:coke", machine.inventory[0].ToString());
            Assert.Equal("5x game:coke", copy.inventory[0].ToString());
            Assert.Contains("Rio", copy.GetInfoText());
        }

        [Fact]
        public void AnAirshipWithoutStoredValuesStandsAsABasicMachine()
        {
            // Deploy places the item with nothing stored, so every value below is this variant's
            // default.
            var (host, machine) = TestHost.Deploy("pelvirio:machineflyingairshipv2");

            EntityMachineBaseVC copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            // The entity code follows the item code, machineflyingairshipv2 giving
            // entitymachineflyingairshipv2, and the variant attribute holds 2.
            Assert.Equal("pelvirio:entitymachineflyingairshipv2", machine.Code.ToString());
            Assert.Equal("Airship", copy.GetName());
            Assert.Equal(new[] { 0, 0, 0 }, new[] { copy.GetTierFrame(), copy.GetTierEngine(), copy.GetTierModule() });
            Assert.Equal(50, copy.WatchedAttributes.GetInt("vc-machine-fuel-energytotal"));
            Assert.Equal(100, copy.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal"));
            Assert.Equal(2, copy.WatchedAttributes.GetInt("vc-machine-machine-variant"));
            Assert.True(copy.inventory[0].Empty);
        }
    }
}
