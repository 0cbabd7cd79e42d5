// Stand-in for the Vintage Story game API (not the game's code): the client side's API, written from what the pelvirio mod calls.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI
    {
        new IClientWorldAccessor World { get; }
        IClientEventAPI Event { get; }
        IClientNetworkAPI Network { get; }
        IGuiAPI Gui { get; }
        IRenderAPI Render { get; }
        ITesselatorAPI Tesselator { get; }
        TextureAtlas EntityTextureAtlas { get; }
        bool IsShuttingDown { get; }
        void RegisterEntityRendererClass(string className, Type rendererType);
    }

    public interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
        ILoadedSound LoadSound(SoundParams param);
    }

    public interface IClientPlayer : IPlayer
    {
        EntitySelection CurrentEntitySelection { get; }
    }

    public interface IClientEventAPI
    {
        event Action ReloadShapes;
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval);
        void UnregisterGameTickListener(long listenerId);
        void EnqueueMainThreadTask(Action action, string code);
    }

    public delegate void NetworkServerMessageHandler<T>(T packet);

    public interface IClientNetworkChannel
    {
        IClientNetworkChannel RegisterMessageType(Type type);
        IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
        void SendPacket<T>(T message);
    }

    public interface IClientNetworkAPI
    {
        IClientNetworkChannel RegisterChannel(string channelName);
        void SendEntityPacket(long entityid, object packet);
        void SendPacketClient(object packetClient);
    }

    public class SoundParams
    {
        public AssetLocation Location;
        public bool ShouldLoop;
        public bool DisposeOnFinish = true;
        public Vec3f Position;
        public float Range = 32f;
    }

    public interface ILoadedSound : IDisposable
    {
        bool IsPlaying { get; }
        void Start();
        void Stop();
    }

    /// <summary>
    /// A sound that counts how often it was started, for the host to read
    /// </summary>
    public class LoadedSound : ILoadedSound
    {
        public SoundParams Params;
        public int StartCount;
        public bool Disposed;

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// No audio plays in this stub, so IsPlaying stays true until Stop or Dispose, even for a
        /// sound that does not loop, whereas in the game a sound stops playing on its own when it
        /// ends.
        /// </summary>
        public void Start()
        {
            IsPlaying = true;
            StartCount++;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Dispose()
        {
            IsPlaying = false;
            Disposed = true;
        }
    }
}
