/*
 * Runs sprite particles out of a fixed pool created by Init, with every sprite parented under one
 * shared [Particles] object. Each Add method takes a slot from the top of a stack, sets its
 * sprite, scale, color and type-specific fields, and marks it alive. Update advances each live
 * slot below the stack pointer by its ParticleType and releases it once Life reaches Lifespan or
 * it arrives. Release hides the sprite and shrinks the stack past dead top slots. Unless called
 * from Clear, it also grants stamina, XP, gold or queued items and plays a death sound. Init must
 * run before any other call, since all of them go through the static Instance.
 */
using System;
using System.Linq;



namespace QualeVel.Particles {
public class ParticleManager {
    private static UnityEngine.GameObject _Particles;
    /// <summary>
    /// Created on first use at the origin and reused by every later Init.
    /// </summary>
    private static UnityEngine.GameObject Particles {
        get {
            if (_Particles==null) {
                _Particles=new UnityEngine.GameObject("[Particles]");
                _Particles.transform.position=new UnityEngine.Vector3(0,0,0);
                }

            return _Particles;
            }
        }
    private static ParticleManager Instance;
    private Particle[] ParticlePool;
    /// <summary>
    /// Count of slots treated as in use, from index 0 upward; only these are updated or cleared,
    /// and new particles always come from index nParticlePtr-1 after it is advanced.
    /// </summary>
    private int nParticlePtr;
    private int PoolSize;

    /// <summary>
    /// Replaces any earlier Instance; each slot gets its own clone of SpriteManager's prefab, named
    /// by its index, with its exSprite fetched once for quick access.
    /// </summary>
    public static void Init(int nPoolSize) {
        ParticleManager.Instance=new ParticleManager();

        Instance.ParticlePool=new Particle[nPoolSize];
        for (int i=0;i<nPoolSize;i++) {
            Instance.ParticlePool[i]=new Particle();

            // create sprite
            Instance.ParticlePool[i].Sprite=UnityEngine.GameObject.Instantiate(SpriteManager.Instance.SpritePrefab);
            Instance.ParticlePool[i].Sprite.transform.parent=Particles.transform;
            Instance.ParticlePool[i].xSprite=Instance.ParticlePool[i].Sprite.GetComponent<exSprite>();

            // set name
            Instance.ParticlePool[i].Sprite.name="_particle"+i;
            }

        Instance.PoolSize=nPoolSize;
        }
    public static void Release() {
        // Only destroys the sprite objects; Instance and its pool array stay set.
        if (Instance!=null) {
            for (int i=0;i<Instance.PoolSize;i++)
                UnityEngine.GameObject.Destroy(Instance.ParticlePool[i].Sprite);
            }
        }
    private Particle GetParticle() {
        // The pointer stops rising at PoolSize-2, so once the stack is that full every further
        // call hands back slot PoolSize-3 again. With a pool of 10, slots 0 to 7 are handed out
        // and slot 7 repeats. Dead slots below the top are not reused until the pointer shrinks
        // down to them.
        if (this.nParticlePtr<this.PoolSize-2)
            this.nParticlePtr++;

        return this.ParticlePool[this.nParticlePtr-1];
        }
    /// <summary>
    /// Resets the slot to a hidden, unrotated, white, unit-scale sprite, then applies side effects
    /// keyed on fields set by the Add methods; with bEffects false those fields are just cleared.
    /// </summary>
    private void ReleaseParticle(Particle Particle,bool bEffects=true) {
        // default release
        Particle.bAlive=false;
        Particle.Sprite.transform.rotation=UnityEngine.Quaternion.identity;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=false;
        Particle.xSprite.color=new UnityEngine.Color(1,1,1,1);
        Particle.xSprite.scale=new UnityEngine.Vector3(1,1,1);

        // recursively shrink the particle stack
        while (this.nParticlePtr>0&&!this.ParticlePool[this.nParticlePtr-1].bAlive)
            this.nParticlePtr--;

        // effects processing on release
        if (bEffects==false) {
            // immediate release (for moo)
            Particle.TypeID=null;
            Particle.sData1=null;
            Particle.DeathSound=null;
            }
        else {
            // effecty time
            if (Particle.TypeID=="AdventureUIAtlas1,stamina_star_drop") {
                // stamina grant
                try {
                    AdventureController.Controller.Stamina++;
                    }
                catch (Exception E) {
                    UnityEngine.Debug.LogError(E.ToString());
                    }
                }
            else if (Particle.TypeID=="AdventureUIAtlas1,BigStar") {
                // xp grant
                try {
                    AdventureController.Controller.GrantXP(5);
                    }
                catch (Exception E) {
                    UnityEngine.Debug.LogError(E.ToString());
                    }
                }
            else if (Particle.TypeID=="TownUIAtlas1,icon_coin") {
                // gold grant
                try {
                    Rules.AddResource("Gold",1);
                    }
                catch (Exception E) {
                    UnityEngine.Debug.LogError(E.ToString());
                    }
                }

            Particle.TypeID=null;

            // floaty
            if (!String.IsNullOrEmpty(Particle.sData1)) {
                try {
                    if (Particle.sData1.StartsWith("Equipment:"))
                        AdventureController.Controller.ItemQueue.Enqueue(Particle.sData1);
                    if (Particle.sData1.StartsWith("Consumable:"))
                        AdventureController.Controller.ItemQueue.Enqueue(Particle.sData1);
                    }
                catch (Exception E) {
                    UnityEngine.Debug.LogError(E.ToString());
                    }
                Particle.sData1=null;
                }

            // death sound for spiners
            if (Particle.DeathSound!=null&&Particle.DeathSound!=String.Empty&&Particle.DeathSound!="!silent") {
                try {
                    GameController.CurrentController.Player.PlayOneoffSound(Particle.DeathSound);
                    }
                catch (Exception E) {
                    UnityEngine.Debug.LogError(E.ToString());
                    }
                Particle.DeathSound=null;
                }
            }
        }
    /// <summary>
    /// Meant to run once per frame after Init; all timing uses Time.deltaTime.
    /// </summary>
    public static void Update() {
        Instance._Update();
        }

    /// <summary>
    /// Flies a sprite from Source toward Target along a four-point path whose end follows Target's
    /// current position each frame. Life starts at InitialTime, so InitialTime 0.5 with Time 2
    /// starts the path a quarter of the way along.
    /// </summary>
    public static void AddFreeSpliner(string Sprite,float Scale,UnityEngine.GameObject Source,UnityEngine.GameObject Target,float InitialTime,float Time,string DeathSound,UnityEngine.Color C) {
        Particle Particle=Instance.GetParticle();

        // configure
        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(Scale,Scale);
        // Subtracting (0,0,-500) adds 500 to z; after the first update _Update forces z to 1, so
        // only x and y of these points matter from then on.
        UnityEngine.Vector3 FinalPos=Source.transform.position-new UnityEngine.Vector3(0,0,-500);
        UnityEngine.Vector3 AnimPos=Target.transform.position-new UnityEngine.Vector3(0,0,-500);
        Particle.Sprite.transform.position=FinalPos;
        Particle.TypeID=Sprite;
        Particle.Life=InitialTime;
        Particle.Targets=new object[] {Source,Target};

        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);

        Particle.Sprite.GetComponent<exSprite>().color=C;

        Particle.Lifespan=Time;
        Particle.vData1=FinalPos;
        // The control point is the midpoint jittered by Rules.Random(-64,64) in x and
        // Rules.Random(-64,32) in y.
        Particle.vData2=((FinalPos+AnimPos)/2)+new UnityEngine.Vector3(Rules.Random(-64,64),Rules.Random(-64,32),0);
        Particle.vData3=AnimPos;
        Particle.fData1=Time;

        Particle.bAlive=true;
        Particle.Type=ParticleType.FreeSpliner;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=DeathSound;
        }
    /// <summary>
    /// Converts Angle in degrees to a direction scaled by Velocity; Angle 90 with Velocity 100
    /// gives roughly (0,100,0). Color is white and ZRotation is 0.
    /// </summary>
    public static void AddProjectile(string Sprite,UnityEngine.Vector3 Position,float Angle,float Velocity,UnityEngine.Vector3 Gravity,float Time,float Rotation=0,float Scale=1) {
        double Ang=Math.PI*Angle/180;
        float X=(float)Math.Cos(Ang);
        float Y=(float)Math.Sin(Ang);

        AddProjectile(Sprite,new UnityEngine.Color(1,1,1,1),Position,new UnityEngine.Vector3(X*Velocity,Y*Velocity,0),Gravity,Time,Rotation,0,Scale);
        }
    public static void AddProjectile(string Sprite,UnityEngine.Color color,UnityEngine.Vector3 Position,float Angle,float Velocity,UnityEngine.Vector3 BaseVelocity,UnityEngine.Vector3 Gravity,float Time,float Rotation=0,float bAntiGravity=0,float ZRotation=0,float Scale=1) {
        double Ang=Math.PI*Angle/180;
        float X=(float)Math.Cos(Ang);
        float Y=(float)Math.Sin(Ang);

        float X2=0;
        float Y2=0;

        // With bAntiGravity nonzero, Gravity is replaced by an acceleration of that size opposite
        // the launch velocity. For example, Vel (100,0,0) with bAntiGravity 50 gives (-50,0,0), so
        // the particle stops after 2 s and comes back. This branch passes no ZRotation or Scale,
        // so their defaults apply.
        if (bAntiGravity!=0) {
            double Ang2=Math.PI*(180-Angle)/180;
            X2=(float)Math.Cos(Ang2);
            Y2=(float)Math.Sin(Ang2);

            UnityEngine.Vector3 Vel=BaseVelocity+new UnityEngine.Vector3(X*Velocity,Y*Velocity,0);
            UnityEngine.Vector3 Grav=new UnityEngine.Vector3(-Vel.x,-Vel.y,0).normalized*((float)bAntiGravity);

            AddProjectile(Sprite,color,Position,Vel,Grav,Time,Rotation);
            }
        else
            AddProjectile(Sprite,color,Position,BaseVelocity+new UnityEngine.Vector3(X*Velocity,Y*Velocity,0),Gravity,Time,Rotation,ZRotation,Scale);
        }
    public static void AddResourceFloater(string Resource,int Amount,UnityEngine.Vector3 Position) {
        }
    /// <summary>
    /// The other projectile overloads end here. Velocity and the gravity stored in vData1 are
    /// integrated each frame, fData1 is a spin rate, and LeanTween fades the sprite to transparent
    /// over Time+0.01 s.
    /// </summary>
    public static void AddProjectile(string Sprite,UnityEngine.Color color,UnityEngine.Vector3 Position,UnityEngine.Vector3 Velocity,UnityEngine.Vector3 Gravity,float Time,float Rotation=0,float ZRotation=0,float Scale=1) {
        Particle Particle=Instance.GetParticle();

        // configure
        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        LeanTween.alpha(Particle.Sprite,0.0f,Time+0.01f);
        Particle.Sprite.GetComponent<exSprite>().color=color;
        Particle.Sprite.transform.position=Position;
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(Scale,Scale);
        Particle.TypeID=Sprite;
        Particle.Life=0;
        // Sprites whose string contains these atlas names are drawn smaller; this scale is
        // separate from ppfScale set above.
        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);
        Particle.Lifespan=Time;
        Particle.Velocity=Velocity;
        Particle.vData1=Gravity;
        Particle.fData1=Rotation;
        Particle.fData2=ZRotation;

        Particle.bAlive=true;
        Particle.Type=ParticleType.Projectile;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=null;
        }
    /// <summary>
    /// Sends a sprite toward the player in an arc. A default(Color) argument is transparent black
    /// and is turned into white.
    /// </summary>
    public static void AddSpliner(string Sprite,UnityEngine.Vector3 Position,UnityEngine.Vector3 Destination,float Time,string DeathSound,float Scale=0f,string ExtraData=null,UnityEngine.Color C=default(UnityEngine.Color),bool bVary=true) {
        if (C==default(UnityEngine.Color))
            C=UnityEngine.Color.white;
        Particle Particle=Instance.GetParticle();

        // configure
        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(1.0f,1.0f);
        Particle.Sprite.GetComponent<exSprite>().color=C;
        Particle.sData1=ExtraData;
        Particle.Sprite.transform.position=Position;
        Particle.TypeID=Sprite;
        Particle.Life=0;
        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);

        if (Scale!=0)
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(Scale,Scale);

        Particle.Lifespan=Time;
        Particle.vData1=Position;
        Particle.vData3=Destination;

        if (bVary) {
            Particle.vData2=Position+new UnityEngine.Vector3(96f/Time+Rules.Random(-32,32),96f/Time+Rules.Random(-32,32),0);
            }
        else {
            Particle.vData2=((Particle.vData1+Particle.vData3)/2)+new UnityEngine.Vector3(Rules.Random(-64,64),Rules.Random(-64,64),0);
            }

        Particle.fData1=Time;

        // vData3 becomes the launch velocity: an angle of Rules.Random(20,160) degrees and a speed
        // of Rules.Random(700,1700) units per second, so the sprite first bursts upward.
        UnityEngine.Vector2 Rand=GetUnitOncircle(Rules.Random(20,160),Rules.Random(700,1700));
        Particle.vData3=new UnityEngine.Vector3(Rand.x,Rand.y,0);

        Particle.bAlive=true;
        Particle.Type=ParticleType.Spliner;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=DeathSound;

        // The lifespan used is Rules.Random(50,100)/100 s, so 75 gives 0.75 s. vData2 restarts at
        // the spawn point as the moving anchor that _Update drifts.
        Particle.Lifespan= Rules.Random(50, 100) / 100f;
        
        Particle.vData2=Particle.vData1;
        }
    /// <summary>
    /// Returns the point at angleDegrees on a circle of the given radius; 90 and 1000 give about
    /// (0,1000).
    /// </summary>
    private static UnityEngine.Vector2 GetUnitOncircle(float angleDegrees,float radius) {
        float x=0f;
        float y=0f;
        float angleRadians=0f;

        // Convert Degrees to Radians
        angleRadians=angleDegrees*(UnityEngine.Mathf.PI/180.0f);

        x=radius*UnityEngine.Mathf.Cos(angleRadians);
        y=radius*UnityEngine.Mathf.Sin(angleRadians);

        UnityEngine.Vector2 pos=new UnityEngine.Vector2(x,y);
        
        return pos;
        }
    /// <summary>
    /// Moves along a three-point curve from Position to a fixed Destination, bending through the
    /// midpoint shifted by up to 300 units left or right.
    /// </summary>
    public static void AddSplinerUnhinged(string Sprite,UnityEngine.Vector3 Position,UnityEngine.Vector3 Destination,float Time,string DeathSound,float Scale=0f) {
        Particle Particle=Instance.GetParticle();

        // configure
        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(1.0f,1.0f);
        Particle.Sprite.GetComponent<exSprite>().color=new UnityEngine.Color(1,1,1,1);
        Particle.Sprite.transform.position=Position;
        Particle.TypeID=Sprite;
        Particle.Life=0;
        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);

        if (Scale!=0)
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(Scale,Scale);

        Particle.Lifespan=Time;
        Particle.vData1=Position;
        Particle.vData2=((Position+Destination)/2)+new UnityEngine.Vector3(Rules.Random(-300,300),0,0);
        Particle.vData3=Destination;
        Particle.fData1=Time;

        Particle.bAlive=true;
        Particle.Type=ParticleType.SplinerUnhinged;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=DeathSound;
        }
    /// <summary>
    /// Launches a sprite at angAngle degrees, then pulls it toward Destination with acceleration
    /// Gravity until it comes within 32 units or its Life runs out.
    /// </summary>
    public static void AddGraviton(string Sprite,float Life,UnityEngine.Vector3 Position,float angAngle,int angVariance,UnityEngine.Vector3 Destination,float InitialVelocity,float Gravity,string DeathSound,UnityEngine.Color C) {
        Particle Particle=Instance.GetParticle();

        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(1.0f,1.0f);
        Particle.Sprite.transform.position=Position;
        Particle.TypeID=Sprite;
        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);

        Particle.Sprite.GetComponent<exSprite>().color=C;
        // angVariance is halved with integer division, so 45 adds Rules.Random(-22,22) to the
        // angle.
        if (angVariance!=0)
            angAngle+=Rules.Random(-(angVariance/2),angVariance/2);

        double ang=Math.PI*angAngle/180;
        float x=(float)Math.Cos(ang);
        float y=(float)Math.Sin(ang);

        Particle.vData2=Position+new UnityEngine.Vector3(128,128,0);

        Particle.Life=0;
        Particle.Lifespan=Life;
        Particle.Velocity=new UnityEngine.Vector3(x,y,0)*InitialVelocity;
        Particle.vData1=Destination;
        Particle.fData2=Gravity;

        Particle.bAlive=true;
        Particle.Type=ParticleType.Graviton;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=DeathSound;
        }
    /// <summary>
    /// Uses the same launch as AddGraviton, but also picks a random size and a floor height of
    /// Position.y plus Rules.Random(-64,64). _Update lands the sprite there and fades it out in its
    /// last second.
    /// </summary>
    public static void AddGore(string Sprite,float Life,UnityEngine.Vector3 Position,float angAngle,int angVariance,UnityEngine.Vector3 Destination,float InitialVelocity,float Gravity,string DeathSound,UnityEngine.Color C) {
        Particle Particle=Instance.GetParticle();

        SpriteManager.Instance.SetSprite(Particle.Sprite,Sprite);
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(1.0f,1.0f);
        Particle.Sprite.transform.position=Position;
        Particle.TypeID=Sprite;
        if (Sprite.Contains("FarmerAbilityAtlas"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.4f,0.4f);
        else if (Sprite.Contains("BaseItemAtlas1"))
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(0.5f,0.5f);
        else
            Particle.Sprite.GetComponent<exSprite>().scale=new UnityEngine.Vector2(1.0f,1.0f);
            
        Particle.Sprite.GetComponent<exSprite>().color=C;
        // Rules.Random(25,100)/100 sets the size, so 40 gives 0.4, replacing the 1.0 ppfScale set
        // above.
        float xx= Rules.Random(25, 100) / 100f;
        Particle.Sprite.GetComponent<exSprite>().ppfScale=new UnityEngine.Vector2(xx,xx);
        if (angVariance!=0)
            angAngle+=Rules.Random(-(angVariance/2),angVariance/2);

        double ang=Math.PI*angAngle/180;
        float x=(float)Math.Cos(ang);
        float y=(float)Math.Sin(ang);

        Particle.vData2=Position+new UnityEngine.Vector3(128,128,0);

        Particle.Life=0;
        Particle.Lifespan=Life;
        Particle.Velocity=new UnityEngine.Vector3(x,y,0)*InitialVelocity;
        Particle.vData1=Destination;
        Particle.bData1=false;
        Particle.fData1=Position.y+Rules.Random(-64,64);
        Particle.fData2=Gravity;

        Particle.bAlive=true;
        Particle.Type=ParticleType.Gore;
        Particle.Sprite.GetComponent<UnityEngine.Renderer>().enabled=true;
        Particle.DeathSound=DeathSound;
        }
    /// <summary>
    /// Returns t unchanged, so path progress is linear in Life.
    /// </summary>
    public float EasyInOutCirc(float t) {
        return t;
        }
    /// <summary>
    /// Releases every live particle below the pointer without effects. The bound is re-read on each
    /// pass and only drops to i when every slot above i is dead.
    /// </summary>
    public static void Clear() {
        for (int i=0;i<ParticleManager.Instance.nParticlePtr;i++) {
            if (ParticleManager.Instance.ParticlePool[i].bAlive)
                ParticleManager.Instance.ReleaseParticle(ParticleManager.Instance.ParticlePool[i],false);
            }
        }
    private void _Update() {
        // nParticlePtr is re-read on each iteration, so releases that shrink the stack end the
        // loop sooner; slots above the pointer are never touched.
        for (int i=0;i<this.nParticlePtr;i++) {
            if (this.ParticlePool[i].bAlive) {
                this.ParticlePool[i].Life+=UnityEngine.Time.deltaTime;
                // Release is checked before movement, so a particle does not move in the frame its
                // Life reaches Lifespan.
                if (this.ParticlePool[i].Life>=this.ParticlePool[i].Lifespan)
                    this.ReleaseParticle(this.ParticlePool[i]);
                else if (this.ParticlePool[i].Type==ParticleType.Projectile) {
                    this.ParticlePool[i].Position+=this.ParticlePool[i].Velocity*UnityEngine.Time.deltaTime;
                    this.ParticlePool[i].Velocity+=this.ParticlePool[i].vData1*UnityEngine.Time.deltaTime;

                    // Spins by fData1/180 per second around the local z axis; 0 skips rotation.
                    if (this.ParticlePool[i].fData1!=0)
                        this.ParticlePool[i].Sprite.transform.RotateAroundLocal(new UnityEngine.Vector3(0,0,1),(this.ParticlePool[i].fData1/180f)*UnityEngine.Time.deltaTime);
                    }
                else if (this.ParticlePool[i].Type==ParticleType.FreeSpliner) {
                    // spliner
                    UnityEngine.Vector3 Point=iTween.PointOnPath(new UnityEngine.Vector3[] {
                        this.ParticlePool[i].vData1,
                        (this.ParticlePool[i].vData2),
                        (this.ParticlePool[i].vData2)+new UnityEngine.Vector3(-32,32,0),
                        ((this.ParticlePool[i].Targets[1] as UnityEngine.GameObject).transform.position+new UnityEngine.Vector3(0,0,-500))
                        }
                        ,this.EasyInOutCirc(this.ParticlePool[i].Life/this.ParticlePool[i].fData1)
                        );
                    // z is forced to 1 each frame, whatever the path points hold.
                    this.ParticlePool[i].Position=new UnityEngine.Vector3(Point.x,Point.y,1);
                    }
                else if (this.ParticlePool[i].Type==ParticleType.Spliner) {
                    Particle Particle=this.ParticlePool[i];
                    float Progress=(Particle.Life/Particle.Lifespan);
                    // A constant -200 in y bends the launch velocity downward, and the anchor
                    // vData2 drifts with it.
                    this.ParticlePool[i].vData3=this.ParticlePool[i].vData3+new UnityEngine.Vector3(0,-200,0)*UnityEngine.Time.deltaTime;
                    this.ParticlePool[i].vData2=this.ParticlePool[i].vData2+this.ParticlePool[i].vData3*UnityEngine.Time.deltaTime;
                    // The drawn position is the drifting anchor moved toward the player by
                    // Progress of their distance. At Progress 0.25 and 400 units apart it sits 100
                    // units along, and it reaches the player as Progress nears 1.
                    this.ParticlePool[i].Position=UnityEngine.Vector3.MoveTowards(Particle.vData2,AdventureController.Controller.Player.pPhysics.Position,UnityEngine.Vector3.Distance(Particle.vData2,AdventureController.Controller.Player.pPhysics.Position)*Progress);

                    // Full size until Progress is about 0.5, then shrinking: 1.25-0.81 gives 0.44
                    // at 0.9. Commit pushes the new scale to the sprite.
                    float Scale=UnityEngine.Mathf.Clamp(1.25f-Progress*Progress,0,1);
                    Particle.xSprite.scale=new UnityEngine.Vector2(Scale,Scale);
                    Particle.xSprite.Commit();

                    // under attack!
                    if (UnityEngine.Vector3.Distance(this.ParticlePool[i].Position,AdventureController.Controller.Player.pPhysics.Position)<16f)
                        this.ReleaseParticle(this.ParticlePool[i]);
                    }
                else if (this.ParticlePool[i].Type==ParticleType.SplinerUnhinged) {
                    // spliner
                    UnityEngine.Vector3 Point=iTween.PointOnPath(new UnityEngine.Vector3[] {
                        this.ParticlePool[i].vData1,
                        this.ParticlePool[i].vData2,
                        this.ParticlePool[i].vData3
                        }
                        ,this.EasyInOutCirc(this.ParticlePool[i].Life/this.ParticlePool[i].fData1)
                        );
                    this.ParticlePool[i].Position=new UnityEngine.Vector3(Point.x,Point.y,1);
                    }
                else if (this.ParticlePool[i].Type==ParticleType.Graviton) {
                    // Coming within 32 units of vData1 releases the particle before any movement.
                    if (UnityEngine.Vector3.Distance(this.ParticlePool[i].Position,this.ParticlePool[i].vData1)<=32)
                        this.ReleaseParticle(this.ParticlePool[i]);
                    else {
                        this.ParticlePool[i].Position+=this.ParticlePool[i].Velocity*UnityEngine.Time.deltaTime;
                        // Drag removes 40 units/s of speed along the current direction, then
                        // fData2 accelerates the particle toward vData1.
                        this.ParticlePool[i].Velocity-=this.ParticlePool[i].Velocity.normalized*40.0f*UnityEngine.Time.deltaTime;

                        this.ParticlePool[i].Velocity+=(this.ParticlePool[i].vData1-this.ParticlePool[i].Position).normalized*this.ParticlePool[i].fData2*UnityEngine.Time.deltaTime;
                        }
                    }
                else if (this.ParticlePool[i].Type==ParticleType.Gore) {
                    // bData1 marks a landed piece; once set, the piece stops moving and only the
                    // fade below runs.
                    if (!this.ParticlePool[i].bData1) {
                        this.ParticlePool[i].Position+=this.ParticlePool[i].Velocity*UnityEngine.Time.deltaTime;
                        this.ParticlePool[i].Velocity-=this.ParticlePool[i].Velocity.normalized*40.0f*UnityEngine.Time.deltaTime;

                        this.ParticlePool[i].Velocity+=(this.ParticlePool[i].vData1-this.ParticlePool[i].Position).normalized*this.ParticlePool[i].fData2*UnityEngine.Time.deltaTime;

                        // The piece lands when it is moving down at or below its floor height
                        // fData1; z then gains 500 and the sprite is stretched 1.8 times in x.
                        if (this.ParticlePool[i].Velocity.y<=0&&this.ParticlePool[i].Position.y<=this.ParticlePool[i].fData1) {
                            this.ParticlePool[i].bData1=true;
                            this.ParticlePool[i].Position=this.ParticlePool[i].Position+new UnityEngine.Vector3(0,0,500);
                            this.ParticlePool[i].xSprite.ppfScale=new UnityEngine.Vector2(this.ParticlePool[i].xSprite.ppfScale.x*1.8f,this.ParticlePool[i].xSprite.ppfScale.y);
                            }
                        }

                    // During the final second alpha follows the time left, so Lifespan 3 with Life
                    // 2.5 gives 0.5; this replaces the alpha passed in as C.
                    if (this.ParticlePool[i].Lifespan-this.ParticlePool[i].Life<=1)
                        this.ParticlePool[i].xSprite.color=new UnityEngine.Color(this.ParticlePool[i].xSprite.color.r,this.ParticlePool[i].xSprite.color.g,this.ParticlePool[i].xSprite.color.b,UnityEngine.Mathf.Clamp(this.ParticlePool[i].Lifespan-this.ParticlePool[i].Life,0,1));
                    }
                }
            }
        }
    }
}
