/*
 * Turns a texture from Resources into a textured quad on this GameObject, adding a MeshFilter and
 * MeshRenderer when they are missing. LoadImage loads one shared material the first time, then
 * builds a pixel-sized quad for the file or reuses a cached one. It then resets the vertex color
 * to opaque white through _Color. Both caches are static, so every instance draws on them, and
 * Dispose only drops the material reference.
 */
using System.Collections.Generic;

namespace QualeVel {
public class DumbSprite:UnityEngine.MonoBehaviour {
    // also cashes a mesh for each texture!
    private static Dictionary<string,UnityEngine.Mesh> MeshCache=new Dictionary<string,UnityEngine.Mesh>();
    /// <summary>
    /// Loaded lazily by the first LoadImage and then assigned to every instance's renderer.
    /// </summary>
    private static UnityEngine.Material SpriteMaterial=null;
    public int Width;
    public int Height;
    public UnityEngine.Mesh _Mesh;

    public UnityEngine.Color _Color {
        get {
            // The setter gives all four vertices one color, so vertex 0 stands for the whole quad.
            return this._Mesh.colors[0];
            }
        set {
            UnityEngine.Color[] Colors=new UnityEngine.Color[4];
            for (int i=0;i<4;i++)
                Colors[i]=value;

            this._Mesh.colors=new UnityEngine.Color[4];
            this._Mesh.colors=Colors;
            }
        }

    /// <summary>
    /// Clearing the reference makes the next LoadImage load the material from Resources again.
    /// </summary>
    public void Dispose() {
        if (SpriteMaterial!=null) {
            SpriteMaterial=null;
            }
        }

    public void LoadImage(string FileName) {
        if (this.gameObject.GetComponent<UnityEngine.MeshFilter>()==null)
            this.gameObject.AddComponent<UnityEngine.MeshFilter>();

        if (this.gameObject.GetComponent<UnityEngine.MeshRenderer>()==null)
            this.gameObject.AddComponent<UnityEngine.MeshRenderer>();

        UnityEngine.MeshFilter	meshFilter   =this.gameObject.GetComponent<UnityEngine.MeshFilter>();
        UnityEngine.MeshRenderer meshRenderer=this.gameObject.GetComponent<UnityEngine.MeshRenderer>();
        if (SpriteMaterial==null)
            SpriteMaterial=(UnityEngine.Material)UnityEngine.Resources.Load("Materials/Texture");
        meshRenderer.material=SpriteMaterial;

        // assign texture
        UnityEngine.Texture RenderTexture=(UnityEngine.Texture)UnityEngine.Resources.Load(FileName);
        // If nothing is found at FileName, Resources.Load returns null and these texture accesses
        // throw before any mesh is built.
        meshRenderer.material.mainTexture=RenderTexture;
        meshRenderer.material.mainTexture.filterMode=UnityEngine.FilterMode.Trilinear;

        Width =RenderTexture.width;
        Height=RenderTexture.height;

        // check cache, reuse!
        if (MeshCache.ContainsKey(FileName)) {
            meshFilter.mesh=MeshCache[FileName];
            }
        else {
            UnityEngine.Mesh mesh=new UnityEngine.Mesh();

            // width / height initialize flexibly
            Width=meshRenderer.material.mainTexture.width;
            Height=meshRenderer.material.mainTexture.height;

            // The quad is centered on the origin plus half a unit: for a 64×32 texture x runs from
            // -31.5 to 32.5 and y from -15.5 to 16.5.
            float OffsetX=0.5f;
            float OffsetY=0.5f- Height / 2f;

            mesh.name="a mesh!";
            mesh.vertices=new UnityEngine.Vector3[] {
                new UnityEngine.Vector3(0-(float)Width/2+OffsetX,0+OffsetY,0),
                new UnityEngine.Vector3(Width-Width/2f+OffsetX,0+OffsetY,0),
                new UnityEngine.Vector3(0-(float)Width/2+OffsetX,Height+OffsetY,0),
                new UnityEngine.Vector3(Width-Width/2f+OffsetX,Height+OffsetY,0)
                };
            mesh.uv=new UnityEngine.Vector2[] {
                new UnityEngine.Vector2(0,0),
                new UnityEngine.Vector2(1,0),
                new UnityEngine.Vector2(0,1),
                new UnityEngine.Vector2(1,1)
                };
            mesh.normals=new UnityEngine.Vector3[] {
                UnityEngine.Vector3.forward,
                UnityEngine.Vector3.forward,
                UnityEngine.Vector3.forward,
                UnityEngine.Vector3.forward
                };
            // Both triangles share the diagonal between vertices 1 and 2 and together cover all
            // four corners.
            mesh.triangles=new int[] {
                2,1,0,
                1,2,3
                };

            meshFilter.mesh=mesh;

            MeshCache.Add(FileName,mesh);
            }

        // store mesh
        this._Mesh=meshFilter.mesh;

        // set color
        // set default Color
        this._Color=new UnityEngine.Color(1,1,1,1);

        // set name
        this.gameObject.name="_sprite_"+FileName;
        }
    }
}
