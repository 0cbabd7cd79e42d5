// Stand-in for the Vintage Story game API (not the game's code): the server side's API, written from what the pelvirio mod calls.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface ICoreServerAPI : ICoreAPI
    {
        IWorldManagerAPI WorldManager { get; }
        IServerNetworkAPI Network { get; }
    }

    public interface IServerPlayer : IPlayer
    {
        void SendMessage(int groupId, string message, EnumChatType chatType, string data = null);
    }

    public interface IWorldManagerAPI
    {
        int MapSizeY { get; }
        ISaveGame SaveGame { get; }
    }

    public interface ISaveGame
    {
        string PlayStyle { get; }
    }

    public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

    public interface IServerNetworkChannel
    {
        IServerNetworkChannel RegisterMessageType(Type type);
        IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
        void SendPacket<T>(T message, params IServerPlayer[] players);
    }

    public interface IServerNetworkAPI
    {
        IServerNetworkChannel RegisterChannel(string channelName);
    }
}
