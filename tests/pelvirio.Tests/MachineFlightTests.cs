/*
 * Checks how a powered airship flies under its rider's keys, using a machine that Aboard.Flying
 * sets up with the player aboard and a dialog. Hold presses keys for some ticks and measures how
 * the machine's server position changed. The tests compare those changes against thresholds or as
 * ratios between tiers. Other tests cover the turn per tick for each frame tier, the altitude
 * limit from the config, and the drop to the ground once power, fuel or the machine fails.
 */
using System;
using System.Linq;
using pelvirio.src.common;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class MachineFlightTests
    {
        const string P = Aboard.P;

        /// <summary>
        /// Holds the keys for some ticks (releasing them after), and gives how far the machine moved: sideways, up, and its turn
        /// </summary>
        static (double ground, double up, float yaw) Hold(HostRunner host, Entity machine, Action<EntityControls> keys, int ticks)
        {
            // A copy is taken because the later read is of the live ServerPos.
            var before = machine.ServerPos.Copy();
            host.SetControls(P, keys);
            host.Ticks(ticks);
            // All six keys are released so the next Hold starts with none held, and the position
            // is read right after, before any more ticks.
            host.SetControls(P, c => c.Forward = c.Backward = c.Left = c.Right = c.Jump = c.Sprint = false);
            var after = machine.ServerPos;
            // Ground distance counts X and Z only, so climbing does not add to it.
            return (Math.Sqrt((after.X - before.X) * (after.X - before.X) + (after.Z - before.Z) * (after.Z - before.Z)), after.Y - before.Y, after.Yaw - before.Yaw);
        }

        [Fact]
        public void TheRidersKeysFlyThePoweredMachine()
        {
            var (host, machine, dialog) = Aboard.Flying();

            host.SetControls(P, c => c.Forward = true);
            host.Tick();
            // One tick after Forward is pressed, the watched input flags show forward on and the
            // left turn off.
            Assert.True(machine.WatchedAttributes.GetBool("vc-machine-input-forward"));
            Assert.False(machine.WatchedAttributes.GetBool("vc-machine-input-turnleft"));

            Assert.True(Hold(host, machine, c => c.Forward = true, 30).ground > 0.5);
            // Left turns to a higher yaw and right to a lower one, while Sprint makes the machine
            // descend.
            Assert.True(Hold(host, machine, c => c.Left = true, 10).yaw > 0);
            Assert.True(Hold(host, machine, c => c.Right = true, 10).yaw < 0);
            Assert.True(Hold(host, machine, c => c.Jump = true, 60).up > 1);
            Assert.True(Hold(host, machine, c => c.Sprint = true, 30).up < -0.5);
            // The rider stays within 0.1 blocks of the machine, a squared distance of at most
            // 0.01.
            Assert.InRange(host.ServerPlayer(P).Entity.Pos.SquareDistanceTo(machine.ServerPos), 0, 0.01);
        }

        [Fact]
        public void EachFrameTierTurnsByItsStepEachTick()
        {
            // Per-tick yaw steps for frame tiers 0 to 3 stand at 1, 1.33, 1.66 and 2 times the
            // tier-0 step, the same ratios the climb test expects from the module tier.
            float[] steps = { 0.015707964f, 0.020891592f, 0.026075222f, 0.03141593f };
            for (int tier = 0; tier < 4; tier++)
            {
                var (host, machine, dialog) = Aboard.Flying(Aboard.Stored(("tier-frame", tier)));
                foreach (int sign in new[] { 1, -1 })
                {
                    host.SetControls(P, c => { c.Left = sign > 0; c.Right = sign < 0; });
                    // Two ticks first let the turn settle, also after the switch from left to
                    // right, before a single tick is measured.
                    host.Ticks(2);
                    float yaw = machine.ServerPos.Yaw;
                    host.Tick();
                    // Left adds the step and right takes it off, checked to five decimal places.
                    Assert.Equal(sign * steps[tier], machine.ServerPos.Yaw - yaw, 5);
                }
            }
        }

        [Fact]
        public void ForwardAndBackwardSpeedGrowWithTheEngineTierAndClimbingWithTheModuleTier()
        {
            double[] forward = new double[4], backward = new double[4], climb = new double[4];
            for (int tier = 0; tier < 4; tier++)
            {
                // Engine and module share the tier, so one flight gives all three measures for it.
                var (host, machine, dialog) = Aboard.Flying(Aboard.Stored(("tier-engine", tier), ("tier-module", tier)));
                forward[tier] = Hold(host, machine, c => c.Forward = true, 20).ground;
                host.Ticks(60);
                backward[tier] = Hold(host, machine, c => c.Backward = true, 20).ground;
                climb[tier] = Hold(host, machine, c => c.Jump = true, 60).up;
            }

            // Forward distance grows with the engine tier at 1 to 4 times the tier-0 distance, and
            // backward is half of forward at each tier; both are measured against forward[0].
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, forward.Select(d => Math.Round(d / forward[0], 2)));
            Assert.Equal(new[] { 0.5, 1.0, 1.5, 2.0 }, backward.Select(d => Math.Round(d / forward[0], 2)));
            // Each module tier adds a third of the tier-0 climb, rounded to two places.
            Assert.Equal(new[] { 1.0, 1.33, 1.66, 2.0 }, climb.Select(d => Math.Round(d / climb[0], 2)));
        }

        [Fact]
        public void WithTheRestrictionTheMachineStopsClimbingAtItsMaxAltitude()
        {
            var (host, machine, dialog) = Aboard.Flying();
            // The default max altitude is 130, with the restriction on.
            Assert.Equal(130, machine.Get("module-maxaltitude"));
            host.SetControls(P, c => c.Jump = true);
            double highest = 0;
            for (int i = 0; i < 900; i++)
            {
                host.Tick();
                highest = Math.Max(highest, machine.ServerPos.Y);
            }
            // Over 900 ticks of climbing, the top stays within half a block over 130 and the
            // machine ends no lower than 129.
            Assert.InRange(highest, 130, 130.5);
            Assert.InRange(machine.ServerPos.Y, 129, 130.5);

            // A config with MaxAltitude_Restriction false lets the machine pass 140 in the same
            // 900 ticks.
            var (host2, machine2, dialog2) = Aboard.Flying(config: "{ \"Charcoal_MaxBurnTime\": 100, \"MaxAltitude_Restriction\": false }");
            host2.SetControls(P, c => c.Jump = true);
            host2.Ticks(900);
            Assert.True(machine2.ServerPos.Y > 140);
        }

        [Fact]
        public void TheMachineFallsWhenOffOutOfFuelOrBroken()
        {
            // Each case pairs a way of stopping with the fuel pieces loaded: the power toggle,
            // flagging the machine broken, and the fuel case, which loads one piece against the
            // others' four under a burn time of 4 and stops by running four ticks with a 0.5
            // argument.
            foreach (var (stop, pieces) in new (Action<HostRunner, EntityMachineBaseVC, GuiDialog>, int)[]
            {
                ((host, machine, dialog) => dialog.MainComposer().ClickButton("OnTogglePower"), 4),
                ((host, machine, dialog) => host.Ticks(4, 0.5f), 1),
                ((host, machine, dialog) => machine.Set("status-broken", true), 4)
            })
            {
                var (host, machine, dialog) = Aboard.Flying(config: "{ \"Charcoal_MaxBurnTime\": 4 }", pieces: pieces);
                // Ninety ticks of climbing then fifteen idle ticks must leave the machine above
                // 111, so it holds its height while working.
                Hold(host, machine, c => c.Jump = true, 90);
                host.Ticks(15);
                Assert.True(machine.ServerPos.Y > 111);

                stop(host, machine, dialog);
                host.Ticks(30);

                // Thirty ticks after the stop it rests at exactly 110, on the ground.
                Assert.Equal(110, machine.ServerPos.Y);
                Assert.True(machine.OnGround);
            }
        }
    }
}
