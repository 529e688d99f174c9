// Stand-in for 2D Toolkit 1.x (a renderer): sprites, animated sprites, text meshes and the pixel camera keep their
// state only. An animated sprite's clips are names (its own "clips", or its "anim" library's); nothing is drawn.
// A played clip lasts CLIP_TIME seconds and then raises the sprite's animation event, as a clip's last frame does.
using System.Collections.Generic;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color { get; set; } = Color.white;
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50, 50);
}

public class tk2dSpriteAnimationClip
{
	public string name;
}

public class tk2dSpriteAnimationFrame { }

public class tk2dSpriteAnimation : MonoBehaviour
{
	public string[] clips = new string[0];
}

public class tk2dAnimatedSprite : tk2dSprite
{
	public delegate void AnimationEventDelegate(tk2dAnimatedSprite sprite, tk2dSpriteAnimationClip clip, tk2dSpriteAnimationFrame frame, int frameNum);

	public tk2dSpriteAnimation anim;
	public AnimationEventDelegate animationEventDelegate;
	public string[] clips = new string[0];
	public int clipId;
	public const float CLIP_TIME = 0.5f;
	int current = -1;
	float playing = -1;

	string[] Library { get { return anim != null ? anim.clips : clips; } }

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return current >= 0 && current < Library.Length ? new tk2dSpriteAnimationClip { name = Library[current] } : null; }
	}

	public int GetClipIdByName(string name) { return System.Array.IndexOf(Library, name); }
	public void Play() { Play(clipId); }
	public void Play(string name) { Play(GetClipIdByName(name)); }
	public void Play(int id) { current = id; playing = CLIP_TIME; }
	public void Stop() { current = -1; playing = -1; }

	void Update()
	{
		if (playing < 0 || (playing -= Time.deltaTime) >= 0) return;
		if (animationEventDelegate != null && CurrentClip != null)
			animationEventDelegate(this, CurrentClip, new tk2dSpriteAnimationFrame(), 0);
	}
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text { get; set; } = "";
	public Color color { get; set; } = Color.white;
	public void Commit() { }
}

public class tk2dCamera : MonoBehaviour
{
	public static tk2dCamera inst;
	void Awake() { inst = this; }
}
