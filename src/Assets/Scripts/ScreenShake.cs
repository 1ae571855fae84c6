/*
 * Jitters a GameObject within the XY plane each frame by a random offset scaled by shake, which
 * drops by falloff per second; once shake reaches zero the component removes itself. The static
 * Shake reuses or adds the component and restarts it, and Accum holds the last offset so it can be
 * undone before each new one.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
	public float shake = 0f;
	public float falloff = 1f;

    public Vector3 Accum = new Vector3(0.0f, 0.0f, 0.0f);

    public static void Shake(GameObject GO, float Amount, float Falloff)
    {
        if (Rules.GetGamestateInt("EnableShake", 1) == 0)
            return;

        ScreenShake SS = GO.GetComponent<ScreenShake>();
        if (SS == null)
            SS = GO.AddComponent<ScreenShake>();
        SS.Shake(Amount, Falloff);
    }

    public void Shake(float Amount = 0.7f, float Falloff = 1.0f)
    {
        shake = Amount;
        falloff = Falloff;
    }

    void Update()
    {
        if (shake > 0.0f)
        {
            // Undoing the previous frame's offset first keeps the object from drifting away from
            // where it started.
            transform.position -= Accum;
            Accum = new Vector3(0.0f, 0.0f, 0.0f);

            Vector3 K = UnityEngine.Random.insideUnitSphere * shake;
            Accum += new Vector3(K.x, K.y, 0.0f);
            transform.position += new Vector3(K.x, K.y, 0.0f);

            // For example, Amount 0.7 with Falloff 1 runs for about 0.7 seconds.
            shake -= Time.deltaTime * falloff;
        }
        else
        {
            transform.position -= Accum;
            Accum = new Vector3(0.0f, 0.0f, 0.0f);

            shake = 0.0f;
            Destroy(this);
        }
    }
}
