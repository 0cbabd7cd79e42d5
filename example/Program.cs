// The host's part, as the game plays it: starts the pelvirio mod in the stand-in, deploys an airship, fuels it through its dialog and flies it a little.
using System;
using System.IO;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.Host;

// The first command-line argument names the mod folder; without one the folder the program runs
// from is used.
string modFolder = args.Length > 0 ? args[0] : AppContext.BaseDirectory;
// A GUID in the name gives each run its own config folder under the temp directory, so runs do not
// share one.
string configFolder = Path.Combine(Path.GetTempPath(), "pelvirio-example-" + Guid.NewGuid().ToString("N"));

HostRunner host;
try
{
    host = HostRunner.Start(modFolder, configFolder);
}
catch (FileNotFoundException e)
{
    Console.Error.WriteLine("error: " + e.Message);
    // The run ends with exit code 1 when the host cannot start because a file is missing.
    return 1;
}

host.AddPlayer("player1", "Rio");
host.GiveRightHand("player1", "pelvirio:machineflyingairshipv1");
host.UseHeldItem("player1", 1f);
// Prints the code of every loaded entity except players, to show what the throw left in the world.
Console.WriteLine("Thrown: " + string.Join(", ", host.ServerWorld.LoadedEntities.Values.Select(e => e.Code).Where(c => c.Path != "player")));

Entity machine = null;
// Ticks at most 100 times and stops after the first tick on which a server entity with the airship
// code exists.
for (int i = 0; i < 100 && machine == null; i++)
{
    host.Tick();
    machine = host.ServerEntities("pelvirio:entitymachineflyingairshipv1").FirstOrDefault();
}
host.Ticks(60);
Console.WriteLine("The machine stands: " + machine.Code + " named " + machine.GetName());

host.LookAt("player1", machine);
// EntityMachineBaseVC.OnInteract boards a free machine on the first use, and on a use made while
// aboard it opens the dialog.
host.UseHeldItem("player1", 0.1f);
host.UseHeldItem("player1", 0.1f);
GuiDialog dialog = host.OpenedDialogs.First();
GuiComposer main = dialog.Composers["vc-machinedialog-main"];

host.GiveMouseSlot("player1", "game:charcoal", 4);
// Moves the 4 charcoal from the mouse slot into slot 0 of the "fuelSlotVC" grid, which is the
// machine's fuel slot.
main.PutIntoSlot("fuelSlotVC", 0, host.ClientPlayer("player1").InventoryManager.MouseItemSlot, 4);
host.Tick();
main = dialog.Composers["vc-machinedialog-main"];
main.ClickButton("OnTogglePower");
host.Ticks(20);

Console.WriteLine("Position before: " + machine.ServerPos.XYZ);
// MachineMovementHandler sends Jump as the climb input and Forward as the forward input. So the
// machine climbs for 30 ticks and then flies forward for 30.
host.SetControls("player1", controls => controls.Jump = true);
host.Ticks(30);
host.SetControls("player1", controls => { controls.Jump = false; controls.Forward = true; });
host.Ticks(30);
host.SetControls("player1", controls => controls.Forward = false);
Console.WriteLine("Position after:  " + machine.ServerPos.XYZ);

Console.WriteLine();
Console.WriteLine("What the machine says:");
Console.WriteLine(host.ClientCopy(machine).GetInfoText().TrimEnd());
Console.WriteLine();
Console.WriteLine("Dialog:");
foreach (string text in dialog.Composers["vc-machinedialog-main-overlay"].Texts.Distinct())
{
    Console.WriteLine("  " + text);
}
Console.WriteLine();
// The "(none)" suffix appears only when player1 received no chat message.
Console.WriteLine("Chat:" + (host.ChatMessages("player1").Count == 0 ? " (none)" : ""));
foreach (string message in host.ChatMessages("player1"))
{
    Console.WriteLine("  " + message);
}
return 0;
