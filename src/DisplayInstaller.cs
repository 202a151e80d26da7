/*
 * Registers the display application's services with the Zenject container when its context runs
 * the installers. Components are created on new GameObjects parented under this installer's
 * object; factories build per-call objects such as HTTP requests, headers, logs, session info and
 * cache entries from runtime arguments; the remaining services are plain classes with one shared
 * instance each.
 */
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using Zenject;

public class DisplayInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        /* top-level */

        Container.Bind<IMainThreadDispatcher>().To<MainThreadDispatcher>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsTransient().NonLazy();

        // Shared single instance, created only when first resolved because NonLazy is absent.
        Container.Bind<INetwork>().To<NetworkManager>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle();

        // NonLazy creates these components at startup even when nothing injects them.
        Container.Bind<TechLogDispatcher>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle().NonLazy();
        Container.Bind<IApplicationFocusController>().To<ApplicationFocusController>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle().NonLazy();
        Container.Bind<IGuidelineBackup>().To<GuidelineBackup>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle();

        /* factories */

        Container.BindFactory<int, string, byte[], MethodType, IHttpHeaders, CookieCollection, IHttpRequestController, IHttpRequestControllerFactory>().To<HttpRequestController>();
        // In each factory binding the last type argument is the injected factory class, the one
        // before it the product contract, and the earlier ones the Create parameters in order.
        Container.BindFactory<Dictionary<string, List<string>>, IHttpHeaders, IHttpHeadersFactory>().To<HttpHeaders>();
        Container.BindFactory<LogLevel, string, string, ILog, LogFactory>().To<Log>();
        // Session info here comes from one string; the screenshot installer builds it from a job
        // model and a string.
        Container.BindFactory<string, ISessionInfo, SessionInfoFromStringFactory>().To<SessionInfoDisplay>().AsSingle();
        Container.BindFactory<string, IHttpWebRequestWrapper, HttpWebRequestFactory>().To<HttpWebRequestWrapper>();
        Container.BindFactory<Dictionary<string, object>, IMultipartForm, MultipartFormFactory>().To<MultipartForm>().AsSingle();
        Container.BindFactory<string, string, string, string, IFileCacheEntry, FileCacheEntryFactory>().To<FileCacheEntry>().AsSingle();

        /* services */

        Container.Bind<IFileSystem>().To<FileSystem>().AsSingle();
        Container.Bind<ISerializer>().To<SerializerJson>().AsSingle();
        Container.Bind<IHttpProxy>().To<HttpProxy>().AsSingle();
        Container.Bind<IFileUtils>().To<FileUtils>().AsSingle();
        Container.Bind<IDelayedDependencyBinder>().To<DelayedDependencyBinder>().AsSingle();
        Container.Bind<ILocalizer>().To<Localizer>().AsSingle();
        Container.Bind<API>().AsSingle();
        Container.Bind<ITimeUtils>().To<TimeUtils>().AsSingle();
        Container.Bind<ICookies>().To<Cookies>().AsSingle();
        Container.Bind<IGraphicUtils>().To<GraphicUtils>().AsSingle();
        Container.Bind<IAppUpdateChecker>().To<AppUpdateChecker>().AsSingle();
        // Loaded from the ScriptableObject asset at Resources path "AppVersion", which must exist.
        Container.Bind<IAppVersion>().To<AppVersion>().FromScriptableObjectResource("AppVersion").AsSingle();
        Container.Bind<IImageToMeshExtruder>().To<ImageToMeshExtruder>().AsSingle();
        // No Create arguments and no scope, so each Create returns a new ContourExtractor.
        Container.BindFactory<IContourExtractor, ContourExtractorFactory>().To<ContourExtractor>();
        Container.Bind<IContourCropper>().To<ContourCropper>().AsSingle();
        Container.Bind<ISystemInfo>().To<SystemInfoWrapper>().AsSingle();
        Container.Bind<IEncoding>().To<EncodingWrapper>().AsSingle();
        Container.Bind<IActivityLogger>().To<ActivityLogger>().AsSingle();
        Container.Bind<IActionRegistry>().To<ActionRegistry>().AsSingle();
        Container.Bind<ICacheStorage>().To<FileCacheStorage>().AsSingle();
    }
}
