/*
 * Tests how the airship's name, textures, models and info text are changed and shown. Most tests
 * start from Customizing, which puts the player aboard with the dialog open, sets the machine's
 * energy, ticks once and opens the second dialog tab. Each test then clicks dialog buttons or
 * sends client channel messages, ticks the host, and compares the server entity, its client copy,
 * the chat messages and the drawn mesh. Drawn and Baked together check rendering: one reads the
 * texture ids the renderer put on the mesh faces, the other reads the ids the client's texture
 * entries were baked to.
 */
using System.Linq;
using pelvirio.src.common;
using pelvirio.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.Host;
using Xunit;

namespace pelvirio.Tests
{
    public class MachineLooksTests
    {
        /// <summary>
        /// Player id shared with Aboard, used for chat lookups.
        /// </summary>
        const string P = Aboard.P;

        /// <summary>
        /// The tick after setting energy lets the new value reach the client copy before tab 1, the
        /// customize tab, is opened.
        /// </summary>
        static (HostRunner host, EntityMachineBaseVC machine, GuiDialog dialog) Customizing(int energy)
        {
            var run = Aboard.Start();
            run.machine.Set("fuel-energyactive", energy);
            run.host.Tick();
            run.dialog.MainComposer().ClickTab(1);
            return run;
        }

        /// <summary>
        /// The texture sub id on the faces of each texture code in the machine's drawn mesh
        /// </summary>
        static int[] Drawn(HostRunner host, Entity machine, params string[] codes)
        {
            // The renderer is looked up by entity id on the client and cast to read the data
            // behind its opaque mesh ref.
            MeshData mesh = ((EntityShapeRenderer)host.Client.EntityRenderers[machine.EntityId]).MeshRefOpaque.Data;
            // For each code, every vertex index whose texture code matches contributes its texture
            // id. Single then throws if a part has no vertices or more than one distinct id, so
            // the helper also asserts that each part is drawn with one texture. Results keep the
            // order of codes.
            return codes.Select(code => Enumerable.Range(0, mesh.VerticesCount).Where(i => mesh.TextureCodes[i] == code).Select(i => mesh.TextureIds[i]).Distinct().Single()).ToArray();
        }

        /// <summary>
        /// Equal values from this and Drawn show that the mesh faces use the texture baked under
        /// that key.
        /// </summary>
        static int Baked(HostRunner host, Entity machine, string texture) => host.ClientCopy(machine).Properties.Client.Textures[texture].Baked.TextureSubId;

        /// <summary>
        /// Starting at 50 energy, the frame repaint costs 20 and the rename costs the other 10,
        /// leaving 20. Resetting the frame to 0 and the four model messages charge nothing.
        /// </summary>
        [Fact]
        public void RenamingAndRepaintingThroughTheDialogUseEnergy()
        {
            var (host, machine, dialog) = Customizing(50);

            // The name is read from the chat input element when the name button is clicked.
            dialog.MainComposer().TypeText("vc-chatinput", "Skylark");
            dialog.MainComposer().ClickButton("OnUpdateMachineName");
            dialog.MainComposer().ClickButton("OnUpdateTextureFrame3");
            // One tick lets the server's changes reach the client copy read below.
            host.Tick();

            var copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal("Skylark", copy.GetName());
            // The server keeps the name in a watched attribute, which the to-item test also finds
            // on the dropped stack.
            Assert.Equal("Skylark", machine.WatchedAttributes.GetString("vc-machine-visual-stored-name"));
            Assert.Equal(new[] { 3, 20 }, new[] { copy.GetTextureFrame(), copy.GetEnergyActive() });

            dialog.MainComposer().ClickButton("OnUpdateTextureFrame0");
            // The asserts below read the server entity with no tick in between, so they expect
            // each of these messages to be handled as soon as it is sent.
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineModelFrame() { value = 1 });
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineModelEngine() { value = 2 });
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineModelModule() { value = 3 });
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineModelBase() { value = 4 });

            Assert.Equal(new[] { 0, 20 }, new[] { machine.GetTextureFrame(), machine.GetEnergyActive() });
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { machine.GetModelFrame(), machine.GetModelEngine(), machine.GetModelModule(), machine.GetModelBase() });
            Assert.True(machine.WatchedAttributes.GetBool("vc-machine-visual-render-refresh"));
            // Only three messages appear, so the model messages and energy-free changes add no
            // chat line besides the reset notice.
            Assert.Equal(new[] { "Name changed, energy used", "Frame changed, energy used", "Frame reset to default" }, host.ChatMessages(P));
        }

        /// <summary>
        /// Three repaints at 20 each take 70 energy down to 10. The 16 ticks give the client time
        /// to rebuild the mesh before it is inspected.
        /// </summary>
        [Fact]
        public void EachTextureButtonPaintsItsPartFor20Energy()
        {
            var (host, machine, dialog) = Customizing(70);

            dialog.MainComposer().ClickButton("OnUpdateTextureEngine2");
            dialog.MainComposer().ClickButton("OnUpdateTextureModule5");
            dialog.MainComposer().ClickButton("OnUpdateTextureBase10");
            host.Ticks(16);

            Assert.Equal(new[] { 2, 5, 10 }, new[] { machine.GetTextureEngine(), machine.GetTextureModule(), machine.GetTextureBase() });
            Assert.Equal(10, machine.GetEnergyActive());
            Assert.Equal(new[] { "Engine changed, energy used", "Module changed, energy used", "Base changed, energy used" }, host.ChatMessages(P));
            // Base texture 10 shows on both the rope and seat parts, while the unpainted frame
            // keeps texture 0.
            Assert.Equal(new[] { "frame0", "engine2", "module5", "rope10", "seat10" }.Select(texture => Baked(host, machine, texture)), Drawn(host, machine, "frame", "engine", "module", "rope", "seat"));
        }

        /// <summary>
        /// 19 is one short of the 20 a repaint costs, so both repaints fail.
        /// </summary>
        [Fact]
        public void WithoutTheEnergyRenamingAndRepaintingFailAndChangeNothing()
        {
            var (host, machine, dialog) = Customizing(19);

            dialog.MainComposer().ClickButton("OnUpdateTextureModule4");
            dialog.MainComposer().ClickButton("OnUpdateTextureBase1");
            // Energy is lowered to 9, below the 10 a rename costs, and ticked so the client sees
            // it before the rename is tried.
            machine.Set("fuel-energyactive", 9);
            host.Tick();
            dialog.MainComposer().TypeText("vc-chatinput", "Skylark");
            dialog.MainComposer().ClickButton("OnUpdateMachineName");
            host.Ticks(16);

            var copy = (EntityMachineBaseVC)host.ClientCopy(machine);
            Assert.Equal(new[] { 0, 0, 9 }, new[] { copy.GetTextureModule(), copy.GetTextureBase(), copy.GetEnergyActive() });
            // A failed rename leaves the default name in place.
            Assert.Equal("Airship", copy.GetName());
            Assert.Equal(new[] { "Not enough energy", "Not enough energy", "Not enough energy to rename" }, host.ChatMessages(P));
        }

        /// <summary>
        /// 20 energy pays for exactly one repaint. The first mesh ref and the client's frame
        /// texture entry are kept so that later asserts can show they were replaced or kept.
        /// </summary>
        [Fact]
        public void ARepaintIsDrawnAndTheRefreshReportedBack()
        {
            var (host, machine, dialog) = Customizing(20);
            var renderer = (EntityShapeRenderer)host.Client.EntityRenderers[machine.EntityId];
            MeshRef first = renderer.MeshRefOpaque;
            var typeFrame = host.ClientCopy(machine).Properties.Client.Textures["frame"];
            // Distinct preserves first-seen order, so the mesh must list its five texture codes in
            // this order.
            Assert.Equal(new[] { "rope", "seat", "frame", "engine", "module" }, first.Data.TextureCodes.Distinct());
            Assert.Equal(Baked(host, machine, "frame0"), Drawn(host, machine, "frame").Single());

            dialog.MainComposer().ClickButton("OnUpdateTextureFrame3");
            host.Ticks(16);

            // A disposed first ref shows that the repaint rebuilt the mesh rather than editing it
            // in place.
            Assert.True(first.Disposed);
            Assert.Equal(Baked(host, machine, "frame3"), Drawn(host, machine, "frame").Single());
            // The frame entry object is unchanged, so the new look comes from drawing another
            // baked key rather than from replacing the entry.
            Assert.Same(typeFrame, host.ClientCopy(machine).Properties.Client.Textures["frame"]);

            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineModelEngine() { value = 0 });
            // The current ref is captured before ticking, because the rebuild swaps it out.
            MeshRef second = renderer.MeshRefOpaque;
            host.Tick();
            // After one tick the client copy sees the refresh flag the engine message set.
            Assert.True(host.ClientCopy(machine).WatchedAttributes.GetBool("vc-machine-visual-render-refresh"));
            host.Ticks(16);

            Assert.True(second.Disposed);
            // After the rebuild the flag is cleared on both the server and the client copy.
            Assert.False(machine.WatchedAttributes.GetBool("vc-machine-visual-render-refresh") || host.ClientCopy(machine).WatchedAttributes.GetBool("vc-machine-visual-render-refresh"));
        }

        /// <summary>
        /// Checks the entity that is briefly thrown before a machine stands, on a host with no
        /// deploy wait and a single tick.
        /// </summary>
        [Fact]
        public void TheThrownAirshipIsDrawnWithItsModel()
        {
            HostRunner host = TestHost.Start();
            host.AddPlayer(P, "Rio");
            host.GiveRightHand(P, "pelvirio:machineflyingairshipv1");
            host.UseHeldItem(P, 1f);
            host.Tick();

            Entity thrown = host.ServerEntities("pelvirio:entitythrownflyingairship").Single();
            MeshData mesh = ((EntityShapeRenderer)host.Client.EntityRenderers[thrown.EntityId]).MeshRefOpaque.Data;
            // The thrown entity's mesh must have 24 vertices, a highest coordinate of 0.715 to
            // three decimals, and the texture baked under "all" on every face.
            Assert.Equal(24, mesh.VerticesCount);
            Assert.Equal(0.715f, mesh.xyz.Max(), 3);
            Assert.All(mesh.TextureIds, id => Assert.Equal(Baked(host, thrown, "all"), id));
        }

        /// <summary>
        /// Splitting on newline and trimming carriage returns makes either line ending compare
        /// equal. The trailing empty entry shows that the text ends with a newline.
        /// </summary>
        [Fact]
        public void TheInfoTextShowsTheOwnerAndTheMachinesState()
        {
            var (host, machine) = TestHost.Deploy();
            machine.Set("fuel-energyactive", 12);
            machine.Set("fuel-durabilityactive", 90);
            host.Tick();

            Assert.Equal(new[] { "Belongs to: Rio", " ", "Health: 20/20", "Energy: 12/50", "Durability: 90%", "" }, host.ClientCopy(machine).GetInfoText().Split('\n').Select(line => line.TrimEnd('\r')));
        }

        /// <summary>
        /// A second player throws the airship, so the owner differs from the first player. The 45
        /// ticks match Deploy's wait for the machine to stand.
        /// </summary>
        [Fact]
        public void TheInfoTextSaysWhenTheOwnerIsOfflineOrThereIsNone()
        {
            HostRunner host = TestHost.Start();
            host.AddPlayer(P, "Rio");
            host.AddPlayer("player2", "Bo");
            host.GiveRightHand("player2", "pelvirio:machineflyingairshipv1");
            host.UseHeldItem("player2", 1f);
            host.Ticks(45);
            Entity machine = host.ServerEntities("pelvirio:entitymachineflyingairshipv1").Single();
            Assert.StartsWith("Belongs to: Bo", host.ClientCopy(machine).GetInfoText());

            host.RemovePlayer("player2");
            // No tick is needed here, because the offline text follows the player's removal at
            // once.
            Assert.StartsWith("Belongs to: Offline player", host.ClientCopy(machine).GetInfoText());

            machine.WatchedAttributes.RemoveAttribute("vc-machine-status-owner");
            host.Tick();
            // Removing the owner attribute on the server needs a tick to reach the client copy.
            Assert.StartsWith("Belongs to: No owner!", host.ClientCopy(machine).GetInfoText());
        }
    }
}
