/*
 * Bootstraps the game. On start it initialises GameConfig and the ValleMex controller, connects to
 * the server and, whether the connection succeeds or fails, loads the next scene additively. Once
 * that scene is loaded, its tagged scene controller is initialized, its progress drives a loading
 * screen, and full progress marks the game as started. Resuming from pause after that point
 * unloads the tutorial and main scenes and repeats the connect-or-load path.
 */
using King.Core.Future;
using DG.Tweening;
using System.Collections;
using ValleMex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class GameInit : MonoBehaviour
{
    static GameInit s_Instance = null;

    [SerializeField]
    private string m_NextScene = "Hotel";

    private LoadingUI m_LoadingScreen = null;
    private bool m_Started = false;

    protected void Awake()
    {
        // A later copy destroys itself, so only the first instance survives scene loads.
        if (s_Instance)
        {
            Destroy(gameObject);
            return;
        }

        s_Instance = this;
        DontDestroyOnLoad(gameObject);
        CreateLoadingScreen();
    }

    protected void Start()
    {
        // Config loads first, then the controller, then the connection, in this order.
        GameConfig.Instance.Initialise();
        ValleMexController.Instance.Initialize();
        ConnectToServer();
    }

    private void ConnectToServer()
    {
        Debug.Log("Begin server connection");
        Future<ConnectionStatus> future = ValleMexController.Instance.Graph.Connect(SigninNetwork.Kingdom);

        // Both the error and the success callbacks load the next scene.
        future.Error += (code, message, data) =>
        {
            Debug.LogWarningFormat("{1} {0}", code, message);
            this.LoadNextScene();
        };

        future.Done += (result) =>
        {
            Debug.Log("Connected! " + result.ConnectionState);
            this.LoadNextScene();
        };
    }

    private void DestroyLoadingScreen()
    {
        if ( m_LoadingScreen )
        {
            Destroy(m_LoadingScreen.gameObject);
            m_LoadingScreen = null;
        }
    }

    private void CreateLoadingScreen()
    {
        DestroyLoadingScreen();

        var src = Resources.Load<LoadingUI>("LoadingUI");
        if (null == src)
        {
            return;
        }

        m_LoadingScreen = GameObject.Instantiate(src);
        m_LoadingScreen.SetProgress(string.Empty, 0);
    }

    private void LoadNextScene()
    {
        // When the game is already in the target scene, its controller starts without loading the
        // scene again.
        if (SceneManager.GetActiveScene().name == m_NextScene)
        {
            StartSceneController(SceneManager.GetActiveScene());
            return;
        }

        // Removing the handler first keeps a single subscription across repeated calls.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.LoadSceneAsync(m_NextScene, LoadSceneMode.Additive);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name != m_NextScene)
        {
            return;
        }

        // Stays subscribed: the cheats' LoadScene("Hotel") reload needs its new scene controller started too.
        StartSceneController(scene);
    }

    private ISceneController FindSceneController(Scene scene)
    {
        ISceneController controller = null;
        
        // Looks the controller up by tag across loaded scenes.
        var sceneCtrlGO = GameObject.FindWithTag("scene_controller");

        if (null == sceneCtrlGO)
        {
            return null;
        }

        controller = sceneCtrlGO.GetComponent<ISceneController>();

        return controller;
    }

    private void StartSceneController(Scene scene)
    {
        var controller = FindSceneController(scene);

        if (null == controller)
        {
            Debug.LogWarning("Missing scene controller.");
            return;
        }

        // Subscribes before Initialize so that progress reported during it reaches the loading
        // screen.
        controller.OnInitializeProgress += HandleSceneController_OnInitializeProgress;
        controller.Initialize();
    }

    private void HandleSceneController_OnInitializeProgress(ISceneController scene, string message, float progress)
    {
        if (m_LoadingScreen)
        {
            m_LoadingScreen.SetProgress(message, progress);
        }

        // Progress below 1 only updates the screen; 1 or more removes the screen and marks the
        // game started, which enables a reload on resume.
        if (1 > progress)
        {
            return;
        }

        DestroyLoadingScreen();
        m_Started = true;
    }

    private void OnApplicationPause(bool paused)
    {
        if (!m_Started)
        {
            return;
        }

        if (paused)
        {
        }
        else
        {
            // When game resumes after paused/backgrounded
            m_Started = false;
            StartCoroutine(ReloadGame());
        }
    }

    private IEnumerator ReloadGame()
    {
        CreateLoadingScreen();
        // Kills all running tweens, without completing them, before their scenes are unloaded.
        DOTween.KillAll(false);

        List<TutorialTrigger> tutorials = HintSystem.GetAllLoadedTutorialScenes();

        var tutorialCount = tutorials.Count;
        // Tutorial scenes unload one at a time, each awaited, before the main scene.
        for (var i = 0; tutorialCount > i; i++)
        {
            AsyncOperation unloadTutorialScene = SceneManager.UnloadSceneAsync(tutorials[i].stageName);
            yield return unloadTutorialScene;
        }
        
        AsyncOperation unloadMainScene = SceneManager.UnloadSceneAsync(m_NextScene);
        yield return unloadMainScene;

        // A graph that is still connected skips the reconnect and goes straight to loading the
        // scene.
        if (ValleMexController.Instance.Graph.ConnectionState == ValleMex.ConnectionState.Connected)
        {
            Debug.Log("[Reloading] KSDK Graph is still connected.");
            this.LoadNextScene();
        }
        else
        {
            Debug.Log("[Reloading] KSDK Graph reconnecting..");
            this.ConnectToServer();
        }
    }
}
