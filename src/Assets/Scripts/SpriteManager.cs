using System.Collections.Generic;
using UnityEngine;

// Makes and reskins ex2D sprites by ID "Atlas,sprite". There is no art: every sprite is a blank placeholder of
// exSprite.PlaceholderSize, and the ID is kept on the object's SpriteInfo.
public class SpriteManager
{
	static SpriteManager _Instance;

	readonly Stack<GameObject> Pool = new Stack<GameObject>();
	readonly Dictionary<string, exAtlas> Atlases = new Dictionary<string, exAtlas>();
	GameObject _SpritePrefab;

	public static SpriteManager Instance
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = new SpriteManager();
			}
			return _Instance;
		}
	}

	// Drops the pool and the caches between scenes.
	public static void Release()
	{
		if (_Instance == null)
		{
			return;
		}
		foreach (GameObject go in _Instance.Pool)
		{
			if (go != null)
			{
				Object.Destroy(go);
			}
		}
		_Instance = null;
	}

	// Gives a reusable sprite back to the pool; any other object is destroyed.
	public static void ReleaseSprite(GameObject _Sprite)
	{
		if (_Sprite == null)
		{
			return;
		}
		SpriteInfo Info = _Sprite.GetComponent<SpriteInfo>();
		if (Info == null || !Info.bReusable)
		{
			Object.Destroy(_Sprite);
			return;
		}
		_Sprite.transform.parent = null;
		_Sprite.SetActive(false);
		Instance.Pool.Push(_Sprite);
	}

	// No texels to test: a sprite is opaque everywhere inside its bounds.
	public static bool PixelPerfectHitTest(Vector2 _WorldPoint, exSprite _Sprite)
	{
		Rect r = _Sprite.boundingRect;
		Vector3 p = _Sprite.transform.position;
		Vector3 s = _Sprite.transform.lossyScale;
		float x1 = p.x + r.x * s.x;
		float x2 = p.x + (r.x + r.width) * s.x;
		float y1 = p.y + r.y * s.y;
		float y2 = p.y + (r.y + r.height) * s.y;
		return _WorldPoint.x >= Mathf.Min(x1, x2) && _WorldPoint.x <= Mathf.Max(x1, x2) && _WorldPoint.y >= Mathf.Min(y1, y2) && _WorldPoint.y <= Mathf.Max(y1, y2);
	}

	// The prefab that particles are instantiated from.
	public GameObject SpritePrefab
	{
		get
		{
			if (_SpritePrefab == null)
			{
				_SpritePrefab = Resources.Load("Prefabs/SpritePrefab") as GameObject;
			}
			return _SpritePrefab;
		}
	}

	public GameObject CreateSprite(string _ID, exPlane.Anchor _Anchor = exPlane.Anchor.MidCenter, bool _bReusable = false)
	{
		GameObject go = _bReusable ? CreateReusableSprite(_ID) : NewSprite(_ID);
		go.GetComponent<exSprite>().anchor = _Anchor;
		return go;
	}

	public GameObject CreateSprite(string _Atlas, string _Sprite, bool _bReusable = false)
	{
		return CreateSprite(_Atlas + "," + _Sprite, exPlane.Anchor.MidCenter, _bReusable);
	}

	// The caller names the object after its command; the BoxCollider follows the sprite's bounds.
	public GameObject CreateCollidableSprite(string _ID, exPlane.Anchor _Anchor = exPlane.Anchor.MidCenter, bool _bReusable = false)
	{
		GameObject go = CreateSprite(_ID, _Anchor, _bReusable);
		AddCollision(go);
		return go;
	}

	public GameObject CreateReusableSprite(string _ID)
	{
		while (Pool.Count > 0)
		{
			GameObject go = Pool.Pop();
			if (go == null)
			{
				continue;
			}
			go.SetActive(true);
			go.name = _ID;
			go.transform.localPosition = new Vector3(0, 0, 0);
			go.transform.localScale = new Vector3(1, 1, 1);
			go.transform.rotation = Quaternion.identity;
			exSprite Sprite = go.GetComponent<exSprite>();
			Sprite.customSize = false;
			Sprite.scale = new Vector2(1, 1);
			Sprite.ppfScale = new Vector2(1, 1);
			Sprite.color = new Color(1, 1, 1, 1);
			Sprite.anchor = exPlane.Anchor.MidCenter;
			SetSprite(go, _ID);
			return go;
		}
		GameObject NewObject = NewSprite(_ID);
		NewObject.GetComponent<SpriteInfo>().bReusable = true;
		return NewObject;
	}

	public GameObject CreateReusableCollidableSprite(string _ID, exPlane.Anchor _Anchor)
	{
		GameObject go = CreateSprite(_ID, _Anchor, true);
		AddCollision(go);
		return go;
	}

	// A textured quad from Resources (DumbSprite), for the tiled backgrounds.
	public GameObject CreateDumbSprite(string _ResourcePath)
	{
		GameObject go = new GameObject(_ResourcePath);
		go.AddComponent<QualeVel.DumbSprite>().LoadImage(_ResourcePath);
		return go;
	}

	public void SetSprite(GameObject _Object, string _ID)
	{
		string[] Parts = _ID.Split(',');
		SetSprite(_Object, Parts[0], Parts.Length > 1 ? Parts[1] : string.Empty);
	}

	// A sprite given by its index in the atlas.
	public void SetSprite(GameObject _Object, string _Atlas, int _Index)
	{
		SetSprite(_Object, _Atlas, _Index.ToString());
	}

	// Shows the sprite at its own size unless the caller has fixed the size.
	public void SetSprite(GameObject _Object, string _Atlas, string _Sprite)
	{
		SpriteInfo Info = GetInfo(_Object);
		Info.Atlas = _Atlas;
		Info.Sprite = _Sprite;
		exSprite Sprite = _Object.GetComponent<exSprite>();
		if (Sprite != null && !Sprite.customSize)
		{
			Vector2i Size = GetSpriteSize(_Atlas, _Sprite);
			Sprite.width = Size.x;
			Sprite.height = Size.y;
		}
	}

	public void SetSpriteCheck(GameObject _Object, string _ID)
	{
		SpriteInfo Info = _Object.GetComponent<SpriteInfo>();
		if (Info == null || Info.ID != _ID)
		{
			SetSprite(_Object, _ID);
		}
	}

	public void SetSpriteCheck(GameObject _Object, string _Atlas, string _Sprite)
	{
		SpriteInfo Info = _Object.GetComponent<SpriteInfo>();
		if (Info == null || Info.Atlas != _Atlas || Info.Sprite != _Sprite)
		{
			SetSprite(_Object, _Atlas, _Sprite);
		}
	}

	// Reskins an exSpriteBorder; its width and height stay as they are.
	public void SetSpriteBorder(GameObject _Object, string _Atlas, string _Sprite)
	{
		SpriteInfo Info = GetInfo(_Object);
		Info.Atlas = _Atlas;
		Info.Sprite = _Sprite;
	}

	public Vector2i GetSpriteSize(string _ID)
	{
		string[] Parts = _ID.Split(',');
		return GetSpriteSize(Parts[0], Parts.Length > 1 ? Parts[1] : string.Empty);
	}

	public Vector2i GetSpriteSize(string _Atlas, string _Sprite)
	{
		return new Vector2i((int)exSprite.PlaceholderSize, (int)exSprite.PlaceholderSize);
	}

	public exAtlas GetAtlas(string _Name)
	{
		exAtlas Atlas;
		if (!Atlases.TryGetValue(_Name, out Atlas))
		{
			Atlas = new exAtlas();
			Atlas.name = _Name;
			Atlas.texture.name = _Name;
			Atlases[_Name] = Atlas;
		}
		return Atlas;
	}

	GameObject NewSprite(string _ID)
	{
		GameObject go = GameObject.Instantiate(SpritePrefab);
		go.name = _ID;
		SetSprite(go, _ID);
		return go;
	}

	static void AddCollision(GameObject _Object)
	{
		exCollisionHelper Helper = _Object.GetComponent<exCollisionHelper>();
		if (Helper == null)
		{
			Helper = _Object.AddComponent<exCollisionHelper>();
		}
		Helper.autoResizeCollision = true;
		Helper.AddBoxCollider();
	}

	static SpriteInfo GetInfo(GameObject _Object)
	{
		SpriteInfo Info = _Object.GetComponent<SpriteInfo>();
		if (Info == null)
		{
			Info = _Object.AddComponent<SpriteInfo>();
		}
		return Info;
	}
}
