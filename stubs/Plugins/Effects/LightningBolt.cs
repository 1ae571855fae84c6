// Stand-in for the LightningBolt effect script (stubs/Plugins): a line through the points that is removed when its life runs out; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
	public float Life;

	public static void Bolt(string _Style, List<Vector3> _Points, float _Life, float _Width, float _Jitter, float _Speed, int _Segments)
	{
		GameObject Go = new GameObject("LightningBolt" + _Style);
		LineRenderer Line = Go.AddComponent<LineRenderer>();
		Line.SetVertexCount(_Points.Count);
		for (int i = 0; i < _Points.Count; i++)
		{
			Line.SetPosition(i, _Points[i]);
		}
		Go.AddComponent<LightningBolt>().Life = _Life;
	}

	void Update()
	{
		Life -= Time.deltaTime;
		if (Life <= 0)
		{
			Destroy(gameObject);
		}
	}
}
