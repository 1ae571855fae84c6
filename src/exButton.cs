/*
 * Swaps a GameObject's UIAtlas sprite to a pressed image for a short pulse, then back to the
 * normal image.
 */
using UnityEngine;
using System.Diagnostics;

public class exButton : MonoBehaviour {
	
	public string Normal;
	public string Clicked;
	/// <summary>
	/// Non-null while a pulse is running, and Press does nothing until then.
	/// </summary>
	public Stopwatch BlinkTime;
	public double PulseDuration = 0.5;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Press()
	{
		try {
			if (BlinkTime != null) return;
			SpriteManager.Instance.SetSprite(this.gameObject, "UIAtlas", Clicked);
			BlinkTime = new Stopwatch();
			BlinkTime.Start();
		} catch (System.Exception ex) {
			UnityEngine.Debug.LogError(ex.ToString());
		}
	}
	
	void Update () {
		// PulseDuration is in seconds; the default 0.5 restores the Normal sprite once more than
		// 500 ms have elapsed.
		if (BlinkTime != null && BlinkTime.ElapsedMilliseconds > PulseDuration*1000) {
			SpriteManager.Instance.SetSprite(this.gameObject, "UIAtlas", Normal);
			BlinkTime = null;	
		}
	}
}
