/*
 * Unity component that owns the ValleMex SDK instance. It keeps one controller as Instance,
 * creates and initializes the SDK when Initialize is called, and then forwards Unity's Update,
 * pause and quit callbacks to it. Until Initialize has created the SDK object, those callbacks
 * return at once and IsInitialized is false.
 */
using System;
using King.Core;
using King.Core.Unity.Loader;
using King.Core.Unity.WebView;
using ValleMex.Unity;
using UnityEngine;
using ValleMex;
using KingApp;
using King.Core.Facebook;
using King.Core.Persistency.FileSystem;

public class ValleMexController : MonoBehaviour
{
	public ValleMexConfiguration Config;
	private ValleMexUnity valleMex;
	/// <summary>
	/// These three properties dereference valleMex without a null check, so read them only after
	/// Initialize has run.
	/// </summary>
	public EventDispatcher EventDispatcher { get { return valleMex.EventDispatcher; } }
	public ValleMexGraph Graph { get { return valleMex.Graph; } }
	public CrashReporting CrashReporting { get { return valleMex.CrashReporting; } }
	public bool IsInitialized { get { if (null == valleMex) { return false; } return valleMex.IsInitialized; } }

	public static ValleMexController Instance { get; private set; }

	void Awake()
	{
		Debug.Log("Awake ValleMexController");
		// The first instance wins; any later one destroys its own GameObject.
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{	UnityEngine.Object.DestroyObject(gameObject);
		}
	}
	public void Initialize()
	{
		try {
			valleMex = ScriptableObject.CreateInstance<ValleMexUnity>();
			Result initializeResult =
			valleMex.Initialize(Config.ToInitParameterList());
			UberDebug.LogChannel("KSDK", "ValleMex initialization result: " + initializeResult);
			UberDebug.LogChannel("KSDK", "Got coreUserId " + ValleMex.ValleMex.GetCoreUserId());
			UberDebug.LogChannel("KSDK", "Got installId " + ValleMex.ValleMex.GetInstallId());
		}
		catch (DllNotFoundException)
		{
			UberDebug.LogErrorChannel("KSDK", "ValleMex Libraries Are Not Found!");
			UberDebug.LogErrorChannel("KSDK","You need to run the ValleMex Import Script! :: King-> ValleMex->First Time Wizard");
		}
	}
	void Update()
	{
		if (null == valleMex)
		{
			return;
		}

		valleMex.Update();
	}
	void OnApplicationPause(bool paused)
	{
		if (null == valleMex)
		{
			return;
		}
		valleMex.OnApplicationPause(paused);
	}
	void OnApplicationQuit()
	{
		if (null == valleMex)
		{
			return;
		}
		valleMex.OnApplicationQuit();
	}
}
