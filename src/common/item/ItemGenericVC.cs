/*
 * Gives items a tooltip help line whose translation key is built from the item's own code, so a
 * new item needs only a matching language entry.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;

namespace pelvirio.src.common.item
{
    public class ItemGenericVC : Item
    {
        /// <summary>
        /// For example, the code mymod:gear-copper has domain mymod and first code part gear, which
        /// gives the key mymod:help-gear-1.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            //Provide Dynamic Help Text for all ItemGenericVC - Simple
            //AssetDomain
            string assetDomain = inSlot.Itemstack.Collectible.Code.Domain;
            //AssetCode
            string assetCode = inSlot.Itemstack.Collectible.FirstCodePart(0);

            //Provide the Template
            dsc.AppendLine(Lang.Get(assetDomain + ":help-" + assetCode + "-1"));
            // Appends a blank line after the help text.
            dsc.AppendLine(Lang.Get(""));
        }
    }
}
