/*
 * Per-particle state kept in ParticleManager's pool: the sprite object and its exSprite, the
 * motion kind, timing and velocity, plus loosely named slots whose meaning depends on Type.
 */
using System;



namespace QualeVel.Particles {
public class Particle {
    public UnityEngine.GameObject Sprite;
    public exSprite xSprite;
    public ParticleType Type;
    public UnityEngine.Vector3 Velocity=new UnityEngine.Vector3(0,0,0);

    // data
    public bool bAlive;
    public string TypeID;
    public float Lifespan;
    public float Life;
    public UnityEngine.Vector3 Position {
        get {
            return this.Sprite.transform.position;
            }
        set {
            this.Sprite.transform.position=value;
            }
        }
    /// <summary>
    /// ParticleManager gives these slots different meanings per type; for example, vData1 is the
    /// start point for spliners, gravity for projectiles and the destination for gravitons.
    /// </summary>
    public bool bData1;
    public float fData1;
    public float fData2;
    public UnityEngine.Vector3 vData1=new UnityEngine.Vector3(0,0,0);
    public UnityEngine.Vector3 vData2=new UnityEngine.Vector3(0,0,0);
    public UnityEngine.Vector3 vData3=new UnityEngine.Vector3(0,0,0);
    public string DeathSound;
    public string sData1;
    public object[] Targets;
    }
}
