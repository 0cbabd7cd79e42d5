// Stand-in for the Vintage Story game API (not the game's code): GUI dialogs, written from what the pelvirio mod calls.
using System.Collections;
using System.Collections.Generic;

namespace Vintagestory.API.Client
{
    /// <summary>A dialog is open while it is in capi.Gui.OpenedGuis.</summary>
    public class GuiDialog
    {
        protected ICoreClientAPI capi;

        /// <summary>
        /// This stub can be created directly, unlike the game's GuiDialog, which is abstract.
        /// </summary>
        public GuiDialog(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        public GuiDialogComposers Composers { get; } = new GuiDialogComposers();

        public virtual bool TryOpen()
        {
            if (IsOpened())
            {
                return false;
            }
            capi.Gui.OpenedGuis.Add(this);
            OnGuiOpened();
            return true;
        }

        public virtual bool TryClose()
        {
            if (!IsOpened())
            {
                return false;
            }
            capi.Gui.OpenedGuis.Remove(this);
            OnGuiClosed();
            return true;
        }

        public virtual bool IsOpened() => capi.Gui.OpenedGuis.Contains(this);

        public virtual void OnGuiOpened()
        {
        }

        public virtual void OnGuiClosed()
        {
        }
    }

    public class GuiDialogGeneric : GuiDialog
    {
        public GuiDialogGeneric(string DialogTitle, ICoreClientAPI capi) : base(capi)
        {
            this.DialogTitle = DialogTitle;
        }

        public string DialogTitle { get; }
    }

    /// <summary>The dialog's composers by name; reading a missing name gives null.</summary>
    public class GuiDialogComposers : IEnumerable<KeyValuePair<string, GuiComposer>>
    {
        private readonly Dictionary<string, GuiComposer> composers = new Dictionary<string, GuiComposer>();

        public GuiComposer this[string key]
        {
            get
            {
                composers.TryGetValue(key, out GuiComposer composer);
                return composer;
            }
            set
            {
                composers[key] = value;
            }
        }

        public IEnumerable<string> Keys => composers.Keys;

        public IEnumerator<KeyValuePair<string, GuiComposer>> GetEnumerator() => composers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
