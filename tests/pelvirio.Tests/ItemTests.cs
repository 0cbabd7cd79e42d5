/*
 * Checks the tooltip text a player reads while holding the mod's items, and the stats of a
 * standing admin airship. Each item goes into the right hand and may get stored values on the
 * server. After a tick its info text is read line by line and compared whole. Every line counts,
 * blank spacer lines included, so any added or moved line breaks the expected arrays.
 */
using System.Linq;
using pelvirio.src.common;
using Vintagestory.API.Common;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class ItemTests
    {
        const string P = TestHost.Player;

        /// <summary>
        /// The tooltip lines the player reads while holding the item, which the action may give its stored values on the server first
        /// </summary>
        static string[] InfoLines(HostRunner host, string code, System.Action<ItemStack> stored = null)
        {
            host.GiveRightHand(P, code);
            stored?.Invoke(host.ServerPlayer(P).Entity.RightHandItemSlot.Itemstack);
            // The tick lets the client see the new stack and any stored values before the text is
            // read.
            host.Tick();
            // Lines are split on LF and lose a trailing CR, so CRLF text compares the same; the
            // last piece is dropped, so each expected array holds every line but the final one.
            return host.HeldItemInfo(P).Split('\n').Select(line => line.TrimEnd('\r')).SkipLast(1).ToArray();
        }

        [Fact]
        public void TheAdminAirshipStandsWithAllTiersThreeAndFullEnergyAndDurability()
        {
            // The v0 item deploys an admin airship with every tier at 3 and energy and durability
            // full, active equal to total at 200.
            var (host, machine) = TestHost.Deploy("pelvirio:machineflyingairshipv0");

            EntityMachineBaseVC copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal("pelvirio:entitymachineflyingairshipv0", machine.Code.ToString());
            Assert.Equal(new[] { 3, 3, 3 }, new[] { copy.GetTierFrame(), copy.GetTierEngine(), copy.GetTierModule() });
            Assert.Equal(new[] { 200, 200 }, new[] { copy.GetEnergyActive(), copy.WatchedAttributes.GetInt("vc-machine-fuel-energytotal") });
            Assert.Equal(new[] { 200, 200 }, new[] { copy.GetDurabilityActive(), copy.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal") });
        }

        [Fact]
        public void HeldItemsShowTheirNamesAndHelpFromTheLangFile()
        {
            HostRunner host = TestHost.Start();
            host.AddPlayer(P, "Rio");

            // The same host serves every call, and each InfoLines call replaces the stack in hand
            // before reading.
            string[] airship = InfoLines(host, "pelvirio:machineflyingairshipv1", stack =>
            {
                stack.Attributes.SetString("vc-machine-visual-stored-name", "Cloudbreaker");
                stack.Attributes.SetInt("vc-machine-tier-frame", 2);
                stack.Attributes.SetInt("vc-machine-tier-engine", 0);
                stack.Attributes.SetInt("vc-machine-tier-module", 3);
                stack.Attributes.SetItemstack("vc-invslot0", new ItemStack(host.ServerWorld.GetItem(new AssetLocation("game:coke")), 5));
                stack.Attributes.SetString("vc-nameslot0", "game:coke");
                stack.Attributes.SetString("vc-gooditemname", "Coke");
                stack.Attributes.SetInt("vc-gooditemsize", 5);
            });
            string[] admin = InfoLines(host, "pelvirio:machineflyingairshipv0");
            string[] tierKit = InfoLines(host, "pelvirio:machineupgradetierframe-2");
            string[] repairKit = InfoLines(host, "pelvirio:kitrepair-energy");
            string[] adminKit = InfoLines(host, "pelvirio:kitadmin-tier");
            string[] pellets = InfoLines(host, "pelvirio:machinepellets");

            // A tier stored as 0 reads Basic and the others print their number; the fuel line
            // reads Coke x 5, matching the stored good item name and size.
            Assert.Equal(new[] { "Airship", "Place to deploy the airship", " ", "Machine Name: Cloudbreaker", " ",
                "Frame Tier: 2", "Engine Tier: Basic", "Module Tier: 3", " ", "* Fuel Slot : Coke x 5" }, airship);
            // The admin airship adds an Admin airship line of its own and shows the default name
            // Airship with all tiers at 3.
            Assert.Equal(new[] { "Admin airship", "Place to deploy the airship", "Admin airship", " ", "Machine Name: Airship", " ",
                "Frame Tier: 3", "Engine Tier: 3", "Module Tier: 3" }, admin);
            Assert.Equal(new[] { "Frame upgrade kit, tier 2", "Frame upgrade, tier 2", "Use on a machine to upgrade its frame", "Requires frame tier 1" }, tierKit);
            Assert.Equal(new[] { "Energy repair kit", "Restores machine energy" }, repairKit);
            // Blank lines here are empty strings, unlike the single-space spacers in the airship
            // text.
            Assert.Equal(new[] { "Admin tier kit", "Admin kit", "", "", "- Admin only" }, adminKit);
            Assert.Equal(new[] { "Machine pellets", "Fuel for machines", "" }, pellets);
            // No line may show a raw pelvirio: code, so every name and help text must resolve
            // through the lang file.
            Assert.DoesNotContain(new[] { airship, admin, tierKit, repairKit, adminKit, pellets }.SelectMany(lines => lines), line => line.Contains("pelvirio:"));
        }

        [Fact]
        public void AnAirshipWithoutStoredValuesShowsItsDefaultNameBasicTiersAndNoFuelLine()
        {
            HostRunner host = TestHost.Start();
            host.AddPlayer(P, "Rio");

            string[] plain = InfoLines(host, "pelvirio:machineflyingairshipv2");
            string[] fuelNameOnly = InfoLines(host, "pelvirio:machineflyingairshipv2", stack => stack.Attributes.SetString("vc-nameslot0", "game:coke"));
            string[] tiersOnly = InfoLines(host, "pelvirio:machineflyingairshipv2", stack => stack.Attributes.SetInt("vc-machine-tier-engine", 0));
            string[] adminTiersOnly = InfoLines(host, "pelvirio:machineflyingairshipv0", stack => stack.Attributes.SetInt("vc-machine-tier-engine", 3));

            // With nothing stored, every tier reads Basic and the name falls back to Airship.
            Assert.Equal(new[] { "Airship", "Place to deploy the airship", " ", "Machine Name: Airship", " ",
                "Frame Tier: Basic", "Engine Tier: Basic", "Module Tier: Basic" }, plain);
            // Neither a fuel slot name alone nor an explicit engine tier of 0 changes the text
            // from the plain one.
            Assert.Equal(plain, fuelNameOnly);
            Assert.Equal(plain, tiersOnly);
            // Storing only an engine tier on the admin item still leaves the default name.
            Assert.Contains("Machine Name: Airship", adminTiersOnly);
        }
    }
}
