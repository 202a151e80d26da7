/*
 * Registers the screenshot application's services in Zenject as a smaller set of the display
 * installer's bindings: the same dispatcher, network and focus components under this object, but
 * no tech log dispatcher, guideline backup, log factory, time utils, update checker or multipart
 * form factory.
 */
using Zenject;

public class ScreenshoterInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        /* top-level */

        Container.Bind<IMainThreadDispatcher>().To<MainThreadDispatcher>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsTransient().NonLazy();

        // Created lazily on first resolve and then shared, since NonLazy is absent.
        Container.Bind<INetwork>().To<NetworkManager>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle();

        // NonLazy builds the focus controller at startup even if nothing injects it.
        Container.Bind<IApplicationFocusController>().To<ApplicationFocusController>().FromNewComponentOnNewGameObject().UnderTransform(transform).AsSingle().NonLazy();

        /* factories */

        Container.BindFactory<int, string, byte[], MethodType, IHttpHeaders, System.Net.CookieCollection, IHttpRequestController, IHttpRequestControllerFactory>().To<HttpRequestController>();
        Container.BindFactory<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>, IHttpHeaders, IHttpHeadersFactory>().To<HttpHeaders>();
        // Session info is built from a job model plus a string here, so consumers inject
        // SessionInfoFromJobFactory rather than the display installer's string-only
        // SessionInfoFromStringFactory.
        Container.BindFactory<IJobModel, string, ISessionInfo, SessionInfoFromJobFactory>().To<SessionInfoScreenshoter>().AsSingle();
        Container.BindFactory<string, IHttpWebRequestWrapper, HttpWebRequestFactory>().To<HttpWebRequestWrapper>();

        /* services */

        Container.Bind<IFileSystem>().To<FileSystem>().AsSingle();
        Container.Bind<ISerializer>().To<SerializerJson>().AsSingle();
        Container.Bind<IHttpProxy>().To<HttpProxy>().AsSingle();
        Container.Bind<IFileUtils>().To<FileUtils>().AsSingle();
        Container.Bind<IDelayedDependencyBinder>().To<DelayedDependencyBinder>().AsSingle();
        Container.Bind<ILocalizer>().To<Localizer>().AsSingle();
        Container.Bind<API>().AsSingle();
        Container.Bind<ICookies>().To<Cookies>().AsSingle();
        // Needs the AppVersion ScriptableObject under a Resources folder, as the display installer
        // does.
        Container.Bind<IAppVersion>().To<AppVersion>().FromScriptableObjectResource("AppVersion").AsSingle();
        Container.Bind<IImageToMeshExtruder>().To<ImageToMeshExtruder>().AsSingle();
        // No Create arguments and no scope, so each Create gives a new ContourExtractor.
        Container.BindFactory<IContourExtractor, ContourExtractorFactory>().To<ContourExtractor>();
        Container.Bind<IContourCropper>().To<ContourCropper>().AsSingle();
        Container.Bind<ISystemInfo>().To<SystemInfoWrapper>().AsSingle();
        Container.Bind<IGraphicUtils>().To<GraphicUtils>().AsSingle();
        Container.Bind<IEncoding>().To<EncodingWrapper>().AsSingle();
        Container.Bind<ICacheStorage>().To<FileCacheStorage>().AsSingle();
        Container.BindFactory<string, string, string, string, IFileCacheEntry, FileCacheEntryFactory>().To<FileCacheEntry>().AsSingle();
        Container.Bind<IActivityLogger>().To<ActivityLogger>().AsSingle();
        Container.Bind<IActionRegistry>().To<ActionRegistry>().AsSingle();
    }
}
