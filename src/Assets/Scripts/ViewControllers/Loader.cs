/*
 * Singleton loading screen that fits its background to the screen on Awake. Start waits until
 * VersionControl reports initialized, then loads GameScene additively in a coroutine. That
 * coroutine tracks load progress, fills progress to 1 over time, publishes it to barProgress and
 * unloads unused assets. Hide destroys the background and loader camera once they are no longer
 * needed.
 */
using UnityEngine;
using System;
using System.Collections;

public class Loader : MonoBehaviour {
	public static Loader inst;

	public Transform background;

	public bool visible = true;

	//======= control automatically by loading scenes
	//camera
	public tk2dCamera loaderCamera;
	//progress bar
	public float barProgress = 0f;
	/// <summary>
	/// Internal value; barProgress receives it only after the load and the fill-up both finish.
	/// </summary>
	float progress = 0f;
	float BAR_MIN_WIDTH = 0.05f;

	void Awake()
	{
		barProgress = BAR_MIN_WIDTH;
		inst = this;
		// Uniform scale from screen width. A screen twice Main.BASE_WIDTH doubles both the x and y
		// scale of the background.
		float scale = Screen.width / Main.BASE_WIDTH;// fit width
		Vector3 scale2d = background.localScale;
		scale2d.x *= scale;
		scale2d.y *= scale;
		background.localScale = scale2d;
		Vector3 pos = background.position;//fit height
		Device.Init();
		// y comes from screen height minus half of the fixed height scaled by the same factor, and
		// x is scaled by that factor too.
		pos.y = Screen.height - 1136 * scale / 2;
		pos.x *= scale;
		background.position = pos;
	}

	IEnumerator Start()
	{
		VersionControl.inst.CheckNewVersion();
		// Polls every 0.1 s, so scene loading starts only after version checking is initialized.
		while(!VersionControl.inst.initialized)
			yield return new WaitForSeconds( 0.1f );
		
		Utils.LogWarning( "Loader:Start() Done" );
		StartLoadSceneAsync( "GameScene", true );
		yield return 0;

	}

	//this object is a singleton, show/hide views will call this
	public void Show()
	{
		visible = true;
	}

	/// <summary>
	/// References are nulled after destruction, so later calls only set visible.
	/// </summary>
	public void Hide()
	{
		visible = false;
		if (background != null)
		{
			Destroy( background.gameObject );
			background =  null;
		}
		
		if (loaderCamera != null)
		{
			Destroy( loaderCamera.gameObject );
			loaderCamera = null;
		}
	}

	void StartLoadSceneAsync( string sceneName, bool additive )
	{
		progress = 0f;
		barProgress = BAR_MIN_WIDTH;
		Utils.LogWarning( "Loader:StartLoadSceneAsync() sceneName:" + sceneName );
		StartCoroutine( LoadSceneAsync ( sceneName, additive ) );
	}

	IEnumerator LoadSceneAsync( string sceneName, bool additive )
	{
		// Additive loading keeps the current scene's objects, this loader included, alive.
		AsyncOperation async = (additive) ? Application.LoadLevelAdditiveAsync( sceneName ) : Application.LoadLevelAsync( sceneName );

		while (!async.isDone)
		{
			progress = async.progress;
			Utils.LogWarning( "Loader:LoadSceneAsync() sceneName:" + sceneName + " async return 0" );
			yield return 0;
		}
		Utils.LogWarning( "Loader:LoadSceneAsync() sceneName:" + sceneName + " async is Done" );
		// After the load, progress climbs by frame time, so going from 0.9 to 1 takes about 0.1 s.
		while (progress < 1f)
		{
			progress += Time.deltaTime;
			if (progress > 1f)
			{
				progress = 1f;
			}
			GC.Collect();
			Utils.LogWarning( "Loader:LoadSceneAsync() sceneName:" + sceneName + " progressBar return 0" );
			yield return 0;
		}
		Utils.LogWarning( "Loader:LoadSceneAsync() sceneName:" + sceneName + " progressBar is Done "  );
		barProgress = progress;
		// Runs once, after the bar is complete, to release assets no scene references any more.
		Resources.UnloadUnusedAssets();
		Utils.LogWarning( "Loader:LoadSceneAsync() sceneName:" + sceneName + " DONE" );
	}


}
