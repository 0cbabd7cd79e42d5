/*
 * Aboard holds shared setup and helpers. Start deploys the airship, waits, aims the player at it
 * and uses the held item twice, once to mount and once to open the dialog, then returns the one
 * opened dialog. Flying adds charcoal and power on top of Start. Its extensions find dialog
 * composers, grids and buttons, feed fuel through the mouse slot, and read or write watched
 * attributes under the "vc-machine-" prefix. MachineTests uses these to cover boarding, storage
 * size, fuel burning and energy, durability breakdown, conversion to an item, model upgrades and
 * repair.
 */
using System;
using System.Linq;
using pelvirio.src.common;
using pelvirio.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    /// <summary>
    /// A deployed airship with the player aboard and its dialog open, and what a player does with it
    /// </summary>
    public static class Aboard
    {
        /// <summary>
        /// Same player id that TestHost.Deploy adds and hands the airship to.
        /// </summary>
        public const string P = TestHost.Player;

        /// <summary>
        /// The 30 ticks come before aiming at the machine. Order matters: the first use mounts the
        /// player and the second opens the dialog. Single throws unless exactly one dialog is open.
        /// </summary>
        public static (HostRunner host, EntityMachineBaseVC machine, GuiDialog dialog) Start(Action<ItemStack> stored = null, string config = null)
        {
            var (host, machine) = TestHost.Deploy(storedValues: stored, configJson: config);
            host.Ticks(30);
            host.LookAt(P, machine);
            host.UseHeldItem(P, 0.1f);
            host.UseHeldItem(P, 0.1f);
            return (host, (EntityMachineBaseVC)machine, host.OpenedDialogs.Single());
        }

        /// <summary>
        /// Aboard, fuelled with charcoal through the dialog and powered on
        /// </summary>
        public static (HostRunner host, EntityMachineBaseVC machine, GuiDialog dialog) Flying(Action<ItemStack> stored = null, string config = "{ \"Charcoal_MaxBurnTime\": 100 }", int pieces = 4)
        {
            // The default config makes charcoal burn 100 seconds, and the half-second tick after
            // power on lets the first piece start burning.
            var run = Start(stored, config);
            run.host.Fuel(run.dialog, "game:charcoal", pieces);
            run.dialog.MainComposer().ClickButton("OnTogglePower");
            run.host.Tick(0.5f);
            return run;
        }

        public static GuiComposer MainComposer(this GuiDialog dialog) => dialog.Composers["vc-machinedialog-main"];

        public static GuiComposer Overlay(this GuiDialog dialog) => dialog.Composers["vc-machinedialog-main-overlay"];

        /// <summary>
        /// Single throws unless exactly one slot grid has that key. The result is the list of slot
        /// numbers that grid shows.
        /// </summary>
        public static int[] Grid(this GuiDialog dialog, string key) => dialog.MainComposer().Elements.Single(e => e.Kind == "slotgrid" && e.Key == key).Slots;

        /// <summary>
        /// Buttons are identified by the names of their handler methods, so a prefix selects a
        /// family such as the texture buttons.
        /// </summary>
        public static string[] Buttons(this GuiDialog dialog, string prefix) => dialog.MainComposer().Elements.Where(e => e.Kind == "button").Select(e => e.Handler.Method.Name).Where(name => name.StartsWith(prefix)).ToArray();

        /// <summary>
        /// The item goes into the player's mouse slot first and is then put into the chosen grid
        /// slot. The return value is whether the put succeeded, and the following tick lets the
        /// result settle on both sides.
        /// </summary>
        public static bool Fuel(this HostRunner host, GuiDialog dialog, string code, int quantity, string grid = "fuelSlotVC", int slot = 0)
        {
            host.GiveMouseSlot(P, code, quantity);
            bool put = dialog.MainComposer().PutIntoSlot(grid, slot, host.ClientPlayer(P).InventoryManager.MouseItemSlot, quantity);
            host.Tick();
            return put;
        }

        /// <summary>
        /// Stores values on the airship item before it is thrown
        /// </summary>
        public static Action<ItemStack> Stored(params (string key, int value)[] values) => stack =>
        {
            // Keys get the same "vc-machine-" prefix that Get and Set use, so stored item values
            // and entity attributes share key names.
            foreach (var (key, value) in values) stack.Attributes.SetInt("vc-machine-" + key, value);
        };

        public static int Get(this Entity machine, string key) => machine.WatchedAttributes.GetInt("vc-machine-" + key);

        /// <summary>
        /// Writes go to whichever entity is passed. Tests pass the server entity and tick
        /// afterwards so the client copy catches up.
        /// </summary>
        public static void Set(this Entity machine, string key, int value) => machine.WatchedAttributes.SetInt("vc-machine-" + key, value);

        public static void Set(this Entity machine, string key, bool value) => machine.WatchedAttributes.SetBool("vc-machine-" + key, value);
    }

    public class MachineTests
    {
        const string P = Aboard.P;

        /// <summary>
        /// Item values are stored before the throw. The first use mounts the player on both sides
        /// without a dialog, and the second use opens the machine dialog.
        /// </summary>
        [Fact]
        public void InteractingBoardsTheMachineThenOpensItsDialog()
        {
            var (host, machine) = TestHost.Deploy(storedValues: Aboard.Stored(("tier-frame", 2), ("tier-engine", 1), ("tier-module", 3), ("fuel-durabilityactive", 83)));
            host.LookAt(P, machine);

            host.UseHeldItem(P, 0.1f);

            EntityPlayer rider = host.ServerPlayer(P).Entity, clientRider = host.ClientPlayer(P).Entity;
            var copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.True(rider.MountedOn == machine && ((EntityMachineBaseVC)machine).MountedBy == rider);
            Assert.True(clientRider.MountedOn == copy && copy.MountedBy == clientRider);
            Assert.Empty(host.OpenedDialogs);

            host.UseHeldItem(P, 0.1f);

            GuiDialog dialog = Assert.Single(host.OpenedDialogs);
            Assert.Equal("GuiDialogMachine", dialog.GetType().Name);
            Assert.Equal(new[] { "Health : 20 / 20", "Energy : 0 / 150", "Durability : 50%", "Active fuel", "Total fuel time", "---" }, dialog.Overlay().Texts.Distinct());
            Assert.Equal(new[] { "Frame : Tier 2", "Engine : Tier 1", "Module : Tier 3" }, dialog.MainComposer().Texts.Where(text => text.Contains(" : Tier ")));
            // 16 storage slots match module tier 3 under the 4 + 4 × tier rule tested next.
            Assert.Equal(Enumerable.Range(1, 16), dialog.Grid("storageSlot"));

            dialog.MainComposer().ClickTab(1);

            Assert.Contains("Customize menu : Flying machine", dialog.MainComposer().Texts);
            Assert.Contains("vc-chatinput", dialog.MainComposer().Elements.Where(e => e.Kind == "chatinput").Select(e => e.Key));
            Assert.Equal(new[] { "OnUpdateMachineName" }, dialog.Buttons("OnUpdateMachine"));
            // The customize tab has one name button and 44 texture buttons.
            Assert.Equal(44, dialog.Buttons("OnUpdateTexture").Length);

            // Closing must drop the dialog's client tick listener, and using the item again must
            // register exactly one listener for the same dialog object, not a second copy.
            dialog.TryClose();
            Assert.DoesNotContain(host.ClientWorld.TickListeners, listener => listener.OnGameTick.Target == dialog);
            host.UseHeldItem(P, 0.1f);
            Assert.Single(host.ClientWorld.TickListeners, listener => listener.OnGameTick.Target == dialog);
        }

        /// <summary>
        /// Module tiers 0 to 3 give 4, 8, 12 and 16 slots. Each round ticks so the tier reaches the
        /// client, then clicks tab 0 before reading the grid.
        /// </summary>
        [Fact]
        public void TheStorageGridHasFourSlotsForEachModuleTier()
        {
            var (host, machine, dialog) = Aboard.Start();
            foreach (int tier in new[] { 0, 1, 2, 3 })
            {
                machine.Set("tier-module", tier);
                host.Tick();
                dialog.MainComposer().ClickTab(0);

                Assert.Equal(Enumerable.Range(1, 4 + 4 * tier), dialog.Grid("storageSlot"));
            }
            // The grid at the largest tier must end within the height of the shaded background.
            ElementBounds storage = dialog.MainComposer().Elements.Single(e => e.Key == "storageSlot").Bounds;
            Assert.True(storage.fixedY + storage.OuterHeight <= dialog.MainComposer().Elements.Single(e => e.Kind == "shadedbg").Bounds.fixedHeight);
        }

        /// <summary>
        /// With charcoal set to 20 seconds, two pieces show 40s of total fuel time.
        /// </summary>
        [Fact]
        public void FuelThroughTheDialogBurnsWhenPoweredMakingEnergyAndWearingTheMachine()
        {
            var (host, machine, dialog) = Aboard.Start(config: "{ \"Charcoal_MaxBurnTime\": 20 }");

            Assert.True(host.Fuel(dialog, "game:charcoal", 2));
            Assert.Equal("2x game:charcoal", machine.inventory[0].ToString());
            Assert.Contains("40s", dialog.Overlay().Texts);

            dialog.MainComposer().ClickButton("OnTogglePower");
            Assert.True(machine.IsPoweredOn());
            // The first half-second tick consumes one piece, which burns for twice its config time
            // (40). The next tick takes that down to 39.
            host.Tick(0.5f);
            Assert.Equal(40, machine.Get("fuel-burntimeactive"));
            Assert.Equal("1x game:charcoal", machine.inventory[0].ToString());
            host.Tick(0.5f);
            Assert.Equal(39, machine.Get("fuel-burntimeactive"));

            // After 60 more half-second ticks, energy has risen only to 1 and durability has
            // fallen by one. Both fuel pieces are gone by then.
            host.Ticks(60, 0.5f);

            Assert.Equal(1, machine.GetEnergyActive());
            Assert.Equal(99, machine.GetDurabilityActive());
            Assert.True(machine.inventory[0].Empty);
            // The overlay text lags the attributes and needs one more tick to show the new values.
            host.Tick(0.5f);
            Assert.Contains("Energy : 1 / 50", dialog.Overlay().Texts);
            Assert.Contains("Durability : 99%", dialog.Overlay().Texts);
        }

        /// <summary>
        /// The configured seconds are 1 to 6 in fuel order, so fuel i burns for (i + 1) × 2:
        /// charcoal 2, lignite 4, and so on up to pellets 12. Each fuel gets a fresh host, because
        /// the config is read at start.
        /// </summary>
        [Fact]
        public void TheFuelSlotTakesCoalKindsAndPelletsEachBurningTwiceItsConfigSeconds()
        {
            string config = "{ \"Charcoal_MaxBurnTime\": 1, \"Browncoal_MaxBurnTime\": 2, \"Blackcoal_MaxBurnTime\": 3, \"Anthracite_MaxBurnTime\": 4, \"Coke_MaxBurnTime\": 5, \"MachinePellets_MaxBurnTime\": 6 }";
            string[] fuels = { "game:charcoal", "game:ore-lignite", "game:ore-bituminouscoal", "game:ore-anthracite", "game:coke", "pelvirio:machinepellets" };
            for (int i = 0; i < fuels.Length; i++)
            {
                var (host, machine, dialog) = Aboard.Start(config: config);
                Assert.True(host.Fuel(dialog, fuels[i], 1));
                dialog.MainComposer().ClickButton("OnTogglePower");
                host.Tick(0.5f);

                Assert.Equal((i + 1) * 2, machine.Get("fuel-burntimeactive"));
                Assert.True(machine.inventory[0].Empty);
            }

            var (host2, machine2, dialog2) = Aboard.Start(config: config);
            // Items that are not fuel are refused: Fuel returns false, the slot stays empty and
            // the item stays in the server's mouse slot.
            foreach (string other in new[] { "pelvirio:kitrepair-energy", "pelvirio:machineupgradetierframe-1" })
            {
                Assert.False(host2.Fuel(dialog2, other, 1));
                Assert.True(machine2.inventory[0].Empty);
                Assert.Equal("1x " + other, host2.ServerPlayer(P).InventoryManager.MouseItemSlot.ToString());
            }
        }

        /// <summary>
        /// Starting one short of the 50 total, energy reaches 50 and stays there after 64 more
        /// ticks, so production is capped at the total.
        /// </summary>
        [Fact]
        public void EnergyStopsAtItsTotal()
        {
            var (host, machine, dialog) = Aboard.Flying();
            machine.Set("fuel-energyactive", 49);

            host.Ticks(64, 0.5f);
            Assert.Equal(50, machine.GetEnergyActive());
            host.Ticks(64, 0.5f);
            Assert.Equal(50, machine.GetEnergyActive());
        }

        /// <summary>
        /// At normal durability no anvil sound plays, while at 15 it does within 30 ticks. From 2,
        /// durability reaches 0, and the machine is then broken and powered off on both sides with
        /// its burn time cleared.
        /// </summary>
        [Fact]
        public void LowDurabilityBringsIssuesAndZeroBreaksTheMachineAndPowersItOff()
        {
            var (host, machine, dialog) = Aboard.Flying();
            host.Ticks(30, 0.5f);
            Assert.DoesNotContain("game:sounds/block/anvil1", host.ServerWorld.SoundsPlayed);

            machine.Set("fuel-durabilityactive", 15);
            host.Ticks(30, 0.5f);
            Assert.Contains("game:sounds/block/anvil1", host.ServerWorld.SoundsPlayed);

            machine.Set("fuel-durabilityactive", 2);
            host.Ticks(64, 0.5f);

            var copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal(0, machine.GetDurabilityActive());
            Assert.True(machine.IsBroken() && copy.IsBroken());
            Assert.False(machine.IsPoweredOn() || copy.IsPoweredOn());
            Assert.Equal(0, machine.Get("fuel-burntimeactive"));
        }

        /// <summary>
        /// The seven keys get values 1 to 7 in order, plus a stored name. Coke goes into the fuel
        /// slot and three charcoal into storage slot 1.
        /// </summary>
        [Fact]
        public void TheToItemButtonGivesTheAirshipWithItsValuesAndDropsTheStorage()
        {
            string[] keys = { "tier-frame", "tier-engine", "tier-module", "fuel-energyactive", "fuel-durabilityactive", "visual-texture-frame", "visual-model-base" };
            var (host, machine, dialog) = Aboard.Start(stack =>
            {
                Aboard.Stored(keys.Select((key, i) => (key, i + 1)).ToArray())(stack);
                stack.Attributes.SetString("vc-machine-visual-stored-name", "Cloudbreaker");
            });
            host.Fuel(dialog, "game:coke", 5);
            Assert.True(host.Fuel(dialog, "game:charcoal", 3, "storageSlot", 1));
            // The server entity, its client copy and its renderer are kept so the test can check
            // that none of them still has a tick listener.
            object[] gone = { machine, host.ClientCopy(machine), host.Client.EntityRenderers[machine.EntityId] };

            dialog.MainComposer().ClickButton("OnConvertMachineToItem");
            host.Tick();

            Assert.Empty(host.ServerEntities("pelvirio:entitymachineflyingairshipv1"));
            Assert.Null(host.ClientCopy(machine));
            Assert.DoesNotContain(host.ServerWorld.TickListeners.Concat(host.ClientWorld.TickListeners), listener => gone.Contains(listener.OnGameTick.Target));
            Assert.Null(host.ServerPlayer(P).Entity.MountedOn);
            var items = host.ServerWorld.LoadedEntities.Values.OfType<EntityItem>().Select(e => e.Itemstack).ToList();
            // Only the airship item and the storage charcoal are dropped. The fuel slot's coke is
            // saved on the item under "vc-invslot0" and "vc-nameslot0" instead.
            Assert.Equal(new[] { "1x pelvirio:machineflyingairshipv1", "3x game:charcoal" }, items.Select(stack => stack.ToString()));
            var values = items[0].Attributes;
            Assert.Equal("Cloudbreaker", values.GetString("vc-machine-visual-stored-name"));
            // The seven stored values come back unchanged, and the added "machine-variant" key
            // reads 1.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 1 }, keys.Append("machine-variant").Select(key => values.GetInt("vc-machine-" + key)));
            Assert.Equal("5x game:coke", values.GetItemstack("vc-invslot0").ToString());
            Assert.Equal("game:coke", values.GetString("vc-nameslot0"));
        }

        /// <summary>
        /// Exactly two upgrade buttons exist. With 120 energy, V2 succeeds and the dropped v2 item
        /// carries 20, which is 120 minus 100. With 99 energy, V3 fails and leaves the machine, its
        /// energy and the ground unchanged.
        /// </summary>
        [Fact]
        public void TheV1ToV3ButtonsCost100EnergyOrFailWithoutChange()
        {
            var (host, machine, dialog) = Aboard.Start();
            machine.Set("fuel-energyactive", 120);
            host.Tick();
            dialog.MainComposer().ClickTab(1);
            Assert.Equal(new[] { "OnConvertMachineToItemV2", "OnConvertMachineToItemV3" }, dialog.Buttons("OnConvertMachineToItemV"));

            dialog.MainComposer().ClickButton("OnConvertMachineToItemV2");
            host.Tick();

            Assert.Empty(host.ServerEntities("pelvirio:entitymachineflyingairshipv1"));
            ItemStack item = host.ServerWorld.LoadedEntities.Values.OfType<EntityItem>().Single().Itemstack;
            Assert.Equal("pelvirio:machineflyingairshipv2", item.Collectible.Code.ToString());
            Assert.Equal(20, item.Attributes.GetInt("vc-machine-fuel-energyactive"));
            Assert.Equal(new[] { "Model changed" }, host.ChatMessages(P));

            var (host2, machine2, dialog2) = Aboard.Start();
            machine2.Set("fuel-energyactive", 99);
            host2.Tick();
            dialog2.MainComposer().ClickTab(1);
            dialog2.MainComposer().ClickButton("OnConvertMachineToItemV3");
            host2.Tick();

            Assert.True(machine2.Alive);
            Assert.Equal(99, machine2.GetEnergyActive());
            Assert.Empty(host2.ServerWorld.LoadedEntities.Values.OfType<EntityItem>());
            Assert.Equal(new[] { "Model change failed" }, host2.ChatMessages(P));
        }

        /// <summary>
        /// The machine is set to durability 0 and flagged broken, and the player only looks at it
        /// without mounting. The repair message restores durability to 5 on both sides, clears the
        /// broken flag, and starts the upgrade sound once on the client.
        /// </summary>
        [Fact]
        public void TheRepairFromBrokenMessageMendsABrokenMachine()
        {
            var (host, machine) = TestHost.Deploy();
            machine.Set("fuel-durabilityactive", 0);
            machine.Set("status-broken", true);
            host.Tick();
            host.LookAt(P, machine);

            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineRepairFromBroken());
            host.Ticks(2);

            var copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal(new[] { 5, 5 }, new[] { machine.Get("fuel-durabilityactive"), copy.GetDurabilityActive() });
            Assert.False(((EntityMachineBaseVC)machine).IsBroken() || copy.IsBroken());
            Assert.Equal(new[] { "Machine repaired" }, host.ChatMessages(P));
            Assert.Equal(1, host.ClientWorld.LoadedSounds.Where(s => s.Params.Location.Path.EndsWith("upgrade1.ogg")).Sum(s => s.StartCount));
        }
    }
}
