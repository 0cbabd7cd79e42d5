/*
 * Sets up the mod's single two-way network channel, "pelvirio-networkchannel", on both the client
 * and the server. Each side opens the channel, registers the same 27 protobuf message types, and
 * binds each type to its matching client or server handler on NetworkMessageVC. A message sent
 * through one side's static channel field is then decoded on the other side and dispatched to the
 * handler registered for that type. The channel fields stay null until the matching Start method
 * has run for that side, so nothing can be sent before then.
 */
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

using pelvirio.src.system.network;


namespace pelvirio.src.system
{
    /// <summary>
    /// ShouldLoad makes the game load this system on both sides. The engine then calls
    /// StartClientSide in a client process and StartServerSide in a server process. In single
    /// player both run in one process, so both static channel fields get set.
    /// </summary>
    public class NetworkHandlerVC : ModSystem
    {
        /// <summary>
        /// Client end of the channel, which other code uses to send messages to the server. Only
        /// StartClientSide sets it, so it stays null in a process that never runs the client side.
        /// </summary>
        public static IClientNetworkChannel clientChannel;
        /// <summary>
        /// Client API passed to StartClientSide; it is set only on the client side.
        /// </summary>
        ICoreClientAPI clientApi;

        /// <summary>
        /// Server end of the channel, which other code uses to send messages to clients. Only
        /// StartServerSide sets it.
        /// </summary>
        public static IServerNetworkChannel serverChannel;
        /// <summary>
        /// Server API passed to StartServerSide; it is set only on the server side.
        /// </summary>
        ICoreServerAPI serverApi;

        /// <summary>
        /// The registration list here must match StartServerSide type for type and in the same
        /// order. The channel identifies a message type by the position at which it was registered.
        /// Adding a type on only one side, or reordering either list, makes the two sides decode
        /// messages as the wrong type.
        /// </summary>
        public override void StartClientSide(ICoreClientAPI api)
        {
            clientApi = api;

            // Each type must be registered before SetMessageHandler is called for it, or the
            // handler call fails. Every chained call returns the channel, so the fully configured
            // channel is what lands in clientChannel. Client handlers take only the message,
            // because on this side it can only come from the server.
            clientChannel =
                api.Network.RegisterChannel("pelvirio-networkchannel")
                
                // register networkmessage
                .RegisterMessageType(typeof(NetworkMessageMachineMovement))
                .RegisterMessageType(typeof(NetworkMessageMachinePower))
                .RegisterMessageType(typeof(NetworkMessageMachineAutorun))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItem))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV0))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV1))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV2))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV3))
                .RegisterMessageType(typeof(NetworkMessageMachineRepairFromBroken))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierModule))
                .RegisterMessageType(typeof(NetworkMessage_AddEnergy))
                .RegisterMessageType(typeof(NetworkMessage_AddDurability))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminTier))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminMax))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminExpansion))
                .RegisterMessageType(typeof(NetworkMessage_MachineRenderRefresh))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelModule))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelBase))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureModule))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureBase))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineName))

                // trigger networkmessage
                .SetMessageHandler<NetworkMessageMachineMovement>(NetworkMessageVC.ClientVCMachineMovement)
                .SetMessageHandler<NetworkMessageMachinePower>(NetworkMessageVC.ClientVCMachinePower)
                .SetMessageHandler<NetworkMessageMachineAutorun>(NetworkMessageVC.ClientVCMachineAutorun)
                .SetMessageHandler<NetworkMessageMachineConvertToItem>(NetworkMessageVC.ClientVCMachineConvertToItem)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV0>(NetworkMessageVC.ClientVCMachineConvertToItemV0)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV1>(NetworkMessageVC.ClientVCMachineConvertToItemV1)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV2>(NetworkMessageVC.ClientVCMachineConvertToItemV2)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV3>(NetworkMessageVC.ClientVCMachineConvertToItemV3)
                .SetMessageHandler<NetworkMessageMachineRepairFromBroken>(NetworkMessageVC.ClientVCMachineRepairFromBroken)
                .SetMessageHandler<NetworkMessage_UpgradeTierFrame>(NetworkMessageVC.ClientVC_UpgradeTierFrame)
                .SetMessageHandler<NetworkMessage_UpgradeTierEngine>(NetworkMessageVC.ClientVC_UpgradeTierEngine)
                .SetMessageHandler<NetworkMessage_UpgradeTierModule>(NetworkMessageVC.ClientVC_UpgradeTierModule)
                .SetMessageHandler<NetworkMessage_AddEnergy>(NetworkMessageVC.ClientVC_AddEnergy)
                .SetMessageHandler<NetworkMessage_AddDurability>(NetworkMessageVC.ClientVC_AddDurability)
                .SetMessageHandler<NetworkMessage_MachineKitAdminTier>(NetworkMessageVC.ClientVC_MachineKitAdminTier)
                .SetMessageHandler<NetworkMessage_MachineKitAdminMax>(NetworkMessageVC.ClientVC_MachineKitAdminMax)
                .SetMessageHandler<NetworkMessage_MachineKitAdminExpansion>(NetworkMessageVC.ClientVC_MachineKitAdminExpansion)
                .SetMessageHandler<NetworkMessage_MachineRenderRefresh>(NetworkMessageVC.ClientVC_MachineRenderRefresh)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelFrame>(NetworkMessageVC.ClientVC_UpdateMachineModelFrame)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelEngine>(NetworkMessageVC.ClientVC_UpdateMachineModelEngine)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelModule>(NetworkMessageVC.ClientVC_UpdateMachineModelModule)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelBase>(NetworkMessageVC.ClientVC_UpdateMachineModelBase)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureFrame>(NetworkMessageVC.ClientVC_UpdateMachineTextureFrame)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureEngine>(NetworkMessageVC.ClientVC_UpdateMachineTextureEngine)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureModule>(NetworkMessageVC.ClientVC_UpdateMachineTextureModule)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureBase>(NetworkMessageVC.ClientVC_UpdateMachineTextureBase)
                .SetMessageHandler<NetworkMessage_UpdateMachineName>(NetworkMessageVC.ClientVC_UpdateMachineName);
        }

        /// <summary>
        /// Opens the server end with the same channel name and the same type list, in the same
        /// order, as StartClientSide. Each type is bound to the ServerVC counterpart of its client
        /// handler. Following the engine's server handler delegate, these handlers also receive the
        /// player who sent the message.
        /// </summary>
        public override void StartServerSide(ICoreServerAPI api)
        {
            serverApi = api;

            // Of the 27 types, the movement, power, autorun, model, texture and name messages
            // carry data. The rest have no fields, so the message type alone tells the receiver
            // which handler to run.
            serverChannel =
                api.Network.RegisterChannel("pelvirio-networkchannel")

                // register networkmessage
                .RegisterMessageType(typeof(NetworkMessageMachineMovement))
                .RegisterMessageType(typeof(NetworkMessageMachinePower))
                .RegisterMessageType(typeof(NetworkMessageMachineAutorun))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItem))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV0))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV1))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV2))
                .RegisterMessageType(typeof(NetworkMessageMachineConvertToItemV3))
                .RegisterMessageType(typeof(NetworkMessageMachineRepairFromBroken))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpgradeTierModule))
                .RegisterMessageType(typeof(NetworkMessage_AddEnergy))
                .RegisterMessageType(typeof(NetworkMessage_AddDurability))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminTier))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminMax))
                .RegisterMessageType(typeof(NetworkMessage_MachineKitAdminExpansion))
                .RegisterMessageType(typeof(NetworkMessage_MachineRenderRefresh))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelModule))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineModelBase))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureFrame))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureEngine))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureModule))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineTextureBase))
                .RegisterMessageType(typeof(NetworkMessage_UpdateMachineName))

                // trigger networkmessage
                .SetMessageHandler<NetworkMessageMachineMovement>(NetworkMessageVC.ServerVCMachineMovement)
                .SetMessageHandler<NetworkMessageMachinePower>(NetworkMessageVC.ServerVCMachinePower)
                .SetMessageHandler<NetworkMessageMachineAutorun>(NetworkMessageVC.ServerVCMachineAutorun)
                .SetMessageHandler<NetworkMessageMachineConvertToItem>(NetworkMessageVC.ServerVCMachineConvertToItem)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV0>(NetworkMessageVC.ServerVCMachineConvertToItemV0)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV1>(NetworkMessageVC.ServerVCMachineConvertToItemV1)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV2>(NetworkMessageVC.ServerVCMachineConvertToItemV2)
                .SetMessageHandler<NetworkMessageMachineConvertToItemV3>(NetworkMessageVC.ServerVCMachineConvertToItemV3)
                .SetMessageHandler<NetworkMessageMachineRepairFromBroken>(NetworkMessageVC.ServerVCMachineRepairFromBroken)
                .SetMessageHandler<NetworkMessage_UpgradeTierFrame>(NetworkMessageVC.ServerVC_UpgradeTierFrame)
                .SetMessageHandler<NetworkMessage_UpgradeTierEngine>(NetworkMessageVC.ServerVC_UpgradeTierEngine)
                .SetMessageHandler<NetworkMessage_UpgradeTierModule>(NetworkMessageVC.ServerVC_UpgradeTierModule)
                .SetMessageHandler<NetworkMessage_AddEnergy>(NetworkMessageVC.ServerVC_AddEnergy)
                .SetMessageHandler<NetworkMessage_AddDurability>(NetworkMessageVC.ServerVC_AddDurability)
                .SetMessageHandler<NetworkMessage_MachineKitAdminTier>(NetworkMessageVC.ServerVC_MachineKitAdminTier)
                .SetMessageHandler<NetworkMessage_MachineKitAdminMax>(NetworkMessageVC.ServerVC_MachineKitAdminMax)
                .SetMessageHandler<NetworkMessage_MachineKitAdminExpansion>(NetworkMessageVC.ServerVC_MachineKitAdminExpansion)
                .SetMessageHandler<NetworkMessage_MachineRenderRefresh>(NetworkMessageVC.ServerVC_MachineRenderRefresh)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelFrame>(NetworkMessageVC.ServerVC_UpdateMachineModelFrame)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelEngine>(NetworkMessageVC.ServerVC_UpdateMachineModelEngine)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelModule>(NetworkMessageVC.ServerVC_UpdateMachineModelModule)
                .SetMessageHandler<NetworkMessage_UpdateMachineModelBase>(NetworkMessageVC.ServerVC_UpdateMachineModelBase)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureFrame>(NetworkMessageVC.ServerVC_UpdateMachineTextureFrame)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureEngine>(NetworkMessageVC.ServerVC_UpdateMachineTextureEngine)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureModule>(NetworkMessageVC.ServerVC_UpdateMachineTextureModule)
                .SetMessageHandler<NetworkMessage_UpdateMachineTextureBase>(NetworkMessageVC.ServerVC_UpdateMachineTextureBase)
                .SetMessageHandler<NetworkMessage_UpdateMachineName>(NetworkMessageVC.ServerVC_UpdateMachineName);
        }

        // Called on server and client, Useful for registering block/entity classes on both sides
        public override bool ShouldLoad(EnumAppSide side)
        {
            // Returning true for every side loads this system in client and server processes
            // alike. Returning false for one side would leave that side's channel field null and
            // its messages unhandled.
            return true;
        }
    }
}
