// Stand-in for the Vintage Story game API (not the game's code): GUI composer, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public delegate bool ActionConsumable();

    public delegate void DrawDelegateWithBounds(Cairo.Context ctx, Cairo.ImageSurface surface, ElementBounds currentBounds);

    /// <summary>One element added to a composer, as the host runner sees it.</summary>
    public class GuiElementRecord
    {
        public string Kind;
        public string Text;
        public ElementBounds Bounds;
        public string Key;
        public Delegate Handler;
        public IInventory Inventory;
        public int[] Slots;
        public GuiTab[] Tabs;
        public GuiElementHorizontalTabs TabsElement;
        /// <summary>For "customdraw": the context its handler drew on during the last Compose().</summary>
        public Cairo.Context Context;
    }

    /// <summary>Records every element added, in order; the host methods at the end let a runner use them.</summary>
    public class GuiComposer
    {
        private static readonly string[] TextKinds = { "statictext", "hovertext", "button", "titlebar" };
        private readonly ICoreClientAPI capi;
        private ElementBounds currentParent;

        public GuiComposer(ICoreClientAPI capi, string dialogName, ElementBounds bounds)
        {
            this.capi = capi;
            DialogName = dialogName;
            Bounds = bounds;
            currentParent = bounds;
        }

        public List<GuiElementRecord> Elements { get; } = new List<GuiElementRecord>();
        public ElementBounds Bounds { get; }
        public string DialogName { get; }
        public bool Composed { get; private set; }

        private GuiComposer Add(string kind, ElementBounds bounds, string text = null, string key = null, Delegate handler = null)
        {
            if (bounds != null && bounds != Bounds && bounds.ParentBounds == null && bounds != currentParent)
            {
                bounds.WithParent(currentParent);
            }
            Elements.Add(new GuiElementRecord { Kind = kind, Bounds = bounds, Text = text, Key = key, Handler = handler });
            return this;
        }

        public GuiComposer BeginChildElements(ElementBounds bounds)
        {
            if (bounds.ParentBounds == null && bounds != currentParent)
            {
                bounds.WithParent(currentParent);
            }
            currentParent = bounds;
            return this;
        }

        public GuiComposer AddShadedDialogBG(ElementBounds bounds, bool withTitleBar, double strokeWidth) => Add("shadedbg", bounds);

        public GuiComposer AddDialogBG(ElementBounds bounds, bool withTitleBar) => Add("dialogbg", bounds);

        public GuiComposer AddDialogTitleBar(string text, Action onClose = null, CairoFont font = null) => Add("titlebar", Bounds, text, null, onClose);

        public GuiComposer AddInset(ElementBounds bounds, int depth, float brightness) => Add("inset", bounds);

        public GuiComposer AddStaticText(string text, CairoFont font, ElementBounds bounds, string key = null) => Add("statictext", bounds, text, key);

        public GuiComposer AddAutoSizeHoverText(string text, CairoFont font, int width, ElementBounds bounds, string key = null) => Add("hovertext", bounds, text, key);

        public GuiComposer AddSmallButton(string text, ActionConsumable onClick, ElementBounds bounds, string key = null) => Add("button", bounds, text, key, onClick);

        public GuiComposer AddDynamicCustomDraw(ElementBounds bounds, DrawDelegateWithBounds onDraw, string key = null) => Add("customdraw", bounds, null, key, onDraw);

        public GuiComposer AddItemSlotGrid(IInventory inventory, Action<object> sendPacket, int cols, int[] selectiveSlots, ElementBounds bounds, string key = null)
        {
            Add("slotgrid", bounds, null, key, sendPacket);
            Elements[Elements.Count - 1].Inventory = inventory;
            Elements[Elements.Count - 1].Slots = selectiveSlots;
            return this;
        }

        public GuiComposer AddChatInput(ElementBounds bounds, Action<string> onTextChanged, string key = null) => Add("chatinput", bounds, null, key, onTextChanged);

        public GuiComposer AddHorizontalTabs(GuiTab[] tabs, ElementBounds bounds, Action<int> onTabClicked, CairoFont font, CairoFont selectedFont, string key = null)
        {
            Add("tabs", bounds, null, key, onTabClicked);
            Elements[Elements.Count - 1].Tabs = tabs;
            Elements[Elements.Count - 1].TabsElement = new GuiElementHorizontalTabs(tabs, bounds, onTabClicked, font, selectedFont);
            return this;
        }

        public GuiElementHorizontalTabs GetHorizontalTabs(string key) => Elements.FirstOrDefault(e => e.Kind == "tabs" && e.Key == key)?.TabsElement;

        /// <summary>Runs each custom-draw handler on a new context over a surface of the element's outer size.</summary>
        public GuiComposer Compose()
        {
            foreach (GuiElementRecord element in Elements.Where(e => e.Kind == "customdraw"))
            {
                int width = (int)Math.Ceiling(element.Bounds.OuterWidth);
                int height = (int)Math.Ceiling(element.Bounds.OuterHeight);
                var surface = new Cairo.ImageSurface(width, height);
                element.Context = new Cairo.Context(surface);
                ((DrawDelegateWithBounds)element.Handler)(element.Context, surface, element.Bounds);
            }
            Composed = true;
            return this;
        }

        // ---- Host methods (for the runner / tests) ----

        /// <summary>The Text of statictext, hovertext, button and titlebar elements, in the order added.</summary>
        public IEnumerable<string> Texts => Elements.Where(e => TextKinds.Contains(e.Kind)).Select(e => e.Text);

        /// <summary>Clicks the n-th button (0-based); false if there is no such button, else the handler's result.</summary>
        public bool ClickButton(int buttonIndex)
        {
            GuiElementRecord button = Elements.Where(e => e.Kind == "button").ElementAtOrDefault(buttonIndex);
            return button != null && ((ActionConsumable)button.Handler)();
        }

        /// <summary>Clicks the first button whose handler method has this name; false if none, else the handler's result.</summary>
        public bool ClickButton(string handlerName)
        {
            GuiElementRecord button = Elements.FirstOrDefault(e => e.Kind == "button" && e.Handler != null && e.Handler.Method.Name == handlerName);
            return button != null && ((ActionConsumable)button.Handler)();
        }

        /// <summary>Clicks the tab with this DataInt on the first tabs element; throws if the composer has no tabs.</summary>
        public void ClickTab(int dataInt)
        {
            GuiElementRecord tabs = Elements.FirstOrDefault(e => e.Kind == "tabs");
            if (tabs == null)
            {
                throw new InvalidOperationException("Composer '" + DialogName + "' has no tabs");
            }
            int index = Array.FindIndex(tabs.Tabs, t => t.DataInt == dataInt);
            if (index >= 0)
            {
                tabs.TabsElement.activeElement = index;
            }
            ((Action<int>)tabs.Handler)(dataInt);
        }

        /// <summary>Types text into the chat input with this key; throws if there is none.</summary>
        public void TypeText(string key, string text)
        {
            GuiElementRecord input = Elements.FirstOrDefault(e => e.Kind == "chatinput" && e.Key == key);
            if (input == null)
            {
                throw new InvalidOperationException("Composer '" + DialogName + "' has no chat input '" + key + "'");
            }
            ((Action<string>)input.Handler)(text);
        }

        /// <summary>Moves quantity items from sourceSlot into slot slotId of the slot grid with this key, sending the packet like a click would.</summary>
        public bool PutIntoSlot(string key, int slotId, ItemSlot sourceSlot, int quantity)
        {
            GuiElementRecord grid = Elements.FirstOrDefault(e => e.Kind == "slotgrid" && e.Key == key);
            if (grid == null || grid.Slots == null || !grid.Slots.Contains(slotId))
            {
                return false;
            }
            var op = new ItemStackMoveOperation(capi.World, quantity);
            object packet = grid.Inventory.ActivateSlot(slotId, sourceSlot, op);
            if (packet != null)
            {
                ((Action<object>)grid.Handler)(packet);
            }
            return packet != null;
        }
    }
}
