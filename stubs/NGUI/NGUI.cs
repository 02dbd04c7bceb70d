// Stand-in for the NGUI toolkit: panels, textures, labels, the scale tween and NGUITools.AddChild,
// only the members the game's scripts use. Nothing is drawn; the host reads the values.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public Vector2 clipOffset;
}

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
}

public class UILabel : MonoBehaviour
{
	public string text;
}

public class UIDragScrollView : MonoBehaviour { }

public class TweenScale : MonoBehaviour
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public float duration = 1f;
	private float elapsed;
	private bool playing;

	public void ResetToBeginning()
	{
		elapsed = 0f;
		transform.localScale = from;
	}

	public void PlayForward()
	{
		playing = true;
	}

	void Update()
	{
		if (!playing)
			return;
		elapsed += PlayerLoop.FRAME_SECONDS;
		float f = elapsed / duration;
		transform.localScale = f >= 1f ? to : from + (to - from) * f;
		playing = f < 1f;
	}
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject child = prefab.Clone(parent.transform);
		if (child.activeInHierarchy)
			child.Activate();
		return child;
	}
}
