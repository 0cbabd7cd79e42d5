/*
 * Builds the client-side window for one machine entity. The window shows the machine's health,
 * energy, durability, fuel time and inventory, and lets the player toggle power, convert the
 * machine, rename it and recolor its parts. Two composers work together. ComposeGuis builds
 * "vc-machinedialog-main", which holds the fixed layout, slot grids, buttons and tabs.
 * ComposeGuisData builds "vc-machinedialog-main-overlay", which holds the live values and bars and
 * is rebuilt by a 500 ms tick listener while the window is open. ComposeGuis must run first,
 * because ComposeGuisData reads the main composer's bounds. Each handler sends a packet through
 * NetworkHandlerVC.clientChannel, writes the matching WatchedAttributes value locally, and then
 * rebuilds both composers.
 */
using System;
using Cairo;
using pelvirio.src.common;
using pelvirio.src.common.entity;
using pelvirio.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace pelvirio.src.client
{
    /// <summary>
    /// A generic dialog bound to one machine entity and its inventory. Every visible element is
    /// rebuilt from WatchedAttributes and curTab each time one of the compose methods runs, so the
    /// dialog keeps no display state of its own beyond the fields below.
    /// </summary>
    class GuiDialogMachine : GuiDialogGeneric
    {
        /// <summary>
        /// The selected tab index, read by both compose methods to pick a layout branch.
        /// onTabClicked sets it from the clicked tab's DataInt. The tab array built in ComposeGuis
        /// carries the values 0 (main) and 1 (customize).
        /// </summary>
        private int curTab = 0;
        /// <summary>
        /// The machine's inventory. Slot 0 is the fuel slot: the "fuelSlotVC" grid shows index 0,
        /// and both fuel-time methods read machineInventory[0]. The storage grid uses indices
        /// starting at 1, up to 16 depending on the module tier.
        /// </summary>
        private InventoryGeneric machineInventory;
        /// <summary>
        /// The entity this dialog controls. Most methods cast it to EntityMachineBaseVC, and the
        /// fuel-time methods cast it to EntityMachineFuelVC when the fuel slot holds something. An
        /// explicit cast throws InvalidCastException if the entity is not of that type.
        /// </summary>
        private EntityAgent owningEntity;

        /// <summary>
        /// The inset rectangles are reassigned inside every tab branch of ComposeGuis with the same
        /// values. Each one is placed with FixedRightOf against a local baseBounds, so its x
        /// position depends on that anchor as well as on its own numbers.
        /// </summary>
        protected ElementBounds insetSlotBoundsMainBG;
        protected ElementBounds insetSlotBoundsBottom;
        protected ElementBounds insetSlotBoundsButton;
        protected ElementBounds insetSlotBoundsFuel;
        protected ElementBounds insetSlotBoundsStorageExtra;
        protected ElementBounds insetSlotBoundsExpansionSlot;
        /// <summary>
        /// The pending machine name. It starts as the entity's name, is replaced on each keystroke
        /// by OnTextChanged, is shown in the customize overlay whenever it differs from the current
        /// name, and is sent to the server by OnUpdateMachineName.
        /// </summary>
        private String machinenameinput;

        /// <summary>
        /// cols and rows size the slot-grid bounds through ElementStdBounds.SlotGrid. The
        /// constructor always overwrites both, so these initial values are never used for layout.
        /// </summary>
        private int cols = 0;
        private int rows = 7;
        /// <summary>
        /// Base height of the dialog panel. The background bounds add 40 to it (483 + 40 = 523),
        /// and the tab-0 anchor bounds subtract 76 (407).
        /// </summary>
        protected int dlgHeight = 483;
        /// <summary>
        /// The handle returned by RegisterGameTickListener in OnGuiOpened. OnGuiClosed needs it to
        /// unregister the 500 ms refresh. If it were lost, the callback would keep being scheduled
        /// after the window closes.
        /// </summary>
        private long machineInfoListenerId;

        /// <summary>
        /// Stores the inventory and entity and takes rows and cols, which default to 4 by 4. It
        /// captures the entity's name once as the initial pending name, so the customize tab starts
        /// with no "new name" line shown.
        /// </summary>
        public GuiDialogMachine(InventoryGeneric machineInventoryIn, EntityAgent owningEntityIn, ICoreClientAPI capi, int rows = 4, int cols = 4) : base("Machine Dialog", capi)
        {
            machineInventory = machineInventoryIn;
            owningEntity = owningEntityIn;
            this.rows = rows;
            this.cols = cols;
            machinenameinput = owningEntityIn.GetName();
        }

        /// <summary>
        /// The 500 ms tick callback. It rebuilds only the overlay, so the health, energy,
        /// durability and fuel-time readouts stay current. Elements built by ComposeGuis, such as
        /// tier text and hover texts carrying durability numbers, keep their values until
        /// ComposeGuis runs again.
        /// </summary>
        protected void UpdateMachineInfo(float dt)
        {
            // Skips the rebuild whenever the dialog is not open, so a tick that fires while the
            // window is closed does not compose anything.
            if (!IsOpened()) return;
            ComposeGuisData();
        }
        /// <summary>
        /// Recreates the overlay composer from the current WatchedAttributes and curTab. It needs
        /// Composers["vc-machinedialog-main"] to exist already, because it parents its bounds to
        /// that composer's bounds. Every caller in this class therefore calls ComposeGuis first.
        /// </summary>
        protected void ComposeGuisData()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            // The standard slot padding from the item slot grid. It is added to many fixed
            // coordinates so the overlay text lines up with the same offsets ComposeGuis uses.
            double pad = GuiElementItemSlotGridBase.unscaledSlotPadding;

            // These two bounds use the same sizes as in ComposeGuis. The panel is 477 by 483 plus
            // dialog padding, and the background is 517 by 523, centered on screen. Matching sizes
            // keep overlay coordinates in the same space as the main window's elements.
            ElementBounds dialogBounds = ElementBounds.FixedSize(477, dlgHeight).WithFixedPadding(GuiStyle.ElementToDialogPadding);
            ElementBounds bgBounds = ElementBounds.FixedSize(467 + 50, dlgHeight + 40).WithAlignment(EnumDialogArea.CenterMiddle).WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);

            // The entity's "health" attribute tree. It supplies currenthealth and maxhealth for
            // the first stat row and the red bar.
            ITreeAttribute tree_stats = owningEntity.WatchedAttributes.GetTreeAttribute("health");

            // Replaces any previous overlay composer with a new one each call.
            // BeginChildElements(dialogBounds) makes every element added below positioned relative
            // to the dialog panel.
            Composers["vc-machinedialog-main-overlay"] =
                capi.Gui.CreateCompo("vc-machinedialog-main-overlay", bgBounds)
                .BeginChildElements(dialogBounds)
            ;


            // Health fraction scaled by 58, used below as the horizontal padding of the bar's draw
            // area. For example, currenthealth 10 and maxhealth 20 give 0.5 × 58 = 29. Padding of
            // 29 on each side makes the drawable width about 58, so the 112-wide fill rectangle is
            // cut to roughly half. At full health, 58 × 2 = 116 covers the whole fill.
            float healthbarcalc = (tree_stats.GetFloat("currenthealth", 0) / tree_stats.GetFloat("maxhealth") * 58f);
            // The active value is cast to float before dividing, so the ratio is not truncated by
            // integer division. For example, 50 active of 200 total gives 0.25 × 58 = 14.5 units
            // of padding per side. The durability ratio on the next line is computed the same way.
            float energybarcalc = (float)owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) / owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0) * 58f;
            float durabilitybarcalc = (float)owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) / owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0) * 58f;
            // Burn time uses 43 rather than 58 because the fuel bar is narrower. Its fill is 82
            // wide starting at x = 2, and a full ratio gives 43 × 2 = 86 of drawable width, which
            // covers it.
            float burntimebarcalc = (float)owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) / owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal", 0) * 43f;
            // Layout offsets for the overlay. tabshift (175) moves the active-fuel column right,
            // tabshift_heightmod (-10) raises it, fuel_offset_y (-6) raises the total-fuel-time
            // lines, and engine_offset_x (-10) moves the whole stats column left.
            int tabshift = 175;
            int tabshift_heightmod = -10;
            int fuel_offset_y = -6;
            int engine_offset_x = -10;

            // Main tab overlay. It holds three stat rows 28 px apart (health, energy, durability),
            // the fuel labels and bar, the fuel time, and the powered indicator.
            if (curTab == 0)
            {
                // The current health is rounded to one decimal, so 17.46 displays as 17.5.
                // maxhealth is printed with the float's default ToString formatting.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-health") + " : " + Math.Round(tree_stats.GetFloat("currenthealth", 0), 1).ToString() + " / " + tree_stats.GetFloat("maxhealth").ToString(),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad, 200, 25)
                );
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-health") + " : " + Math.Round(tree_stats.GetFloat("currenthealth", 0), 1).ToString() + " / " + tree_stats.GetFloat("maxhealth").ToString(),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad, 200, 25)
                );
                // The grey bar frame is added before the colored fill at the same position, so the
                // fill paints over its groove. Padding 90 gives a draw area wide enough for the
                // full 115 px frame.
                Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 86).WithFixedPadding(90, 5), onDrawBaseBarImage);
                // The health fill is always added, even at zero health. The energy, durability and
                // fuel fills further down are added only when their active value is above zero.
                Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 86).WithFixedPadding(healthbarcalc, 5), onDrawHealthBarImage);

                // Energy is shown as raw integers in the form active / total, both defaulting to 0
                // when the attribute is missing.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-energy") + " : " + owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0).ToString() + " / " + owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0).ToString(),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad + 28, 200, 25)
                );
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-energy") + " : " + owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0).ToString() + " / " + owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0).ToString(),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad + 28, 200, 25)
                );
                // Frame for the energy bar at y 86 + 28 = 114. The matching fill is added later at
                // the literal y 114, and only when energy is active.
                Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 86 + 28).WithFixedPadding(90, 5), onDrawBaseBarImage);
                // Durability is shown as a percentage with the float's default ToString
                // formatting. For example, 1 active of 3 total prints about 33.33333%, with no
                // rounding.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-durability") + " : " + (((float)owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) / owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0) * 100.0f).ToString()) + "%",
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad + 56, 200, 25)
                );
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-durability") + " : " + (((float)owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) / owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0) * 100.0f).ToString()) + "%",
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 16 + pad + 151 + 20, 65 + pad + 56, 200, 25)
                );
                // Frame for the durability bar at y 86 + 56 = 142, which matches the conditional
                // fill added later at y 142.
                Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 86 + 56).WithFixedPadding(90, 5), onDrawBaseBarImage);
                //== FUEL TAB
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-activefuel"),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + tabshift + 24 + pad + 151 + 20, tabshift_heightmod + 65 + pad + 56, 200, 25)
                );
                // Active-fuel label, placed tabshift (175) px to the right of the stats column and
                // raised by tabshift_heightmod.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-activefuel"),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + tabshift + 24 + pad + 151 + 20, tabshift_heightmod + 65 + pad + 56, 200, 25)
                );
                // The fuel bar frame uses padding 60, which is wide enough for its 85 px frame.
                // The orange fill at the same spot appears only while burntimeactive is above
                // zero.
                Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + tabshift + 190, tabshift_heightmod + 86 + 56).WithFixedPadding(60, 5), onDrawFuelBaseBarImage);
                // "Total fuel time" heading above the formatted time. It uses column x = 191 + 151
                // + 13 shifted by engine_offset_x, and its y is raised by fuel_offset_y.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-totalfueltime"),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 191 + pad + 151 + 13, 70 + pad + fuel_offset_y, 200, 25)
                );
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-totalfueltime"),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 191 + pad + 151 + 13, 70 + pad + fuel_offset_y, 200, 25)
                );
                // Formatted remaining fuel time from CalcFuelTime, passed through Lang.Get.
                // CalcFuelTimePosition adds an x offset that depends on how many units the string
                // shows: 3 for hours, 16 for minutes, 32 for seconds only, and 36 for "---".
                // Shorter strings are shifted further right.
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get(CalcFuelTime()),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 191 + pad + 151 + 20 + CalcFuelTimePosition(), 70 + pad + 15 + fuel_offset_y, 200, 25)
                );
                Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get(CalcFuelTime()),
                    CairoFont.WhiteDetailText(),
                    ElementBounds.Fixed(engine_offset_x + 191 + pad + 151 + 20 + CalcFuelTimePosition(), 70 + pad + 15 + fuel_offset_y, 200, 25)
                );
                // Fill bars are added only for values above zero, so an empty or idle machine
                // shows just the grey frames.
                if (owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) > 0)
                {
                    Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + tabshift + 190, tabshift_heightmod + 86 + 56).WithFixedPadding(burntimebarcalc, 5), onDrawFuelBarImage);
                }
                if (owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) > 0)
                {
                    // The energy fill's padding is energybarcalc, so its draw area, and with it
                    // the visible yellow length, grows with the active-to-total ratio.
                    Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 114).WithFixedPadding(energybarcalc, 5), onDrawEnergyBarImage);
                }
                if (owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) > 0)
                {
                    Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(engine_offset_x + 190, 142).WithFixedPadding(durabilitybarcalc, 5), onDrawDurabilityBarImage);
                }
                // When the powered flag is set, draws a green 17 by 15 square using the same inner
                // offset as the red core of the metal button frame. It is rebuilt every tick like
                // the rest of the overlay.
                if (owningEntity.WatchedAttributes.GetBool("vc-machine-status-powered") == true)
                {
                    Composers["vc-machinedialog-main-overlay"].AddDynamicCustomDraw(ElementBounds.Fixed(83, 70).WithFixedPadding(41, 39), onDrawPoweredOn);
                }

            }

            // Customize tab overlay. It shows the machine's current name in bold and, when the
            // typed name differs, a "new" label with the pending name below it.
            if (curTab == 1)
            {
                Composers["vc-machinedialog-main-overlay"].AddStaticText(owningMachine.GetName(),
                    CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(50 + pad, 28 + pad, 200, 25),
                    null);

                // The pending-name line appears only after the player types something different
                // from GetName(). Right after opening, the two are equal, because the constructor
                // copied the name.
                if (machinenameinput != owningMachine.GetName())
                {
                    Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-new") + " :",
                        CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                        ElementBounds.Fixed(14 + pad, 48 + pad, 200, 25),
                        null);

                    Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-new") + " :",
                        CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                        ElementBounds.Fixed(14 + pad, 48 + pad, 200, 25),
                        null);

                    Composers["vc-machinedialog-main-overlay"].AddStaticText(machinenameinput,
                        CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                        ElementBounds.Fixed(50 + pad, 48 + pad, 200, 25),
                        null);
                }
            }

            // Each composer is built with its own bgBounds object, so this normally holds and the
            // overlay's bounds become a child of the main composer's bounds. This ties the
            // overlay's position to the main window. It also indexes the main composer directly,
            // which is why ComposeGuis must have run first.
            if (Composers["vc-machinedialog-main"].Bounds != Composers["vc-machinedialog-main-overlay"].Bounds)
            {
                Composers["vc-machinedialog-main-overlay"].Bounds.WithParent(Composers["vc-machinedialog-main"].Bounds);
            }

            // Composing lays out and renders the overlay. Elements added above have no effect
            // until this call.
            Composers["vc-machinedialog-main-overlay"].Compose();
        }

        /// <summary>
        /// Rebuilds the main composer for the current tab. It adds the shared background, the title
        /// bar and the horizontal tabs, then the branch for curTab, and finally styles the tabs and
        /// composes. It runs on open, on inventory slot changes, on tab clicks and after every
        /// button handler. Any state shown here, such as tiers and storage size, therefore
        /// refreshes only on those events, not on the 500 ms tick.
        /// </summary>
        protected void ComposeGuis()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            double pad = GuiElementItemSlotGridBase.unscaledSlotPadding;
            // Requires the entity to carry a "nametag" tree attribute, because GetString is called
            // directly on the returned tree.
            string machineCustomNameTag = owningEntity.WatchedAttributes.GetTreeAttribute("nametag").GetString("name");

            // Top of the content area: 20 px plus slot padding. The inset rectangles below use it
            // as their vertical base.
            double sloty = 20 + GuiElementItemSlotGridBase.unscaledSlotPadding;

            // The tab strip's bounds sit at y -25, which places the tabs above the top edge of the
            // dialog panel.
            ElementBounds machineNameTag = ElementBounds.Fixed(0.0, -25, 450, 25);
            ElementBounds dialogBounds = ElementBounds.FixedSize(477, dlgHeight).WithFixedPadding(GuiStyle.ElementToDialogPadding);
            ElementBounds bgBounds = ElementBounds.FixedSize(467 + 50, dlgHeight + 40).WithAlignment(EnumDialogArea.CenterMiddle).WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);

            // Each tab's DataInt equals the curTab value it selects: 0 for the main tab and 1 for
            // the customize tab. The spaces around each name widen the tab.
            GuiTab[] tabs = new GuiTab[] {
                 new GuiTab{ Name = " " + Lang.Get("pelvirio:gui-menu-main") + " ", DataInt = 0 },
                 new GuiTab{ Name = " " + Lang.Get("pelvirio:gui-menu-customize") + " ", DataInt = 1 },
            };

            // The title bar text is picked from curTab. Tab 0 shows the main-menu label, tab 1
            // shows the customize label, and both are followed by the machine type. Any other
            // value uses a fixed fallback string. Closing through the title bar goes to
            // OnTitleBarClose.
            Composers["vc-machinedialog-main"] = capi.Gui.CreateCompo("vc-machinedialog-main", bgBounds)
                .AddShadedDialogBG(dialogBounds, true, 5)
                .AddDialogTitleBar(curTab == 0 ? Lang.Get("pelvirio:gui-mainmenu") + " : " + owningMachine.MachineType() : curTab == 1 ? Lang.Get("pelvirio:gui-customizemenu") + " : " + owningMachine.MachineType() : Lang.Get("Orrin sees all..."), OnTitleBarClose, CairoFont.WhiteSmallText().WithWeight(Cairo.FontWeight.Bold))
                .AddHorizontalTabs(tabs, machineNameTag, onTabClicked, CairoFont.WhiteSmallText().WithWeight(Cairo.FontWeight.Bold), CairoFont.WhiteSmallText().WithWeight(Cairo.FontWeight.Bold), "tabs")
                .BeginChildElements(dialogBounds);

            // Main tab layout. It holds the options area with the power and convert buttons, the
            // stats labels and hover areas, tier lines, the fuel slot, and the storage grid sized
            // by module tier.
            if(curTab == 0 )
            {
                // An anchor rectangle, 204 + 2 × pad wide and 483 − 76 = 407 high. The insets are
                // positioned against it with FixedRightOf. Offsets such as -203 pull them back
                // almost to its left edge, while positive offsets such as 136 push the fuel inset
                // further right.
                ElementBounds baseBounds = ElementBounds.Fixed(0, sloty, 204, dlgHeight - 76).FixedGrow(2 * pad, 2 * pad);
                insetSlotBoundsMainBG = ElementBounds.Fixed(2, sloty + 15, 463, 438).FixedRightOf(baseBounds, -203);
                insetSlotBoundsBottom = ElementBounds.Fixed(0, 200 + sloty + 18, 464, 235).FixedRightOf(baseBounds, -203);
                insetSlotBoundsButton = ElementBounds.Fixed(2, sloty + 15, 317, 181).FixedRightOf(baseBounds, -203);
                insetSlotBoundsFuel = ElementBounds.Fixed(126 + 60, 0 + sloty + 15, 124, 181).FixedRightOf(baseBounds, 126 + 10);
                insetSlotBoundsStorageExtra = ElementBounds.Fixed(25 + 60, 10 + sloty + 208, 225, 235).FixedRightOf(baseBounds, 25 + 10);
                insetSlotBoundsExpansionSlot = ElementBounds.Fixed(25 + 60, 10 + sloty + 232, 197, 197).FixedRightOf(baseBounds, 25 + 25);

                // Bounds of the fuel slot grid at x 382 + pad, y 160 + pad. The size comes from
                // SlotGrid with the constructor's cols and rows, but the grid added later shows a
                // single slot, index 0.
                ElementBounds insetSlotBounds3Rows = ElementStdBounds.SlotGrid(EnumDialogArea.None, pad + 382, 160 + pad, cols, rows).FixedGrow(2 * pad, 2 * pad);
                // Bounds of the storage slot grid at x 16 + pad, y 260 + pad. The grid added at
                // the end of this branch fills it with 4 columns.
                ElementBounds machineBounds = ElementStdBounds.SlotGrid(EnumDialogArea.None, 16 + pad, 260 + pad, cols, rows).FixedGrow(2 * pad, 2 * pad);

                // The chained calls add the dark insets, the power-toggle and convert buttons, and
                // three narrow dialog backgrounds as dividers. Then comes the expansion-slot inset
                // and a brighter inset over the fuel area, added after the first so it draws on
                // top. The button labels are whitespace; the icons drawn further down supply their
                // visuals.
                Composers["vc-machinedialog-main"]
                .AddInset(insetSlotBoundsButton, 2, 0.1f)
                .AddInset(insetSlotBoundsFuel, 1, 0.1f)
                .AddInset(insetSlotBoundsBottom, 2, 0.1f)
                .AddSmallButton(Lang.Get("     "), OnTogglePower, ElementBounds.Fixed(32, 70).WithFixedPadding(10, 10))
                .AddSmallButton(Lang.Get("    "), OnConvertMachineToItem, ElementBounds.Fixed(65, 176).WithFixedPadding(9, 8))
                .AddDialogBG(ElementBounds.Fixed(230 + pad, 230 + pad, 12, 230), true)
                .AddDialogBG(ElementBounds.Fixed(157 + pad, 13 + pad, 11, 194), true)
                .AddDialogBG(ElementBounds.Fixed(256 + pad, 230 + pad, 199, 230), true)
                .AddInset(insetSlotBoundsExpansionSlot, 2, 0.35f)
                .AddInset(insetSlotBoundsFuel, 1, 0.5f);

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-options"),
                    CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(53 + pad, 38 + pad, 200, 25),
                    null);
                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-stats"),
                    CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(54 + pad + 151 + 20, 38 + pad, 200, 25),
                    null);

                // Hover regions over the three stat rows, spaced 28 px apart (y 64, 92, 120 plus
                // pad). This matches the overlay's text rows at 65, 93 and 121 plus pad.
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-health"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 64 + pad, 119, 24));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-energy"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 64 + pad + 28, 119, 24));
                // The durability tooltip receives active and total as Lang.Get format arguments.
                // Those numbers are fixed when ComposeGuis runs and do not follow the 500 ms
                // overlay refresh.
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-durability", owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0), owningMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0)), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 64 + pad + 56, 119, 24));
            
                // Hover regions over the three tier lines at y 129 + 30 = 159, 176 and 193. These
                // match the tier texts placed at 193 − 2 × 17, 193 − 17 and 193.
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-frame"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 30 + pad + 129, 119, 14));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-engine"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 47 + pad + 129, 119, 14));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-module"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(184 + pad, 64 + pad + 129, 130, 14));

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-fuel"),
                    CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(390 + pad, 38 + pad, 200, 25),
                    null);

                // The fuel slot grid shows slot index 0 in one column. Slot interactions create
                // packets that DoSendPacket forwards to this entity on the server.
                Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 1, new int[] { 0 }, insetSlotBounds3Rows, "fuelSlotVC");

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-machinestorage"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(56 + pad, 240 + pad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-expansionslot"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(303 + pad, 240 + pad, 200, 25), null);

                // Help tooltips over the fuel slot (48 by 48), the power button area and the
                // convert button area.
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-insertfuel"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(382 + pad, 160 + pad, 48, 48));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-poweronoff"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(28 + pad, 65 + pad, 103, 41));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-convertmachinetoitem"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(60 + pad, 170 + pad, 37, 38));

                // The metal button frame and its connector strip are drawn next to the power
                // button. The power and convert icons are 25 by 25, which matches the 25 padding
                // given to their draw areas.
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(93, 70).WithFixedPadding(41, 39), onDrawButtonBaseMetalImage);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(73, 86).WithFixedPadding(41, 39), onDrawButtonConnectorMetalImage);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(40, 76).WithFixedPadding(25, 25), onDrawIconPower);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(70, 181).WithFixedPadding(25, 25), onDrawIconConvertToItem);
               

                // "Frame"
                int tieroffset = 17;
                // Tier lines show "basic" when the attribute is 0, otherwise "tier N". For
                // example, vc-machine-tier-frame = 2 prints the frame label, the tier label and 2.
                // The frame, engine and module lines are stacked 17 px apart.
                if(owningEntity.WatchedAttributes.GetInt("vc-machine-tier-frame",0) == 0)
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-frame") + " : " + Lang.Get("pelvirio:gui-basic"), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, -tieroffset + -tieroffset + 129 + pad + 64, 200, 25), null);
                }
                else
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-frame") + " : " + Lang.Get("pelvirio:gui-tier") + " " + owningEntity.WatchedAttributes.GetInt("vc-machine-tier-frame",0).ToString(), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, -tieroffset + -tieroffset + 129 + pad + 64, 200, 25), null);
                }

                // "Engine"
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-tier-engine", 0) == 0)
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-engine") + " : " + Lang.Get("pelvirio:gui-basic"), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, -tieroffset + 129 + pad + 64, 200, 25), null);
                }
                else
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-engine") + " : " + Lang.Get("pelvirio:gui-tier") + " " + owningEntity.WatchedAttributes.GetInt("vc-machine-tier-engine", 0).ToString(), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, -tieroffset + 129 + pad + 64, 200, 25), null);
                }

                // "Module"
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-tier-module", 0) == 0)
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-module") + " : " + Lang.Get("pelvirio:gui-basic"), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, 129 + pad + 64, 200, 25), null);
                }
                else
                {
                    Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-module") + " : " + Lang.Get("pelvirio:gui-tier") + " " + owningEntity.WatchedAttributes.GetInt("vc-machine-tier-module", 0).ToString(), CairoFont.WhiteDetailText(),
                        ElementBounds.Fixed(16 + pad + 151 + 20, 129 + pad + 64, 200, 25), null);
                }

                // When the autorun flag is set, draws the green indicator on the frame at y 121,
                // below the power button's frame.
                if (owningEntity.WatchedAttributes.GetBool("vc-machine-status-autorun") == true)
                {
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(93, 50 + 71).WithFixedPadding(41, 39), onDrawPoweredOn);
                }

                // Storage size follows the module tier. Tier 1 shows slots 1–8, tier 2 shows 1–12,
                // tier 3 shows 1–16, and any other value (0 included) shows 1–4. With 4 columns
                // these make 2, 3, 4 or 1 rows. Every listed index must exist in machineInventory.
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-tier-module", 0) == 1)
                {
                    Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 4, new int[] { 1, 2, 3, 4, 5, 6, 7, 8 }, machineBounds, "storageSlot");
                }
                else if (owningEntity.WatchedAttributes.GetInt("vc-machine-tier-module", 0) == 2)
                {
                    Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 4, new int[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12}, machineBounds, "storageSlot");
                }
                else if (owningEntity.WatchedAttributes.GetInt("vc-machine-tier-module", 0) == 3)
                {
                    Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 4, new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, machineBounds, "storageSlot");
                }
                else
                {
                    Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 4, new int[] { 1, 2, 3, 4 }, machineBounds, "storageSlot");
                }
            }

            // Customize tab layout: a rename box and button, three model-variant buttons (V1–V3),
            // and a 4-column by 11-row grid of color buttons for frame, engine, module and base.
            if(curTab == 1)
            {
                // Grid constants. bordpad (-16) lifts the grid, entryy (214) is the first row's
                // base y, and entrypad (26) is the row step. bodypartxpad (22) is the first
                // column's x and bodypart2 (114) the button column step. bodypart1 (113) is the
                // label column step, and buttonamount and modelamount (64) space the variant
                // controls.
                int bordpad = -16;
                int entryy = 214;

                int entrypad = 26;

                int bodypartxpad = 22;

                int bodypart2 = 114;
                int bodypart1 = 113;
                int buttonamount = 64;
                int modelamount = 64;

                ElementBounds baseBounds = ElementBounds.Fixed(0, sloty, 204, dlgHeight - 76).FixedGrow(2 * pad, 2 * pad);
                insetSlotBoundsMainBG = ElementBounds.Fixed(2, sloty + 15, 463, 438).FixedRightOf(baseBounds, -203);
                insetSlotBoundsBottom = ElementBounds.Fixed(0, 200 + sloty + 18, 464, 235).FixedRightOf(baseBounds, -203);
                insetSlotBoundsButton = ElementBounds.Fixed(2, sloty + 15, 317, 181).FixedRightOf(baseBounds, -203);
                insetSlotBoundsFuel = ElementBounds.Fixed(126 + 60, 0 + sloty + 15, 124, 181).FixedRightOf(baseBounds, 126 + 10);
                insetSlotBoundsStorageExtra = ElementBounds.Fixed(25 + 60, 10 + sloty + 208, 225, 235).FixedRightOf(baseBounds, 25 + 10);
                insetSlotBoundsExpansionSlot = ElementBounds.Fixed(25 + 60, 10 + sloty + 232, 197, 197).FixedRightOf(baseBounds, 25 + 25);

                // Three insets frame the areas: the texture grid (464 by 340), the name box (160
                // by 22) and the models area (277 by 110).
                ElementBounds texturesInsetBounds = ElementBounds.Fixed(0, 120 + sloty + 6, 464, 340).FixedRightOf(baseBounds, -203);
                ElementBounds nameInsetBounds = ElementBounds.Fixed(0, sloty + 56, 160, 22).FixedRightOf(baseBounds, -203);
                ElementBounds modelsInsetBounds = ElementBounds.Fixed(120, 12 + sloty, 277, 110).FixedRightOf(baseBounds, -16);

                Composers["vc-machinedialog-main"].AddInset(texturesInsetBounds, 2, 0.1f);
                Composers["vc-machinedialog-main"].AddInset(nameInsetBounds, 2, 0.1f);
                Composers["vc-machinedialog-main"].AddInset(modelsInsetBounds, 2, 0.1f);

                // Tooltips covering the rename area, the whole texture grid and the models area.
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-rename"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(1 + pad, 74 + pad, 164, 60));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-textures"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(3 + pad, 145 + pad, 464, 340));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-models"), CairoFont.WhiteDetailText(), 200, ElementBounds.Fixed(190 + pad, 31 + pad, 278, 110));

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-current") + " :", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(2 + pad, 28 + pad, 200, 25),
                    null);

                // Applies the typed name through OnUpdateMachineName. The text comes from the chat
                // input added further down.
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-changename"), OnUpdateMachineName, ElementBounds.Fixed(30, 110).WithFixedPadding(6, 3).WithFixedWidth(80));

                // "Texture Frame"
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-default"), OnUpdateTextureFrame0, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + 0).WithFixedPadding(6, 3).WithFixedWidth(80));
                // Row k of a color column sits at y = 214 − 16 + 26 × k. The default row is at
                // 198, red at 224, and brown (k = 10) at 458. The button order equals the value
                // written: 0 default, 1 red, 2 orange, 3 yellow, 4 green, 5 cyan, 6 blue, 7
                // purple, 8 white, 9 black, 10 brown.
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-red"), OnUpdateTextureFrame1, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-orange"), OnUpdateTextureFrame2, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 2).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-yellow"), OnUpdateTextureFrame3, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 3).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-green"), OnUpdateTextureFrame4, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 4).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-cyan"), OnUpdateTextureFrame5, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 5).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-blue"), OnUpdateTextureFrame6, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 6).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-purple"), OnUpdateTextureFrame7, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 7).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-white"), OnUpdateTextureFrame8, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 8).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-black"), OnUpdateTextureFrame9, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 9).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-brown"), OnUpdateTextureFrame10, ElementBounds.Fixed(bodypartxpad, entryy + bordpad + entrypad * 10).WithFixedPadding(6, 3).WithFixedWidth(80));



                // "Texture Engine"
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-default"), OnUpdateTextureEngine0, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + 0).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-red"), OnUpdateTextureEngine1, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-orange"), OnUpdateTextureEngine2, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 2).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-yellow"), OnUpdateTextureEngine3, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 3).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-green"), OnUpdateTextureEngine4, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 4).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-cyan"), OnUpdateTextureEngine5, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 5).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-blue"), OnUpdateTextureEngine6, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 6).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-purple"), OnUpdateTextureEngine7, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 7).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-white"), OnUpdateTextureEngine8, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 8).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-black"), OnUpdateTextureEngine9, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 9).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-brown"), OnUpdateTextureEngine10, ElementBounds.Fixed(bodypartxpad + bodypart2, entryy + bordpad + entrypad * 10).WithFixedPadding(6, 3).WithFixedWidth(80));


                // "Texture Module"
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-default"), OnUpdateTextureModule0, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + 0).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-red"), OnUpdateTextureModule1, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-orange"), OnUpdateTextureModule2, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 2).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-yellow"), OnUpdateTextureModule3, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 3).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-green"), OnUpdateTextureModule4, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 4).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-cyan"), OnUpdateTextureModule5, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 5).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-blue"), OnUpdateTextureModule6, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 6).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-purple"), OnUpdateTextureModule7, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 7).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-white"), OnUpdateTextureModule8, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 8).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-black"), OnUpdateTextureModule9, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 9).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-brown"), OnUpdateTextureModule10, ElementBounds.Fixed(bodypartxpad + bodypart2 * 2, entryy + bordpad + entrypad * 10).WithFixedPadding(6, 3).WithFixedWidth(80));


                // "Texture Base"
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-default"), OnUpdateTextureBase0, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + 0).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-red"), OnUpdateTextureBase1, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-orange"), OnUpdateTextureBase2, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 2).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-yellow"), OnUpdateTextureBase3, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 3).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-green"), OnUpdateTextureBase4, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 4).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-cyan"), OnUpdateTextureBase5, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 5).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-blue"), OnUpdateTextureBase6, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 6).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-purple"), OnUpdateTextureBase7, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 7).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-white"), OnUpdateTextureBase8, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 8).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-black"), OnUpdateTextureBase9, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 9).WithFixedPadding(6, 3).WithFixedWidth(80));
                Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("pelvirio:gui-brown"), OnUpdateTextureBase10, ElementBounds.Fixed(bodypartxpad + bodypart2 * 3, entryy + bordpad + entrypad * 10).WithFixedPadding(6, 3).WithFixedWidth(80));

                // The name entry field. Each edit calls OnTextChanged, which stores the text in
                // machinenameinput. Nothing is sent until the change-name button is pressed.
                Composers["vc-machinedialog-main"]
                .AddChatInput(ElementBounds.Fixed(10, 80).WithFixedPadding(80, 10), OnTextChanged, "vc-chatinput");

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-models"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(203 + pad + 100, 166 + pad + bordpad + bordpad + 26 - 120, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-textures"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(203 + pad, 166 + pad + bordpad + bordpad + 20, 200, 25), null);

                // The part headings use a 113 px step, one less than the 114 px button step. The
                // base heading starts at 49 instead of 42.
                Composers["vc-machinedialog-main"].AddStaticText("'" + Lang.Get("pelvirio:gui-frame") + "'", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(42 + pad, 190 + pad + bordpad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText("'" + Lang.Get("pelvirio:gui-engine") + "'", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(42 + pad + bodypart1, 190 + pad + bordpad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText("'" + Lang.Get("pelvirio:gui-module") + "'", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(42 + pad + bodypart1 * 2, 190 + pad + bordpad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText("'" + Lang.Get("pelvirio:gui-base") + "'", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(49 + pad + bodypart1 * 3, 190 + pad + bordpad, 200, 25), null);

                // V1–V3 labels are spaced 64 px apart (x 224, 288 and 352 plus pad), above the
                // variant buttons at the same step.
                Composers["vc-machinedialog-main"].AddStaticText("V1", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(224 + pad + 0, 66 + pad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText("V2", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(224 + pad + buttonamount, 66 + pad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText("V3", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(224 + pad + buttonamount * 2, 66 + pad, 200, 25), null);

                if (machinenameinput == "")
                {
                    Composers["vc-machinedialog-main-overlay"].AddStaticText(Lang.Get("pelvirio:gui-new") + " :", CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Normal),
                    ElementBounds.Fixed(24 + pad, 48 + pad, 200, 25), null);
                }

                // paginationvalue + 68 = 93 is the y of the variant icons, 5 px below the buttons
                // at y 88.
                int paginationvalue = 25;

                // The variant attribute decides which model buttons appear. Variant 0 offers all
                // three. Variant N (1–3) draws a metal plate where button N would be, at x 215 +
                // 64 × (N − 1), and offers only the other two. Any other value adds none of these.
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-machine-variant", 0) == 0)
                {
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV1, ElementBounds.Fixed(218, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV2, ElementBounds.Fixed(218 + buttonamount, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV3, ElementBounds.Fixed(218 + buttonamount * 2, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount * 2 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                }
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-machine-variant", 0) == 1)
                {
                    // Variant 1 covers the first slot at x 215 and offers V2 and V3 at x 282 and
                    // 346.
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(215, 86).WithFixedPadding(41, 39), onDrawButtonBaseMetalImage);
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV2, ElementBounds.Fixed(218 + buttonamount, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV3, ElementBounds.Fixed(218 + buttonamount * 2, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount * 2 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                }
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-machine-variant", 0) == 2)
                {
                    // Variant 2 covers the middle slot at x 215 + 64 = 279 and offers V1 and V3.
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(215 + modelamount, 86).WithFixedPadding(41, 39), onDrawButtonBaseMetalImage);
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV1, ElementBounds.Fixed(218, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV3, ElementBounds.Fixed(218 + buttonamount * 2, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount * 2 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                }
                if (owningEntity.WatchedAttributes.GetInt("vc-machine-machine-variant", 0) == 3)
                {
                    // Variant 3 covers the last slot at x 215 + 128 = 343 and offers V1 and V2.
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(215 + modelamount * 2, 86).WithFixedPadding(41, 39), onDrawButtonBaseMetalImage);
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV1, ElementBounds.Fixed(218, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddSmallButton(Lang.Get("    "), OnConvertMachineToItemV2, ElementBounds.Fixed(218 + buttonamount, 88).WithFixedPadding(9, 8));
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                    Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(218 + buttonamount + 5, paginationvalue + 68).WithFixedPadding(25, 25), onDrawIconConvertToItem);
                }


            }
            // The tab-2 layout repeats the main tab's insets, buttons, headings and fuel slot with
            // tooltip widths of 150 and 250. It has no tier lines, storage grid or autorun
            // indicator.
            if(curTab == 2)
            {
                ElementBounds baseBounds = ElementBounds.Fixed(0, sloty, 204, dlgHeight - 76).FixedGrow(2 * pad, 2 * pad);
                insetSlotBoundsMainBG = ElementBounds.Fixed(2, sloty + 15, 463, 438).FixedRightOf(baseBounds, -203);
                insetSlotBoundsBottom = ElementBounds.Fixed(0, 200 + sloty + 18, 464, 235).FixedRightOf(baseBounds, -203);
                insetSlotBoundsButton = ElementBounds.Fixed(2, sloty + 15, 317, 181).FixedRightOf(baseBounds, -203);
                insetSlotBoundsFuel = ElementBounds.Fixed(126 + 60, 0 + sloty + 15, 124, 181).FixedRightOf(baseBounds, 126 + 10);
                insetSlotBoundsStorageExtra = ElementBounds.Fixed(25 + 60, 10 + sloty + 208, 225, 235).FixedRightOf(baseBounds, 25 + 10);
                insetSlotBoundsExpansionSlot = ElementBounds.Fixed(25 + 60, 10 + sloty + 232, 197, 197).FixedRightOf(baseBounds, 25 + 25);
            
                // Same fuel-slot bounds as on the main tab, at x 382 + pad, y 160 + pad.
                ElementBounds insetSlotBounds3Rows = ElementStdBounds.SlotGrid(EnumDialogArea.None, pad + 382, 160 + pad, cols, rows).FixedGrow(2 * pad, 2 * pad);

                Composers["vc-machinedialog-main"]
                .AddInset(insetSlotBoundsButton, 2, 0.1f)
                .AddInset(insetSlotBoundsFuel, 1, 0.1f)
                .AddInset(insetSlotBoundsBottom, 2, 0.1f)
                .AddSmallButton(Lang.Get("     "), OnTogglePower, ElementBounds.Fixed(32, 70).WithFixedPadding(10, 10))
                .AddSmallButton(Lang.Get("    "), OnConvertMachineToItem, ElementBounds.Fixed(65, 176).WithFixedPadding(9, 8))
                .AddDialogBG(ElementBounds.Fixed(230 + pad, 230 + pad, 12, 230), true)
                .AddDialogBG(ElementBounds.Fixed(157 + pad, 13 + pad, 11, 194), true)
                .AddDialogBG(ElementBounds.Fixed(256 + pad, 230 + pad, 199, 230), true)
                .AddInset(insetSlotBoundsExpansionSlot, 2, 0.35f)
                .AddInset(insetSlotBoundsFuel, 1, 0.5f);

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-options"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(53 + pad, 38 + pad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-stats"), CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(54 + pad + 151 + 20, 38 + pad, 200, 25), null);

                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-health"), CairoFont.WhiteDetailText(), 150, ElementBounds.Fixed(184 + pad, 64 + pad, 119, 24));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-energy"), CairoFont.WhiteDetailText(), 150, ElementBounds.Fixed(184 + pad, 64 + pad + 28, 119, 24));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-durability"), CairoFont.WhiteDetailText(), 150, ElementBounds.Fixed(184 + pad, 64 + pad + 56, 119, 24));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-frame"), CairoFont.WhiteDetailText(), 250, ElementBounds.Fixed(184 + pad, 30 + pad + 129, 119, 14));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-engine"), CairoFont.WhiteDetailText(), 250, ElementBounds.Fixed(184 + pad, 47 + pad + 129, 119, 14));
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(Lang.Get("pelvirio:gui-mouseover-module"), CairoFont.WhiteDetailText(), 250, ElementBounds.Fixed(184 + pad, 64 + pad + 129, 130, 14));


                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-fuel")
                    , CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(390 + pad, 38 + pad, 200, 25),
                    null);
                // Same single fuel slot, index 0, with packets routed through DoSendPacket.
                Composers["vc-machinedialog-main"].AddItemSlotGrid(machineInventory, DoSendPacket, 1, new int[] { 0 }, insetSlotBounds3Rows, "fuelSlotVC");




                Composers["vc-machinedialog-main"].AddStaticText(Lang.Get("pelvirio:gui-machinestorage")
                    , CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(56 + pad, 240 + pad, 200, 25),
                    null);
                Composers["vc-machinedialog-main"].AddStaticText(
                    Lang.Get("pelvirio:gui-expansionslot")
                    , CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(303 + pad, 240 + pad, 200, 25),
                    null);
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(
                    Lang.Get("pelvirio:gui-insertfuel"), CairoFont.WhiteDetailText(), 150,
                    ElementBounds.Fixed(382 + pad, 160 + pad, 48, 48)
                );
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(
                    Lang.Get("pelvirio:gui-poweronoff"), CairoFont.WhiteDetailText(), 150,
                    ElementBounds.Fixed(28 + pad, 65 + pad, 103, 41)
                );
                Composers["vc-machinedialog-main"].AddAutoSizeHoverText(
                    Lang.Get("pelvirio:gui-convertmachinetoitem"), CairoFont.WhiteDetailText(), 150,
                    ElementBounds.Fixed(60 + pad, 170 + pad, 37, 38)
                );
                // Same metal frame, connector and icon draws as on the main tab, at identical
                // positions.
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(93, 70).WithFixedPadding(41, 39), onDrawButtonBaseMetalImage);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(73, 86).WithFixedPadding(41, 39), onDrawButtonConnectorMetalImage);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(40, 76).WithFixedPadding(25, 25), onDrawIconPower);
                Composers["vc-machinedialog-main"].AddDynamicCustomDraw(ElementBounds.Fixed(70, 181).WithFixedPadding(25, 25), onDrawIconConvertToItem);
            }

            // The tab element is looked up by the "tabs" key given in AddHorizontalTabs. Its
            // spacing, padding and active index must be set before Compose so the current tab is
            // highlighted.
            GuiElementHorizontalTabs horizontalTabs;
            horizontalTabs = Composers["vc-machinedialog-main"].GetHorizontalTabs("tabs");
            horizontalTabs.unscaledTabSpacing = 20;
            horizontalTabs.unscaledTabPadding = 10;
            horizontalTabs.activeElement = curTab;
            
            Composers["vc-machinedialog-main"].Compose();
        }

        /// <summary>
        /// Draws the power icon with the game's built-in star icon, at 25 by 25 from the draw
        /// area's origin, in the default dialog text color.
        /// </summary>
        private void onDrawIconPower(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            capi.Gui.Icons.DrawWaypointStar1(ctx, 0, 0, 25, 25, GuiStyle.DialogDefaultTextColor); 
        }

        /// <summary>
        /// Draws the convert icon with the built-in grow/shrink icon at the same 25 by 25 size. The
        /// main tab and the variant buttons reuse it.
        /// </summary>
        private void onDrawIconConvertToItem(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            capi.Gui.Icons.Drawgrowshrink_svg(ctx, 0, 0, 25, 25, GuiStyle.DialogDefaultTextColor);
        }

        /// <summary>
        /// Stores the field's latest text without recomposing. The overlay's pending-name line
        /// updates on the next 500 ms tick.
        /// </summary>
        private void OnTextChanged(string text)
        {
            machinenameinput = text;
        }
        /// <summary>
        /// Appends a second chat input and a bold copy of the pending name at (10, 10) to the
        /// existing main composer. The input uses the same "vc-chatinput" key and the OnTextChanged
        /// handler.
        /// </summary>
        private void UpdateText()
        {
            GuiComposer composer = Composers["vc-machinedialog-main"];
            composer.AddChatInput(ElementBounds.Fixed(10, 10).WithFixedPadding(41, 39), OnTextChanged, "vc-chatinput");
            composer.AddStaticText(machinenameinput, CairoFont.WhiteDetailText().WithWeight(Cairo.FontWeight.Bold),
                    ElementBounds.Fixed(10, 10).WithFixedPadding(41, 39), null);
        }

        /// <summary>
        /// Paints the metal button frame from nested rectangles: a 40 by 38 dark border, two
        /// lighter inner layers, four 1 px rivets at (6,6), (34,6), (6,32) and (34,32), a black 21
        /// by 19 well and a dark red 17 by 15 core. Each FillPreserve keeps the path so Stroke
        /// outlines it in the same color.
        /// </summary>
        private void onDrawButtonBaseMetalImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(0, 0, 40, 38);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(2, 2, 37, 35);
            ctx.SetSourceRGBA(0.35, 0.35, 0.35, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(4, 4, 33, 31);
            ctx.SetSourceRGBA(0.5, 0.5, 0.5, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(6, 6, 1, 1);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(34, 6, 1, 1);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(6, 32, 1, 1);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(34, 32, 1, 1);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(10, 10, 21, 19);
            ctx.SetSourceRGBA(0, 0, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(12, 12, 17, 15);
            ctx.SetSourceRGBA(0.5, 0, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Paints a 19 by 6 grey connector strip with a lighter 16 by 3 center, drawn between the
        /// power button and its frame.
        /// </summary>
        private void onDrawButtonConnectorMetalImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(0, 0, 19, 6);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(2, 2, 16, 3);
            ctx.SetSourceRGBA(0.35, 0.35, 0.35, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Paints only a green 17 by 15 square at (12,12). That is the same inner offset as the red
        /// core in onDrawButtonBaseMetalImage, so it reads as that core lit up.
        /// </summary>
        private void onDrawPoweredOn(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(12, 12, 17, 15);
            ctx.SetSourceRGBA(0, 0.5, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// The stat bar frame: a 115 by 5 dark grey outline with a black 112 by 2 groove. The
        /// health, energy and durability fills paint over that groove.
        /// </summary>
        private void onDrawBaseBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(0, 0, 115, 5);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(2, 2, 112, 2);
            ctx.SetSourceRGBA(0, 0, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// The red health fill covers the full 112 by 2 groove. Its visible length comes from the
        /// padding-sized draw area set in ComposeGuisData, not from this rectangle.
        /// </summary>
        private void onDrawHealthBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(2, 2, 112, 2);
            ctx.SetSourceRGBA(0.5, 0, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Yellow energy fill. Its length depends on the energybarcalc padding in the same way as
        /// the health fill.
        /// </summary>
        private void onDrawEnergyBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(2, 2, 112, 2);
            ctx.SetSourceRGBA(0.5, 0.5, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Green durability fill. Its length depends on the durabilitybarcalc padding.
        /// </summary>
        private void onDrawDurabilityBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(2, 2, 112, 2);
            ctx.SetSourceRGBA(0, 0.5, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }
        /// <summary>
        /// The narrower fuel bar frame: 85 by 5 with an 82 by 2 groove, sized to match the 43 scale
        /// used for burntimebarcalc.
        /// </summary>
        private void onDrawFuelBaseBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(0, 0, 85, 5);
            ctx.SetSourceRGBA(0.25, 0.25, 0.25, 1);
            ctx.FillPreserve();
            ctx.Stroke();

            ctx.Rectangle(2, 2, 82, 2);
            ctx.SetSourceRGBA(0, 0, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }
        /// <summary>
        /// Orange fuel fill over the 82 by 2 groove. burntimebarcalc padding sets its visible
        /// length.
        /// </summary>
        private void onDrawFuelBarImage(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            ctx.Rectangle(2, 2, 82, 2);
            ctx.SetSourceRGBA(1, 0.5, 0, 1);
            ctx.FillPreserve();
            ctx.Stroke();
        }

        /// <summary>
        /// Callback for both slot grids. It forwards the grid's packet to this entity on the server
        /// by EntityId.
        /// </summary>
        private void DoSendPacket(object p)
        {
            capi.Network.SendEntityPacket(owningEntity.EntityId, p);
        }

        /// <summary>
        /// Close request from the title bar. TryClose goes through the normal close path, which
        /// ends in OnGuiClosed.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }
        /// <summary>
        /// Subscribes to slot changes and starts the 500 ms overlay refresh. It then builds the
        /// main composer before the overlay, because the overlay parents itself to the main
        /// composer's bounds.
        /// </summary>
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            machineInventory.SlotModified += OnInventorySlotModified;
            machineInfoListenerId = capi.Event.RegisterGameTickListener(UpdateMachineInfo, 500);
            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// Undoes OnGuiOpened in the same order: it drops the slot handler and stops the tick
        /// listener. It then sends the server the close-inventory packet from the player's
        /// inventory manager before the base close runs.
        /// </summary>
        public override void OnGuiClosed()
        {
            machineInventory.SlotModified -= OnInventorySlotModified;
            capi.Event.UnregisterGameTickListener(machineInfoListenerId);
            capi.Network.SendPacketClient(capi.World.Player.InventoryManager.CloseInventory(machineInventory));            
            base.OnGuiClosed();
        }

        /// <summary>
        /// Any slot change rebuilds both composers. This way the storage grid, the fuel slot and
        /// the fuel time, which counts the fuel slot's stack, reflect the new contents.
        /// </summary>
        private void OnInventorySlotModified(int slotid)
        {
            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// Closes the dialog and returns true to report the click as handled.
        /// </summary>
        private bool OnByeClicked()
        {
            TryClose();
            return true;
        }

        /// <summary>
        /// Switching tabs rebuilds both composers so every element of the new branch is laid out
        /// and the tab highlight follows curTab.
        /// </summary>
        private void onTabClicked(int tabid)
        {
            curTab = tabid;
            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// The packet carries the negation of the local powered flag, computed before the local
        /// flip on the next statement. Swapping the two steps would send the old state. The local
        /// write makes the indicator change at once, before the server's value arrives.
        /// </summary>
        private bool OnTogglePower()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachinePower
            {
                togglepower = !owningEntity.WatchedAttributes.GetBool("vc-machine-status-powered")
            });
            owningEntity.WatchedAttributes.SetBool("vc-machine-status-powered", !owningEntity.WatchedAttributes.GetBool("vc-machine-status-powered"));

            ComposeGuis();
            ComposeGuisData();
            return true;
        }

        /// <summary>
        /// Same order as OnTogglePower, for the autorun flag that ComposeGuis turns into the green
        /// indicator on the main tab.
        /// </summary>
        private bool OnToggleAutorun()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineAutorun
            {
                toggleautorun = !owningEntity.WatchedAttributes.GetBool("vc-machine-status-autorun")
            });
            owningEntity.WatchedAttributes.SetBool("vc-machine-status-autorun", !owningEntity.WatchedAttributes.GetBool("vc-machine-status-autorun"));

            ComposeGuis();
            ComposeGuisData();
            return true;
        }

        /// <summary>
        /// Sends an empty convert request to the server and also runs the conversion locally with
        /// the mounted entity cast to EntityPlayer. A null MountedBy passes through the cast as
        /// null, and a mounted entity of another type makes the cast throw.
        /// </summary>
        private bool OnConvertMachineToItem()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineConvertToItem
            {
            });
            owningMachine.ConvertMachineToItem((EntityPlayer)owningMachine.MountedBy);
            return true;
        }

        /// <summary>
        /// Same pattern as OnConvertMachineToItem, with the V0 packet and method and no energy
        /// check.
        /// </summary>
        private bool OnConvertMachineToItemV0()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineConvertToItemV0
            {
            });
            owningMachine.ConvertMachineToItemV0((EntityPlayer)owningMachine.MountedBy);
            return true;
        }

        /// <summary>
        /// The V1 request is always sent, but the local conversion runs only at GetEnergyActive()
        /// &gt;= 100. At 99 the packet still goes out and nothing changes locally. V2 and V3 below
        /// follow the same rule.
        /// </summary>
        private bool OnConvertMachineToItemV1()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineConvertToItemV1
            {
            });

            if (owningMachine.GetEnergyActive() >= 100)
            {
                owningMachine.ConvertMachineToItemV1((EntityPlayer)owningMachine.MountedBy);
            }

            return true;
        }

        /// <summary>
        /// Same as V1 with the V2 packet and method. The customize tab shows this button when the
        /// variant is 0, 1 or 3.
        /// </summary>
        private bool OnConvertMachineToItemV2()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineConvertToItemV2
            {
            });

            if (owningMachine.GetEnergyActive() >= 100)
            {
                owningMachine.ConvertMachineToItemV2((EntityPlayer)owningMachine.MountedBy);
            }

            return true;
        }
        /// <summary>
        /// Same as V1 with the V3 packet and method. The customize tab shows this button when the
        /// variant is 0, 1 or 2.
        /// </summary>
        private bool OnConvertMachineToItemV3()
        {
            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineConvertToItemV3
            {
            });

            if (owningMachine.GetEnergyActive() >= 100)
            {
                owningMachine.ConvertMachineToItemV3((EntityPlayer)owningMachine.MountedBy);
            }

            return true;
        }

        /// <summary>
        /// Returns the x offset for the fuel-time text. It must use the same thresholds as
        /// CalcFuelTime so each offset matches its string form. The result comes from the largest
        /// non-zero TimeSpan component: hours give 3, minutes 16, seconds 32, and all zero (shown
        /// as "---") gives 36.
        /// </summary>
        private int CalcFuelTimePosition()
        {
            int position = 0;

            if (machineInventory[0].Empty == false)
            {
                EntityMachineFuelVC owningMachine = (EntityMachineFuelVC)owningEntity;

                // Total seconds are half the active burn time plus half the item's burn time times
                // the stack size, using integer division. For example, active 250 gives 125, and
                // burn time 41 with 3 items gives 20 × 3 = 60, for 185 s. That is 3 min 5 s, which
                // picks offset 16.
                int CombinationSecs = owningEntity.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) / 2;
                CombinationSecs += (owningMachine.GetItemBurnTime(machineInventory[0].Itemstack) / 2) * machineInventory[0].Itemstack.StackSize;

                TimeSpan timeS = TimeSpan.FromSeconds(CombinationSecs);

                if (timeS.Hours > 0)
                {
                    position = 3;
                }
                else if (timeS.Minutes > 0)
                {
                    position = 16;
                }
                else if (timeS.Seconds > 0)
                {
                    position = 32;
                }
                else
                {
                    position = 36;
                }
            }
            else
            {
                // With an empty fuel slot, only the active burn time counts. For example, 90 gives
                // 45 s, which selects offset 32.
                int CombinationSecs = owningEntity.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) / 2;

                TimeSpan timeS = TimeSpan.FromSeconds(CombinationSecs);

                if (timeS.Hours > 0)
                {
                    position = 3;
                }
                else if (timeS.Minutes > 0)
                {
                    position = 16;
                }
                else if (timeS.Seconds > 0)
                {
                    position = 32;
                }
                else
                {
                    position = 36;
                }
            }

            return position;
        }
        /// <summary>
        /// Builds the remaining fuel time as two-digit fields. 185 s gives "03m:05s", 3725 s gives
        /// "01h:02m:05s", and 9 s gives "09s". It uses the same seconds total and branches as
        /// CalcFuelTimePosition.
        /// </summary>
        private string CalcFuelTime()
        {
            string time = "";

            if (machineInventory[0].Empty == false)
            {
                EntityMachineFuelVC owningMachine = (EntityMachineFuelVC)owningEntity;

                // Same total as in CalcFuelTimePosition: halves are taken with integer division
                // before multiplying by the stack size, so an odd item burn time loses half a unit
                // per item.
                int CombinationSecs = owningEntity.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) / 2;
                CombinationSecs += (owningMachine.GetItemBurnTime(machineInventory[0].Itemstack) / 2) * machineInventory[0].Itemstack.StackSize;

                TimeSpan timeS = TimeSpan.FromSeconds(CombinationSecs);

                // TimeSpan.Hours is the hour component within a day (0–23), and days are not
                // printed. For example, 90000 s formats as "01h:00m:00s".
                if (timeS.Hours > 0)
                {
                    time = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", timeS.Hours, timeS.Minutes, timeS.Seconds);
                }
                else if (timeS.Minutes > 0)
                {
                    time = string.Format("{0:D2}m:{1:D2}s", timeS.Minutes, timeS.Seconds);
                }
                else
                {
                    time = string.Format("{0:D2}s", timeS.Seconds);
                }
            }
            else
            {
                int CombinationSecs = owningEntity.WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) / 2;

                TimeSpan timeS = TimeSpan.FromSeconds(CombinationSecs);

                if (timeS.Hours > 0)
                {
                    time = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", timeS.Hours, timeS.Minutes, timeS.Seconds);
                }
                else if (timeS.Minutes > 0)
                {
                    time = string.Format("{0:D2}m:{1:D2}s", timeS.Minutes, timeS.Seconds);
                }
                else
                {
                    time = string.Format("{0:D2}s", timeS.Seconds);
                }
            }

            // A total of zero seconds formats as "00s" and is shown as "---". CalcFuelTimePosition
            // gives that case offset 36.
            if(time == "00s")
            {
                time = "---";
            }

            return time;
        }

        /// <summary>
        /// Sends the typed name to the server and stores it locally in
        /// vc-machine-visual-stored-name. It then rebuilds both composers, so the overlay's "new"
        /// line disappears once GetName() returns the same text as machinenameinput.
        /// </summary>
        private bool OnUpdateMachineName()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineName
            {
                name = machinenameinput
            });
            owningEntity.WatchedAttributes.SetString("vc-machine-visual-stored-name", machinenameinput);

            ComposeGuis();
            ComposeGuisData();
            return true;
        }

        /// <summary>
        /// The default frame color is written directly, without the energy check that the helper
        /// applies to values 1–10. It sends value 0, sets the attribute to 0 and raises the
        /// render-refresh flag unconditionally.
        /// </summary>
        private bool OnUpdateTextureFrame0()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureFrame
            {
                value = 0
            });
            owningEntity.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", 0);
            owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);

            ComposeGuis();
            ComposeGuisData();
            return true;
        }
        /// <summary>
        /// Color 1 (red) for the frame. Like colors 2–10 below, it goes through
        /// OnUpdateMachineInfoFrame, so the local change depends on energy.
        /// </summary>
        private bool OnUpdateTextureFrame1()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 1);
            return true;
        }
        private bool OnUpdateTextureFrame2()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 2);
            return true;
        }
        private bool OnUpdateTextureFrame3()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 3);
            return true;
        }
        private bool OnUpdateTextureFrame4()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 4);
            return true;
        }
        private bool OnUpdateTextureFrame5()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 5);
            return true;
        }
        private bool OnUpdateTextureFrame6()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 6);
            return true;
        }
        private bool OnUpdateTextureFrame7()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 7);
            return true;
        }
        private bool OnUpdateTextureFrame8()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 8);
            return true;
        }
        private bool OnUpdateTextureFrame9()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 9);
            return true;
        }
        /// <summary>
        /// Color 10 (brown), the last row of the frame column.
        /// </summary>
        private bool OnUpdateTextureFrame10()
        {
            OnUpdateMachineInfoFrame("vc-machine-visual-texture-frame", 10);
            return true;
        }
        /// <summary>
        /// Default engine color. Like OnUpdateTextureFrame0, it sends value 0 and writes it locally
        /// with no energy check.
        /// </summary>
        private bool OnUpdateTextureEngine0()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureEngine
            {
                value = 0
            });
            owningEntity.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", 0);
            owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);

            ComposeGuis();
            ComposeGuisData();
            return true;
        }
        /// <summary>
        /// Engine colors 1–10 go through OnUpdateMachineInfoEngine with the engine texture key and
        /// the row index.
        /// </summary>
        private bool OnUpdateTextureEngine1()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 1);
            return true;
        }
        private bool OnUpdateTextureEngine2()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 2);
            return true;
        }
        private bool OnUpdateTextureEngine3()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 3);
            return true;
        }
        private bool OnUpdateTextureEngine4()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 4);
            return true;
        }
        private bool OnUpdateTextureEngine5()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 5);
            return true;
        }
        private bool OnUpdateTextureEngine6()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 6);
            return true;
        }
        private bool OnUpdateTextureEngine7()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 7);
            return true;
        }
        private bool OnUpdateTextureEngine8()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 8);
            return true;
        }
        private bool OnUpdateTextureEngine9()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 9);
            return true;
        }
        private bool OnUpdateTextureEngine10()
        {
            OnUpdateMachineInfoEngine("vc-machine-visual-texture-engine", 10);
            return true;
        }

        /// <summary>
        /// Default module color, written locally without the energy check.
        /// </summary>
        private bool OnUpdateTextureModule0()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureModule
            {
                value = 0
            });
            owningEntity.WatchedAttributes.SetInt("vc-machine-visual-texture-module", 0);
            owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);

            ComposeGuis();
            ComposeGuisData();
            return true;
        }
        /// <summary>
        /// Module colors 1–10 go through OnUpdateMachineInfoModule.
        /// </summary>
        private bool OnUpdateTextureModule1()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 1);
            return true;
        }
        private bool OnUpdateTextureModule2()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 2);
            return true;
        }
        private bool OnUpdateTextureModule3()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 3);
            return true;
        }
        private bool OnUpdateTextureModule4()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 4);
            return true;
        }
        private bool OnUpdateTextureModule5()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 5);
            return true;
        }
        private bool OnUpdateTextureModule6()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 6);
            return true;
        }
        private bool OnUpdateTextureModule7()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 7);
            return true;
        }
        private bool OnUpdateTextureModule8()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 8);
            return true;
        }
        private bool OnUpdateTextureModule9()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 9);
            return true;
        }
        private bool OnUpdateTextureModule10()
        {
            OnUpdateMachineInfoModule("vc-machine-visual-texture-module", 10);
            return true;
        }

        /// <summary>
        /// Default base color, written locally without the energy check.
        /// </summary>
        private bool OnUpdateTextureBase0()
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureBase
            {
                value = 0
            });
            owningEntity.WatchedAttributes.SetInt("vc-machine-visual-texture-base", 0);
            owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);

            ComposeGuis();
            ComposeGuisData();
            return true;
        }
        /// <summary>
        /// Base colors 1–10 go through OnUpdateMachineInfoBase.
        /// </summary>
        private bool OnUpdateTextureBase1()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 1);
            return true;
        }
        private bool OnUpdateTextureBase2()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 2);
            return true;
        }
        private bool OnUpdateTextureBase3()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 3);
            return true;
        }
        private bool OnUpdateTextureBase4()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 4);
            return true;
        }
        private bool OnUpdateTextureBase5()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 5);
            return true;
        }
        private bool OnUpdateTextureBase6()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 6);
            return true;
        }
        private bool OnUpdateTextureBase7()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 7);
            return true;
        }
        private bool OnUpdateTextureBase8()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 8);
            return true;
        }
        private bool OnUpdateTextureBase9()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 9);
            return true;
        }
        private bool OnUpdateTextureBase10()
        {
            OnUpdateMachineInfoBase("vc-machine-visual-texture-base", 10);
            return true;
        }



        /// <summary>
        /// The frame texture request is always sent. The local attribute and the render-refresh
        /// flag change only when GetEnergyActive() &gt;= 20, so at 19 energy the packet goes out
        /// but the local color stays. Both composers are rebuilt in either case.
        /// </summary>
        void OnUpdateMachineInfoFrame(string attributeKey, int texture)
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureFrame
            {
                value = texture
            });

            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            if (owningMachine.GetEnergyActive() >= 20)
            {
                owningEntity.WatchedAttributes.SetInt(attributeKey, texture);
                owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
            }
            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// Same rules as OnUpdateMachineInfoFrame, sending
        /// NetworkMessage_UpdateMachineTextureEngine instead. The same 20-energy threshold gates
        /// the local write.
        /// </summary>
        void OnUpdateMachineInfoEngine(string attributeKey, int texture)
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureEngine
            {
                value = texture
            });

            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            if (owningMachine.GetEnergyActive() >= 20)
            {
                owningEntity.WatchedAttributes.SetInt(attributeKey, texture);
                owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
            }

            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// Same rules, with the module texture packet.
        /// </summary>
        void OnUpdateMachineInfoModule(string attributeKey, int texture)
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureModule
            {
                value = texture
            });

            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            if (owningMachine.GetEnergyActive() >= 20)
            {
                owningEntity.WatchedAttributes.SetInt(attributeKey, texture);
                owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
            }

            ComposeGuis();
            ComposeGuisData();
        }

        /// <summary>
        /// Same rules, with the base texture packet. The attributeKey passed by every caller is
        /// vc-machine-visual-texture-base.
        /// </summary>
        void OnUpdateMachineInfoBase(string attributeKey, int texture)
        {
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_UpdateMachineTextureBase
            {
                value = texture
            });

            EntityMachineBaseVC owningMachine = (EntityMachineBaseVC)owningEntity;

            // Below 20 energy neither the texture attribute nor the refresh flag changes locally.
            // The rebuild that follows still runs and shows the unchanged state.
            if (owningMachine.GetEnergyActive() >= 20)
            {
                owningEntity.WatchedAttributes.SetInt(attributeKey, texture);
                owningEntity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
            }
            ComposeGuis();
            ComposeGuisData();
        }
    }
}
