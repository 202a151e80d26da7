/*
 * Registers the services whose implementation depends on the API version, choosing one of two
 * parallel sets from a flag given at construction. Install builds the installer with that flag and
 * then calls InstallBindings. InstallBindings binds user settings for both versions and then
 * either the V5 set or the V4 set. The V5 set adds token authentication plus user, locale, item
 * type and variant services. The V4 set adds cookie authentication and a few V4-only services.
 * Most bindings are single instances, factories that build a new object per Create call, or log
 * senders added as components.
 */
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Binder for delayed display dependent bindings
/// </summary>
public class DelayedDisplayInstaller : Installer<bool, DelayedDisplayInstaller>
{
    /// <summary>
    /// Set once from the Install argument; selects the branch taken in InstallBindings.
    /// </summary>
    private readonly bool _isV5;

    //-------------------------------
    DelayedDisplayInstaller(bool isV5)
    {
        _isV5 = isV5;
    }

    //-------------------------------
    /// <summary>
    /// Install dependencies
    /// </summary>
    public override void InstallBindings()
    {
        // Bound before the branch, so IUserSettings resolves for both versions; NonLazy makes
        // Zenject create it eagerly instead of waiting until something injects it.
        Container.Bind<IUserSettings>().To<UserSettings>().AsSingle().NonLazy();

        // Both branches bind many of the same contracts to different classes, so code that
        // injects, for example, IAuthentication or IConfigRequester gets AuthenticationV5 or
        // AuthenticationV4 depending on this flag. A contract bound in only one branch has no
        // binding in the other, and injecting it there fails.
        if(_isV5)
        {
            Container.Bind<IAuthentication>().To<AuthenticationV5>().AsSingle();
            Container.Bind<IAuthRequester>().To<TokenRequester>().AsSingle();
            Container.Bind<IAuthRefresher>().To<TokenRefresher>().AsSingle();
            Container.Bind<ICampaignRequester>().To<CampaignRequesterV5>().AsSingle();
            Container.Bind<ICampaign>().To<Campaign>().AsSingle();
            Container.Bind<IGuidelineRequester>().To<GuidelineRequesterV5>().AsSingle();
            Container.Bind<IGuideline>().To<Guideline>().AsSingle();
            Container.Bind<IGuidelineSourceRequester>().To<GuidelineSourceRequesterV5>().AsSingle();
            // The string passed to IAuthKeyFactory.Create goes into a new Token; the V4 branch
            // builds an AuthenticationCookie instead, so the concrete key type follows the
            // version.
            Container.BindFactory<string, IAuthenticationKey, IAuthKeyFactory>().To<Token>();
            Container.Bind<IConfigRequester>().To<ConfigRequesterV5>().AsSingle();
            // User privileges, user infos and locales are bound here and nowhere in the V4 branch,
            // so anything injecting them only resolves for V5 connections.
            Container.Bind<IUserPrivilegesRequester>().To<UserPrivilegesRequester>().AsSingle();
            Container.Bind<IUserPrivileges>().To<UserPrivileges>().AsSingle();
            Container.Bind<IUserInfosRequester>().To<UserInfosRequester>().AsSingle();
            Container.Bind<IUserInfos>().To<UserInfos>().AsSingle();
            Container.Bind<ILocalesRequester>().To<LocalesRequester>().AsSingle();
            Container.Bind<ILocales>().To<Locales>().AsSingle();
            // All four filter factories take the same category dictionary and differ only by
            // contract and factory type, which is how Zenject tells them apart; each Create call
            // returns a new filter.
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, ICatalogItemFilter, ElementFilterFactory<ICatalogItemFilter>>().To<CatalogItemFilter>();
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, IFolderItemFilter, ElementFilterFactory<IFolderItemFilter>>().To<FolderItemFilter>();
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, IGuidelineFilter, ElementFilterFactory<IGuidelineFilter>>().To<GuidelineFilter>();
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, IAssetFilter, ElementFilterFactory<IAssetFilter>>().To<AssetFilter>();
            Container.BindFactory<ILog, ITechLog, TechLogFactory>().To<TechLogV5>();
            Container.BindFactory<string, IActionLog, ActionLogFactory>().To<ActionLog>();
            // Factories with no parameters: each Create call gives a fresh list rather than a
            // shared single instance.
            Container.BindFactory<IElementList<ICatalogItem>, ItemListFactory>().To<CatalogItemList>();
            Container.BindFactory<IItemVariantsList, ItemVariantsListFactory>().To<ItemVariantsList>();
            Container.BindFactory<IPNGExportModel, ExportModelFactory<IPNGExportModel>>().To<PNGExportModel>();
            Container.BindFactory<string, ExportType, IExportHandler, ExportHandlerFactory>().To<ExportHandlerV5>();
            Container.Bind<IAssetListRequester>().To<AssetListRequester>().AsSingle();
            Container.Bind<IElementListRequester<ICatalogItem, ICatalogItemFilter>>().To<ItemListRequesterV5>().AsSingle();
            Container.Bind<IItemListAdditionalDataRequester>().To<ItemListAdditionalDataRequester>().AsSingle();
            Container.Bind<INewFeaturesRequester>().To<NewFeaturesRequesterV5>().AsSingle();
            Container.Bind<ISceneSourceSaver>().To<SceneSourceSaverV5>().AsSingle();
            Container.Bind<IElementListRequester<IFolderItem, IFolderItemFilter>>().To<FolderListRequesterV5>().AsSingle();
            Container.Bind<IElementListRequester<IGuideline, IGuidelineFilter>>().To<GuidelineListRequesterV5>().AsSingle();
            Container.Bind<IGuidelineTypes>().To<GuidelineTypesV5>().AsSingle();
            Container.Bind<IActionLogClearer>().To<ActionLogClearerV5>().AsSingle();
            // Log senders are created as new components on the context's root GameObject, one per
            // container because of AsSingle, rather than as plain objects.
            Container.Bind<ILogSender<IActionLog>>().To<ActionLogSender>().FromNewComponentOnRoot().AsSingle();
            Container.Bind<ILogSender<ITechLog>>().To<TechLogSenderV5>().FromNewComponentOnRoot().AsSingle();
            Container.Bind<IItemSheetUrlProvider>().To<ItemSheetUrlProvider>().AsSingle();
            Container.Bind<ICompositeSourceRequester>().To<CompositeSourceRequester>().AsSingle();
            Container.Bind<ICompositeExporter>().To<CompositeExporterV5>().AsSingle();
            Container.Bind<IItemVariantsRequester>().To<ItemVariantsRequester>().AsSingle();
            // ExportCameraFactory.Create takes two floats and two Vector3 values, which are passed
            // through to the new ExportCamera.
            Container.BindFactory<float, float, UnityEngine.Vector3, UnityEngine.Vector3, IExportCamera, ExportCameraFactory>().To<ExportCamera>();
            // Item types and its used, available and plain requesters are bound together here; the
            // V4 branch binds IItemTypes alone.
            Container.Bind<IItemTypes>().To<ItemTypesV5>().AsSingle();
            Container.Bind<IUsedItemTypesRequester>().To<UsedItemTypesRequester>().AsSingle();
            Container.Bind<IAvailableItemTypesRequester>().To<AvailableItemTypesRequester>().AsSingle();
            Container.Bind<IItemTypesRequester>().To<ItemTypesRequester>().AsSingle();
        }
        else
        {
            // V4 binds cookie-based authentication, requester and refresher in place of the
            // token-based trio.
            Container.Bind<IAuthentication>().To<AuthenticationV4>().AsSingle();
            Container.Bind<IAuthRequester>().To<CookieRequester>().AsSingle();
            Container.Bind<IAuthRefresher>().To<CookieRefresher>().AsSingle();
            Container.Bind<ICampaignRequester>().To<CampaignRequesterV4>().AsSingle();
            Container.Bind<IGuidelineRequester>().To<GuidelineRequesterV4>().AsSingle();
            Container.Bind<ICampaign>().To<Campaign_VO>().AsSingle();
            Container.Bind<IGuidelineSourceRequester>().To<GuidelineSourceRequesterV4>().AsSingle();
            Container.BindFactory<string, IAuthenticationKey, IAuthKeyFactory>().To<AuthenticationCookie>();
            Container.Bind<IConfigRequester>().To<ConfigRequesterV4>().AsSingle();
            Container.Bind<INewFeaturesRequester>().To<NewFeaturesRequesterV4>().AsSingle();
            // Binds the concrete class to itself, so it is injected by its own type, and only for
            // V4 connections.
            Container.Bind<BrideBex>().AsSingle();
            Container.Bind<IElementListRequester<IFolderItem, IFolderItemFilter>>().To<FolderListRequesterV4>().AsSingle();
            Container.Bind<IElementListRequester<ICatalogItem, ICatalogItemFilter>>().To<ItemListRequesterV4>().AsSingle();
            Container.Bind<IElementListRequester<IGuideline, IGuidelineFilter>>().To<GuidelineListRequesterV4>().AsSingle();
            // For catalog and folder filters the V4 branch hands construction to custom factory
            // classes through FromFactory, while the guideline filter below is built directly like
            // the V5 filters.
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, ICatalogItemFilter, ElementFilterFactory<ICatalogItemFilter>>().FromFactory<CatalogItemFilterFactoryV4>();
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, IFolderItemFilter, ElementFilterFactory<IFolderItemFilter>>().FromFactory<FolderItemFilterFactoryV4>();
            Container.BindFactory<Dictionary<ElementFilter.FilterCategory,List<string>>, IGuidelineFilter, ElementFilterFactory<IGuidelineFilter>>().To<Guideline_Filter_VO>();
            Container.BindFactory<ILog, ITechLog, TechLogFactory>().To<TechLogV4>();
            Container.BindFactory<string, IActionLog, ActionLogFactory>().To<ActionLogV4>();
            Container.BindFactory<IPNGExportModel, ExportModelFactory<IPNGExportModel>>().To<PNGExportModelV4>();
            Container.BindFactory<string, ExportType, IExportHandler, ExportHandlerFactory>().To<ExportHandlerV4>();
            Container.Bind<ISceneSourceSaver>().To<SceneSourceSaverV4>().AsSingle();
            Container.Bind<IGuidelineTypes>().To<GuidelineTypesV4>().AsSingle();
            Container.Bind<IActionLogClearer>().To<ActionLogClearerV4>().AsSingle();
            Container.Bind<ILogSender<IActionLog>>().To<ActionLogSenderV4>().FromNewComponentOnRoot().AsSingle();
            Container.Bind<ILogSender<ITechLog>>().To<TechLogSenderV4>().FromNewComponentOnRoot().AsSingle();
            Container.Bind<IItemSheetUrlProvider>().To<ItemSheetUrlProviderV4>().AsSingle();
            Container.Bind<ICompositeSourceRequester>().To<CompositeSourceRequesterV4>().AsSingle();
            Container.Bind<ICompositeExporter>().To<CompositeExporterV4>().AsSingle();
            Container.BindFactory<float, float, UnityEngine.Vector3, UnityEngine.Vector3, IExportCamera, ExportCameraFactory>().To<ExportCameraV4>();
            Container.Bind<IItemTypes>().To<ItemTypesV4>().AsSingle();
            // Only the V4 branch binds IGuidelineSourceDateRequester.
            Container.Bind<IGuidelineSourceDateRequester>().To<GuidelineSourceDateRequester>().AsSingle();
        }
    }
}
