using System;
using System.IO;
using System.Linq;
using LostCubes.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game started as the host starts it, in a temporary user folder, driven frame by frame.</summary>
public sealed class Game : IDisposable
{
	public readonly string user;
	public HostSession session;

	readonly bool realTime;
	/// <summary>The game's log since this game started.</summary>
	public readonly StringWriter log = new StringWriter();

	public Game(string user = null, bool realTime = false)
	{
		this.user = user ?? Path.Combine(Path.GetTempPath(), "lostcubes-" + Guid.NewGuid().ToString("N"));
		this.realTime = realTime;
		Debug.output = log;
		Start();
	}

	// the start waits on the content check, which may take its full timeout when frames run faster than real time
	void Start()
	{
		session = new HostSession(user, realTime);
		for (int i = 0; i < 30 * 30 && (Main.inst == null || Main.inst.gameState != Main.GS_MENU_WELCOME); i++)
			session.Frame();
		session.Wait(1);
	}

	/// <summary>Quits and starts the game again on the same user folder.</summary>
	public void Restart()
	{
		Start();
	}

	public static Main main { get { return Main.inst; } }

	/// <summary>Taps the centre of the active object of that name with a collider, as `show` reports it.</summary>
	public void Tap(string name)
	{
		GameObject go = Player.Objects.Last(o => o.activeInHierarchy && o.name == name && o.collider != null);
		Vector3 p = go.collider.bounds.center - HostSession.CameraPosition;
		session.Touch(p.x, p.y);
		session.Wait(2);
	}

	public void TapAt(float x, float y)
	{
		session.Touch(x, y);
		session.Wait(2);
	}

	public GameObject Find(string name)
	{
		return Player.Objects.LastOrDefault(o => o.activeInHierarchy && o.name == name);
	}

	public string Clip(string name)
	{
		tk2dSpriteAnimationClip clip = Find(name).GetComponent<tk2dAnimatedSprite>().CurrentClip;
		return clip == null ? null : clip.name;
	}

	public int Count(string name)
	{
		return Player.Objects.Count(o => o.activeInHierarchy && o.name == name);
	}

	public void Wait(float seconds) { session.Wait(seconds); }

	public void Dispose()
	{
		Player.Reset();
		GoogleIABManager.owned.Clear();
		Debug.output = Console.Error;
		if (Directory.Exists(user)) Directory.Delete(user, true);
	}
}
