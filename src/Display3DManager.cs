/*
 * Creates the application's singleton manager objects from prefabs in a Resources folder and keeps
 * the services injected into it. InstantiateManagers checks each manager's static instance
 * accessor and creates a prefab only when that instance is missing, so calling it again leaves
 * existing managers alone. Most prefabs are created through the Zenject container so their own
 * injection runs; the collision manager is instantiated plainly. Init has to run before the
 * injected path, which uses the stored container.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class Display3DManager : MonoBehaviour
{
    //===============================PROPERTIES AND ATTRIBUTES=========================================================
    
    // injected
    private IDelayedDependencyBinder _delayedDependencyBinder;
    protected IApplicationFocusController _applicationFocusController;
    protected INetwork _network;
    protected DiContainer _container;
    protected API _api;
    protected LazyInject<IAuthentication> _authentication;
    protected LazyInject<IAuthKeyFactory> _authKeyFactory;
    protected ISessionInfo _sessionInfo;


    /// <summary>
    /// Prefix for Resources.Load; each manager name below is both the prefab file name under this
    /// path and the name given to the created object.
    /// </summary>
    protected string _managersResourcesPath = "Prefabs/Managers/";

    private string _graphicsManagerName = "GraphicsManager";
    private string _servicesManagerName = "ServicesManager";
    private string _sceneManagerName = "SceneManager";
    private string _dataLoadingManagerName = "DataLoadingManager";
    private string _assetManagerName = "AssetManager";
    private string _noteV2ManagerName = "NoteV2Manager";
    private string _collisionManagerName = "CollisionManager";

    //================================================================================================================
    
    protected GameObject InstantiateInjectedManager(string managerName)
    {
	    // Creates through the DI container so the prefab's dependencies are injected, parented
	    // under this object and renamed; any exception is logged and null is returned.
	    GameObject manager = null;
	    try
	    { 
			manager = _container.InstantiatePrefab(Resources.Load(_managersResourcesPath + managerName), new GameObjectCreationParameters { ParentTransform = transform, Name = managerName });
	    }
	    catch (Exception e)
	    {
		    Logger.LogError("Fail to instantiate Manager : " + managerName + ". Exception = " + e.Message);
	    }

	    return manager;
    }
    
    /// <summary>
    /// Plain Instantiate with no injection; worldPositionStays true keeps the prefab's world pose
    /// when parenting. A missing prefab or one that is not a GameObject throws inside the try,
    /// which logs and returns null.
    /// </summary>
    protected GameObject InstantiateManager(string managerName)
    {
	    GameObject manager = null;
	    try
	    {
		    manager = (GameObject) Instantiate(Resources.Load(_managersResourcesPath + managerName), transform, true);
		    manager.name = managerName;
	    }
	    catch (Exception)
	    {
		    Logger.LogError("Fail to instantiate Manager : " + managerName);
	    }
	    return manager;
    }
    
    /// <summary>
    /// Virtual so subclasses can change the set; creation order is collision, notes, graphics,
    /// services, scene, asset, then data loading, each skipped if its instance already exists.
    /// </summary>
    protected virtual void InstantiateManagers()
    {
        if (CollisionManager.GetInstance() == null)
        {
            InstantiateManager(_collisionManagerName);
        }
        
	    if (HUDNoteV2Manager.Instance == null)
	    {
		    InstantiateInjectedManager(_noteV2ManagerName);
	    }

	    if (GraphicsManager.GetInstance() == null)
	    {
		    InstantiateInjectedManager(_graphicsManagerName);
	    }

	    if (ServicesManager.GetInstance() == null)
	    {
		    InstantiateInjectedManager(_servicesManagerName);
	    }

	    if (SceneManager.GetInstance() == null)
	    {
		    InstantiateInjectedManager(_sceneManagerName);
	    }

	    if (AssetManager.GetInstance() == null)
	    {
		    InstantiateInjectedManager(_assetManagerName);
	    }

	    if (DataLoadingManager.Instance == null)
	    {
		    InstantiateInjectedManager(_dataLoadingManagerName);
	    }
    }

    /// <summary>
    /// Registers the session info instance first, then the remaining delayed bindings chosen by its
    /// IsV5 flag.
    /// </summary>
    protected void InstallDelayedBindings(ISessionInfo sessionInfo)
    {
	    _delayedDependencyBinder.InstallSessionInfoInstance(sessionInfo);
	    _delayedDependencyBinder.InstallDelayedBindings(sessionInfo.IsV5);
    }

    protected virtual void InstallDelayedAuthKeyInstanceBinding(bool isV5, IAuthenticationKey authenticationKey)
    {
	    _delayedDependencyBinder.InstallAuthKeyInstance(isV5, authenticationKey);
    }
    
    /// <summary>
    /// Zenject entry point; stores the services for the instantiation helpers and subclasses, and
    /// logs the app version.
    /// </summary>
    [Inject, UsedImplicitly]
    private void Init(INetwork network, IApplicationFocusController applicationFocusController, DiContainer container,
						LazyInject<IAuthentication> authentication, IDelayedDependencyBinder delayedDependencyBinder,
						API api, LazyInject<IAuthKeyFactory> authKeyFactory, IAppVersion appVersion)
    {
	    _applicationFocusController = applicationFocusController;
	    _network = network;
	    _container = container;
	    _authentication = authentication;
	    _delayedDependencyBinder = delayedDependencyBinder;
	    _api = api;
	    _authKeyFactory = authKeyFactory;
	    Logger.Log("==== Display 3D v. " + appVersion + " ====");
    }
}
