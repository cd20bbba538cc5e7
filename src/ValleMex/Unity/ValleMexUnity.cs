namespace ValleMex.Unity
{
    using System.Collections.Generic;
    using King.Core;
    using UnityEngine;

    /// <summary>
    /// The SDK inside the game: starts the native library, owns the wrappers over its parts, and
    /// pumps it each frame, handing every polled event to each wrapper.
    /// </summary>
    public class ValleMexUnity : ScriptableObject
    {
        private readonly List<IValleMexEventHandler> eventHandlers = new List<IValleMexEventHandler>();

        public EventDispatcher EventDispatcher { get; private set; }
        public ValleMexGraph Graph { get; private set; }
        public ValleMexStore Store { get; private set; }
        public ValleMexRpc Rpc { get; private set; }
        public ValleMexService Service { get; private set; }
        public ValleMexAnalytics Analytics { get; private set; }
        public CrashReporting CrashReporting { get; private set; }

        /// <summary>
        /// True once the native library has accepted the init parameters, until quit.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The library also gets the app's persistent data path, where it keeps its files. The
        /// wrappers are built whatever the result, so requests made afterwards fail through their
        /// futures. A crash report left by an earlier run is submitted.
        /// </summary>
        public Result Initialize(List<InitParameter> parameters)
        {
            var initData = new List<InitParameter>(parameters);
            initData.Add(new InitParameter { Key = ConfigKey.PersistentDataPath, Value = Application.persistentDataPath });
            Result result = ValleMex.Init(initData.ToArray(), (uint)initData.Count);
            IsInitialized = result == Result.Success;
            if (IsInitialized)
            {
                ValleMex.OnAppStart();
            }

            EventDispatcher = new EventDispatcher();
            Graph = new ValleMexGraph(EventDispatcher);
            Store = new ValleMexStore(EventDispatcher);
            Rpc = new ValleMexRpc();
            Service = new ValleMexService();
            Analytics = new ValleMexAnalytics();
            eventHandlers.Clear();
            eventHandlers.Add(Graph);
            eventHandlers.Add(Store);
            eventHandlers.Add(Rpc);
            eventHandlers.Add(Service);
            eventHandlers.Add(Analytics);

            CrashReporting = ScriptableObject.CreateInstance<CrashReporting>();
            for (int i = 0; i < parameters.Count; ++i)
            {
                if (parameters[i].Key == ConfigKey.ClientVersion && !string.IsNullOrEmpty(parameters[i].Value))
                {
                    CrashReporting.ClientVersion = parameters[i].Value;
                }
            }
            CrashReporting.Init(new King.Plataforma.AppClientHealthTracking { RpcInvoker = Rpc });
            if (IsInitialized)
            {
                CrashReporting.Submit();
            }
            return result;
        }

        public void Update()
        {
            if (!IsInitialized)
            {
                return;
            }
            ValleMex.Update();
            ValleMexEvent e;
            while ((e = ValleMex.PollEvent()) != null)
            {
                for (int i = 0; i < eventHandlers.Count; ++i)
                {
                    eventHandlers[i].ProcessEvent(e);
                }
            }
        }

        public void OnApplicationPause(bool paused)
        {
            if (!IsInitialized)
            {
                return;
            }
            if (paused)
            {
                ValleMex.OnAppPause();
            }
            else
            {
                ValleMex.OnAppResume();
            }
        }

        public void OnApplicationQuit()
        {
            if (!IsInitialized)
            {
                return;
            }
            ValleMex.OnAppTerminate();
            ValleMex.Destroy();
            IsInitialized = false;
        }
    }
}
