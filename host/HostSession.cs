using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace LostCubes.Host
{
	/// <summary>The phone's part: starts the game as an Android player, runs its frames and feeds it touches, the back
	/// key, pause and native-alert answers. The program reads these as commands; the tests call them directly.</summary>
	public class HostSession
	{
		public const float FrameTime = 1f / 30f;
		readonly bool realTime;

		public HostSession(string userFolder, bool realTime)
		{
			this.realTime = realTime;
			Player.Reset();
			Directory.CreateDirectory(userFolder);
			Application.persistentDataPath = Path.GetFullPath(userFolder);
			Application.dataPath = Path.Combine(AppContext.BaseDirectory, "LostCubes.apk");
			Application.resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
			Application.quitRequested = false;
			EtceteraAndroid.openAlert = null;
			// a new start is a new process: no earlier game's handlers stay subscribed to the plugins' events
			foreach (Type plugin in new[] { typeof(GoogleIABManager), typeof(EtceteraAndroidManager), typeof(TwitterAndroidManager) })
				foreach (FieldInfo f in plugin.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
			GameScenes.Register();
			Player.LoadScene("Loader");
		}

		public void Frame(Touch[] touches = null, KeyCode[] down = null, KeyCode[] up = null)
		{
			DateTime start = DateTime.UtcNow;
			// an open native alert is modal: the game gets no touch and no key until it is answered
			if (EtceteraAndroid.openAlert != null) { touches = null; down = null; up = null; }
			Player.Step(FrameTime, touches, down, up);
			if (realTime)
			{
				double left = FrameTime * 1000 - (DateTime.UtcNow - start).TotalMilliseconds;
				if (left > 0) Thread.Sleep((int)left);
			}
		}

		public void Wait(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / FrameTime) && !Application.quitRequested; i++) Frame();
		}

		public void Touch(float x, float y)
		{
			Frame(new[] { new Touch(TouchPhase.Began, new Vector2(x, y)) });
			Frame(new[] { new Touch(TouchPhase.Ended, new Vector2(x, y)) });
		}

		public void Drag(IList<Vector2> points)
		{
			for (int i = 0; i < points.Count; i++)
				Frame(new[] { new Touch(i == 0 ? TouchPhase.Began : TouchPhase.Moved, points[i]) });
			Frame(new[] { new Touch(TouchPhase.Ended, points[points.Count - 1]) });
		}

		public void Back()
		{
			Frame(null, new[] { KeyCode.Escape });
			Frame(null, null, new[] { KeyCode.Escape });
		}

		public void Pause(bool paused) { Player.SendApplicationPause(paused); }

		public bool Alert(string text) { return EtceteraAndroid.PressButton(text); }

		public static Vector3 CameraPosition
		{
			get { return Main.inst != null && Main.inst.camera != null ? Main.inst.camera.transform.position : Vector3.zero; }
		}

		public string Show()
		{
			StringBuilder sb = new StringBuilder();
			CultureInfo ci = CultureInfo.InvariantCulture;
			sb.AppendLine("gameState 0x" + (Main.inst != null ? Main.inst.gameState : 0u).ToString("X8"));
			sb.AppendLine("alert " + (EtceteraAndroid.openAlert == null ? "none" : string.Join(" | ", EtceteraAndroid.openAlert).Replace("\n", " ")));
			Vector3 cam = CameraPosition;
			foreach (GameObject go in Player.Objects)
			{
				if (!go.activeInHierarchy) continue;
				Collider c = go.collider;
				tk2dAnimatedSprite anim = go.GetComponent<tk2dAnimatedSprite>();
				string clip = anim != null && anim.CurrentClip != null ? anim.CurrentClip.name : null;
				if (c != null && c.enabled)
				{
					Bounds b = c.bounds;
					sb.AppendLine(string.Format(ci, "collider {0} center {1:0} {2:0} size {3:0} {4:0}{5}", go.name,
						b.center.x - cam.x, b.center.y - cam.y, b.size.x, b.size.y, clip != null ? " clip " + (anim.anim != null ? anim.anim.name + ":" : "") + clip : ""));
				}
				else if (clip != null)
				{
					Vector3 p = go.transform.position - cam;
					sb.AppendLine(string.Format(ci, "sprite {0} center {1:0} {2:0} clip {3}", go.name, p.x, p.y, clip));
				}
				tk2dTextMesh text = go.GetComponent<tk2dTextMesh>();
				if (text != null && text.color.a > 0 && (go.renderer == null || go.renderer.enabled) && text.text != "")
					sb.AppendLine("text " + go.name + ": " + text.text.Replace("\n", " "));
			}
			return sb.ToString();
		}
	}
}
