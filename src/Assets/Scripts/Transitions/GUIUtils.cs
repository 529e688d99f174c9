/*
 * Walks a transform hierarchy depth-first, handling every child before the node itself, and
 * applies one operation to each Text or Sprite component found: resetting it to transparent white,
 * fading it out, or doubling its time.
 */
using UnityEngine;

public class GUIUtils
{
	public GUIUtils()
	{
	}

	public static void CancelDefaultTransitionAndHide( Transform t )
	{
		if (t != null)
		{
			for(int i = 0, e = t.childCount; i < e; ++i)
				CancelDefaultTransitionAndHide( t.GetChild(i) );
			var anim = t.GetComponent<Transition>();
			if (anim != null)
			{
				anim.Init();
				anim.DeactivateAllNodes();
			}
			// Text takes precedence over Sprite: when an object has both, only the Text is reset.
			// Color32 with alpha 0 leaves the element fully transparent.
			var text = t.GetComponent<Text>();
			if (text != null)
			{
				text.Init();
				text.color = Utils.Color32( 255, 255, 255, 0 );
			}
			else
			{
				var sprite = t.GetComponent<Sprite>();
				if (sprite != null)
				{
					sprite.Init();
					sprite.color = Utils.Color32( 255, 255, 255, 0 );
				}
			}
		}
	}

	public static void FadeOutAllChildComponents( Transform t, float duration )
	{
		if (t != null)
		{
			// Recursion comes first, so the deepest children start fading before their parents.
			// The same Text-over-Sprite rule applies as in the method above.
			for(int i = 0, e = t.childCount; i < e; ++i)
				FadeOutAllChildComponents( t.GetChild(i), duration );
			var text = t.GetComponent<Text>();
			if (text != null)
			{
				text.FadeOut( duration );
			}
			else
			{
				var sprite = t.GetComponent<Sprite>();
				if (sprite != null)
				{
					sprite.FadeOut( duration );
				}
			}
		}
	}

	public static void DoubleTimeAllChildComponents( Transform t )
	{
		if (t != null)
		{
			for(int i = 0, e = t.childCount; i < e; ++i)
				DoubleTimeAllChildComponents( t.GetChild(i) );
			var text = t.GetComponent<Text>();
			if (text != null)
			{
				text.DoubleTime();
			}
			else
			{
				var sprite = t.GetComponent<Sprite>();
				if (sprite != null)
				{
					sprite.DoubleTime();
				}
			}
		}
	}
}
