/*
 * Checks the mod's kits used on a standing airship: tier upgrade kits, energy and durability
 * repair kits, and admin kits. Machine deploys a basic airship and lets the caller set stored item
 * values before the deploy and watched attributes after it, then ticks so the client copy follows.
 * UseKit sets sneaking, aims the player, fills the hand and uses the held kit. Results come from
 * the client side: the machine's watched attributes, the count left in the player's hand and the
 * player's chat messages, so each test checks both the effect and whether the kit was spent.
 */
using System;
using System.Linq;
using pelvirio.src.common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class KitTests
    {
        const string P = TestHost.Player;
        static readonly string[] Parts = { "frame", "engine", "module" };

        /// <summary>
        /// A standing basic airship, its server copy set up by the action, the client copy following
        /// </summary>
        static (HostRunner host, Entity machine) Machine(Action<ITreeAttribute> state = null, Action<Vintagestory.API.Common.ItemStack> storedValues = null)
        {
            var (host, machine) = TestHost.Deploy(storedValues: storedValues);
            // The state is written to the server's watched attributes, and the tick that follows
            // carries it to the client copy.
            state?.Invoke(machine.WatchedAttributes);
            host.Tick();
            return (host, machine);
        }

        /// <summary>
        /// The player takes n of the kit, sneaks (or not), looks at the machine (or at nothing), uses the kit, and the client follows
        /// </summary>
        static void UseKit(HostRunner host, Entity machine, string code, int n = 1, bool sneak = true, bool releasedEarly = false)
        {
            host.SetControls(P, c => c.Sneak = sneak);
            // A null machine leaves the player looking at nothing.
            host.LookAt(P, machine);
            host.GiveRightHand(P, code, n);
            // With releasedEarly the use is let go early, which the tier test expects to change
            // nothing.
            host.UseHeldItem(P, 0.5f, releasedEarly);
            host.Tick();
        }

        static int[] Tiers(EntityMachineBaseVC copy) => new[] { copy.GetTierFrame(), copy.GetTierEngine(), copy.GetTierModule() };

        /// <summary>
        /// Counts the client player's hand and gives 0 when the slot is empty.
        /// </summary>
        static int InHand(HostRunner host) => host.ClientPlayer(P).Entity.RightHandItemSlot.Itemstack?.StackSize ?? 0;

        static int Watched(HostRunner host, Entity machine, string key) => host.ClientCopy(machine).WatchedAttributes.GetInt(key);

        // D9 //

        [Fact]
        public void ATierKitRaisesItsPartFromTheTierBelowAndIsUsedOnce()
        {
            foreach (string part in Parts)
            {
                for (int tier = 1; tier <= 3; tier++)
                {
                    // Each part and tier starts on a fresh host with that part one tier below the
                    // kit, for example engine at 1 for the engine-2 kit.
                    var (host, machine) = Machine(attributes => attributes.SetInt("vc-machine-tier-" + part, tier - 1));

                    // Released early, the kit must leave the tier unchanged and both kits in hand.
                    UseKit(host, machine, "pelvirio:machineupgradetier" + part + "-" + tier, 2, releasedEarly: true);
                    Assert.Equal(new[] { tier - 1, 2 }, new[] { Watched(host, machine, "vc-machine-tier-" + part), InHand(host) });

                    // GiveRightHand fills the hand with two again, so the 1 left after the full
                    // use shows exactly one kit spent.
                    UseKit(host, machine, "pelvirio:machineupgradetier" + part + "-" + tier, 2);

                    // Only the upgraded part moves and the other two stay at 0, for example {0, 2,
                    // 0} for the engine-2 kit.
                    Assert.Equal(Parts.Select(other => other == part ? tier : 0), Tiers((EntityMachineBaseVC)host.ClientCopy(machine)));
                    Assert.Equal(1, InHand(host));
                    // The message capitalises the part, as in Engine upgraded to tier 2, and a
                    // single message shows that the early release sent none.
                    Assert.Equal(char.ToUpper(part[0]) + part.Substring(1) + " upgraded to tier " + tier, Assert.Single(host.ChatMessages(P)));
                }
            }
        }

        [Fact]
        public void ATierKitOfTheWrongTierIsRefusedAndChangesNothing()
        {
            foreach (string part in Parts)
            {
                // A tier-3 kit on a tier-1 part would skip a tier, so it is refused: the one kit
                // stays in hand and the chat names the part.
                var (host, machine) = Machine(attributes => attributes.SetInt("vc-machine-tier-" + part, 1));

                UseKit(host, machine, "pelvirio:machineupgradetier" + part + "-3");

                Assert.Equal(1, Watched(host, machine, "vc-machine-tier-" + part));
                Assert.Equal(1, InHand(host));
                Assert.Equal("Can't upgrade this " + part, Assert.Single(host.ChatMessages(P)));
            }
        }

        [Fact]
        public void NoKitActsUnlessTheSneakingPlayerLooksAtAWorkingMachine()
        {
            string[] kits = { "pelvirio:machineupgradetierframe-1", "pelvirio:machineupgradetierengine-1", "pelvirio:machineupgradetiermodule-1",
                "pelvirio:kitrepair-energy", "pelvirio:kitrepair-durability", "pelvirio:kitadmin-tier", "pelvirio:kitadmin-max", "pelvirio:kitadmin-expansion" };
            foreach (string kit in kits)
            {
                // Durability at 50, under the basic total of 100, gives the durability kit work to
                // do, so a kit acting wrongly would show in the snapshot.
                var (host, machine) = Machine(attributes => attributes.SetInt("vc-machine-fuel-durabilityactive", 50));
                // The whole watched-attribute tree as text is the snapshot compared after both
                // uses.
                string before = host.ClientCopy(machine).WatchedAttributes.ToString();

                // The first use aims at nothing; the second aims at the machine without sneaking.
                UseKit(host, null, kit);
                UseKit(host, machine, kit, sneak: false);

                // Without sneaking, the use on the machine mounts the player on it, yet the
                // attributes must still match the snapshot and the kit stays unspent.
                Assert.Same(machine, host.ServerPlayer(P).Entity.MountedOn);

                Assert.Equal(before, host.ClientCopy(machine).WatchedAttributes.ToString());
                Assert.Equal(1, InHand(host));
                Assert.Empty(host.ChatMessages(P));
            }

            foreach (string part in Parts)
            {
                // A broken machine refuses tier kits silently: no tier change, no kit spent, no
                // chat.
                var (host, machine) = Machine(attributes => attributes.SetBool("vc-machine-status-broken", true));

                UseKit(host, machine, "pelvirio:machineupgradetier" + part + "-1");

                Assert.Equal(0, Watched(host, machine, "vc-machine-tier-" + part));
                Assert.Equal(1, InHand(host));
                Assert.Empty(host.ChatMessages(P));
            }
        }

        // D10 //

        [Fact]
        public void TheEnergyKitAddsTwentyFiveEnergyAndIsUsedUp()
        {
            var (host, machine) = Machine(attributes => attributes.SetInt("vc-machine-fuel-energyactive", 10));

            UseKit(host, machine, "pelvirio:kitrepair-energy");

            // 10 energy plus 25 gives 35 while the total stays at the basic 50, and the single kit
            // is spent, so the hand empties.
            Assert.Equal(35, Watched(host, machine, "vc-machine-fuel-energyactive"));
            Assert.Equal(50, Watched(host, machine, "vc-machine-fuel-energytotal"));
            Assert.True(host.ClientPlayer(P).Entity.RightHandItemSlot.Empty);
            Assert.Equal(new[] { "Energy restored" }, host.ChatMessages(P));
        }

        [Fact]
        public void TheDurabilityKitAddsTwentyFiveDurabilityAndIsUsedUp()
        {
            var (host, machine) = Machine(attributes => attributes.SetInt("vc-machine-fuel-durabilityactive", 40));

            UseKit(host, machine, "pelvirio:kitrepair-durability");

            // 40 durability plus 25 gives 65 out of the total of 100.
            Assert.Equal(65, Watched(host, machine, "vc-machine-fuel-durabilityactive"));
            Assert.Equal(100, Watched(host, machine, "vc-machine-fuel-durabilitytotal"));
            Assert.True(host.ClientPlayer(P).Entity.RightHandItemSlot.Empty);
            Assert.Equal(new[] { "Durability restored" }, host.ChatMessages(P));
        }

        [Fact]
        public void RepairKitsFillOnlyUpToTheTotalAndAreRefusedByAFullMachine()
        {
            foreach (string kind in new[] { "energy", "durability" })
            {
                string key = "vc-machine-fuel-" + kind + "active";
                // Active is set 10 under the total read from the same attributes, so the kit's 25
                // would overshoot; for energy that is 40 of 50.
                var (host, machine) = Machine(attributes => attributes.SetInt(key, attributes.GetInt("vc-machine-fuel-" + kind + "total") - 10));
                int total = Watched(host, machine, "vc-machine-fuel-" + kind + "total");

                UseKit(host, machine, "pelvirio:kitrepair-" + kind, 2);
                // The active value stops at the total, 50 rather than 65 for energy, and one of
                // the two kits is spent.
                Assert.Equal(total, Watched(host, machine, key));
                Assert.Equal(1, InHand(host));

                // A second use on the now full machine is refused: the hand holds the 2 just
                // given, and the refusal follows the restore message in chat.
                UseKit(host, machine, "pelvirio:kitrepair-" + kind, 2);
                Assert.Equal(total, Watched(host, machine, key));
                Assert.Equal(2, InHand(host));
                Assert.Equal(new[] { kind == "energy" ? "Energy restored" : "Durability restored", "This machine doesn't need that kit" }, host.ChatMessages(P));
            }
        }

        // D11 //

        [Fact]
        public void TheAdminTierKitSetsAllTiersToThree()
        {
            var (host, machine) = Machine();

            UseKit(host, machine, "pelvirio:kitadmin-tier");

            // From the basic airship's tiers of 0 all three go to 3, and the admin kit is not
            // spent.
            Assert.Equal(new[] { 3, 3, 3 }, Tiers((EntityMachineBaseVC)host.ClientCopy(machine)));
            Assert.Equal(1, InHand(host));
        }

        [Fact]
        public void TheAdminMaxKitMendsABrokenMachineAtTopTiersAndKeepsItsName()
        {
            // The stored name goes in through the item before the deploy, and the broken flag is
            // set on the deployed machine.
            var (host, machine) = Machine(attributes => attributes.SetBool("vc-machine-status-broken", true),
                stack => stack.Attributes.SetString("vc-machine-visual-stored-name", "Cloudbreaker"));

            UseKit(host, machine, "pelvirio:kitadmin-max");

            EntityMachineBaseVC copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            // The machine is mended, its tiers are at 3, its stored name is kept and the kit is
            // still in hand.
            Assert.False(copy.IsBroken());
            Assert.Equal(new[] { 3, 3, 3 }, Tiers(copy));
            Assert.Equal("Cloudbreaker", copy.GetName());
            Assert.Equal(1, InHand(host));
        }

        [Fact]
        public void TheAdminExpansionKitReachesTheServerAndChangesNothing()
        {
            var (host, machine) = Machine();
            string before = host.ClientCopy(machine).WatchedAttributes.ToString();

            UseKit(host, machine, "pelvirio:kitadmin-expansion");

            // The expansion kit is used like the others, yet it leaves the attributes as they
            // were, is not spent and sends no message.
            Assert.Equal(before, host.ClientCopy(machine).WatchedAttributes.ToString());
            Assert.Equal(1, InHand(host));
            Assert.Empty(host.ChatMessages(P));
        }
    }
}
