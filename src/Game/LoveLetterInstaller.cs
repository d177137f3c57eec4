/*
 * Registers the application-wide services in the dependency-injection container, then creates a
 * black background camera. Most bindings are single instances built eagerly when the container
 * starts, and a few are built only on first request. Several services are also registered under
 * the AsyncService contract, which BootSceneRoot injects as a list and waits on before it leaves
 * the boot scene. Build flags and the runtime platform choose between alternative implementations
 * for analytics, network configuration, first-party and friends services, push notifications and
 * soak runs. The installer also serves as the coroutine runner behind IAsyncRunner.
 */
using System.Collections;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.CrossPromo.Plugin.Manager;
using FlyingWormConsole3;
using Game.Scenes;
using LoveLetter.Scripts.Audio;
using Shared.Nordadex;
using Shared.DordaTec.PUN;
using Shared.Scenes;
using Shared.Scenes.Curtains;
using Shared.Scripts;
using Shared.Scripts.Achievements;
using Shared.Scripts.NBS;
using Shared.Scripts.Services;
using Shared.Scripts.Settings;
using UnityEngine;
using Zenject;

namespace Game
{
    public class LoveLetterInstaller : MonoInstaller, IAsyncRunner
    {
        AiUnity.NLog.Core.NLogger _logger;
        AiUnity.NLog.Core.NLogger logger { get { _logger = _logger ?? NLogManager.Instance.GetLogger(this); return _logger; } }

        public override void InstallBindings()
        {
            // Keeps this object active, which Unity requires for coroutines started through the
            // IAsyncRunner method at the bottom of this class.
            gameObject.SetActive(true);

            logger.Info("Game Root Installer");

            // Both curtain interfaces resolve to one object made by CurtainsScene.CreateCurtains,
            // which receives this installer; NonLazy builds it when the container starts rather
            // than on first injection.
            Container.Bind<ICurtains, ICurtainsController>().FromMethod(container =>
            {
                return CurtainsScene.CreateCurtains(this);
            }).AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<FrameRateService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CoroutineRunner>().AsSingle().NonLazy();

            // One AssetBundleService instance answers all three contracts, so the container
            // initialises it and it is also counted among the AsyncService entries the boot scene
            // waits for.
            Container.Bind<AssetBundleService, IInitializable, AsyncService>().To<AssetBundleService>().AsSingle().NonLazy();

            // The director is built by hand so it can take the platform's scene provider as a
            // constructor argument; QueueForInject then fills its injected members during
            // container initialisation, and FromInstance registers that same object.
            var provider = LoveLetterSceneProvider.GetProviderForPlatform(LoveLetterGlobalSettings.Platform.GetPlatform());
            var sceneDirector = new SceneDirector(provider);
            Container.QueueForInject(sceneDirector);
            Container.BindInterfacesAndSelfTo<SceneDirector>().FromInstance(sceneDirector).AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<DialogService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<NordadexService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BackButtonManager>().AsSingle().NonLazy();

            Container.Bind<AsyncService, IInitializable, LocalisationService<Localisation.LLLanguageData.LLFontStyle>, Localisation.LLLocalisationService>().To<Localisation.LLLocalisationService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RemoteConfigService<CalmeFenGlobalSettings>>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RemoteConfigService<LoveLetterGlobalSettings>>().AsSingle().NonLazy();


            // Standalone players outside the editor get the REST analytics class, while mobile
            // builds and any editor session get the other one; either instance is also an
            // AsyncService the boot scene waits for.
            if (BuildVersion.PlatformInfo.isStandalone && !BuildVersion.PlatformInfo.isEditor)
            {
                Container.Bind<AsyncService, IInitializable, IAnalytics>().To<AmplitudeRESTAnalytics>().AsSingle().NonLazy();
            }
            else
            {
                Container.Bind<AsyncService, IInitializable, IAnalytics>().To<AmplitudeAnalytics>().AsSingle().NonLazy();
            }

            Container.BindInterfacesAndSelfTo<AchievementService>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<DeepLinkService>().FromNewComponentOnNewGameObject(new GameObjectCreationParameters() { Name = "Branch" }).AsSingle().NonLazy();
            Container.Bind<AsyncService, IInitializable, System.IDisposable, ISuspendHandler, IResumeHandler, MusicService>().To<MusicService>().AsSingle().NonLazy();

            Container.Bind<UserService, IInitializable, AsyncService>().To<UserService>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<LLSFXService>().AsSingle().NonLazy();

            // Application.platform reports an editor value inside the editor, so editor sessions
            // load the third, generic network configuration resource.
            if (Application.platform == RuntimePlatform.Android)
            {
                Container.Bind<NetworkParameters>().FromScriptableObjectResource("LoveLetterNordadexConfigAndroid").AsSingle().NonLazy();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Container.Bind<NetworkParameters>().FromScriptableObjectResource("LoveLetterNordadexConfigApple").AsSingle().NonLazy();
            }
            else
            {
                Container.Bind<NetworkParameters>().FromScriptableObjectResource("LoveLetterNordadexConfig").AsSingle().NonLazy();
            }

            Container.BindInterfacesAndSelfTo<ExceptionService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<FabricReporter>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<PUNNetService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<HelpshiftService>().AsSingle().NonLazy();

            Container.Bind<ApplicationLifecycleService>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<GameSessionService>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<GameTimerService>().AsSingle().NonLazy();
            // These three bindings omit NonLazy, so each instance is created only when something
            // first requests it.
            Container.BindInterfacesAndSelfTo<NetStatService>().AsSingle();
            Container.BindInterfacesAndSelfTo<PubSubService>().AsSingle();
            Container.BindInterfacesAndSelfTo<GameInviteService>().AsSingle();

            // Soak mode overrides EnableSteam: with Soak set, the null first-party service and
            // NordadexFriendsService are used. SteamService is also registered as ITickable, so
            // the container ticks it every frame.
            if (LoveLetterGlobalSettings.EnableSteam && !LoveLetterGlobalSettings.Soak)
            {
                Container.Bind<SteamService, IInitializable, ITickable, IFirstPartyService>().To<SteamService>().AsSingle().NonLazy();
                Container.Bind<IFriendsService>().To<SteamFriendsService>().AsSingle().NonLazy();
            }
            else
            {
                Container.BindInterfacesAndSelfTo<NullFirstPartyService>().AsSingle().NonLazy();
                Container.Bind<IFriendsService>().To<NordadexFriendsService>().AsSingle().NonLazy();
            }

            if (!BuildVersion.IsPublic)
            {
                Container.Bind<ConsoleProRemoteServer>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
            }

            if (LoveLetterGlobalSettings.Platform.isStandalone)
            {
                Container.BindInterfacesAndSelfTo<ResolutionManager>().AsSingle().NonLazy();
            }

            if (LoveLetterGlobalSettings.Platform.isStandalone)
            {
                Container.BindInterfacesAndSelfTo<NullPushNotifyService>().AsSingle();
            }
            else
            {
                Container.BindInterfacesAndSelfTo<OneSignalPushNotify>().AsSingle().NonLazy();
            }

            // Soak runs skip the game-specific analytics binding, while AnalyticsManager below is
            // bound in every configuration.
            if (!LoveLetterGlobalSettings.Soak)
            {
                Container.BindInterfacesAndSelfTo<LoveLetterAnalytics>().AsSingle().NonLazy();
            }
            Container.BindInterfacesAndSelfTo<AnalyticsManager>().AsSingle().NonLazy();

            Container.BindInterfacesAndSelfTo<LeaderboardService>().AsSingle().NonLazy();

            // A persistent camera that draws no layers (culling mask 0) and only clears to solid
            // black; depth -10 renders it before cameras with a higher depth, so areas no other
            // camera draws stay black across scene loads.
            GameObject go = new GameObject("Clear Camera");
            DontDestroyOnLoad(go);
            var camera = go.AddComponent<Camera>();
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.black;
            camera.cullingMask = 0;
            camera.depth = -10;
        }

        /// <summary>
        /// Forwards to MonoBehaviour.StartCoroutine, so coroutines requested through the interface
        /// run on this component and stop if its object is destroyed or deactivated.
        /// </summary>
        Coroutine IAsyncRunner.StartCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine);
        }
    }
}
