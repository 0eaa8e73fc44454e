// Stand-in for the iTween animation library: MoveBy and RotateBy on a GameObject's transform, driven by the engine clock (EngineLoop.OnTick).
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
    private readonly GameObject target;
    private readonly bool rotate;
    private readonly Vector3 amount;
    private readonly Vector3 start;
    private readonly float time;
    private readonly string easeType;
    private readonly string loopType;
    private float delay;
    private float elapsed;
    private bool backwards;
    private Action tick;

    /// <summary>
    /// Other keys that real iTween honours, such as speed, oncomplete or islocal, are read nowhere
    /// and so have no effect here.
    /// </summary>
    private iTween(GameObject target, Hashtable args, bool rotate)
    {
        this.target = target;
        this.rotate = rotate;
        Vector3 by = args.ContainsKey("amount") ? (Vector3)args["amount"] : Vector3.zero;
        amount = new Vector3(Number(args, "x", by.x), Number(args, "y", by.y), Number(args, "z", by.z));
        start = rotate ? target.transform.localEulerAngles : target.transform.localPosition;
        time = Number(args, "time", 1f);
        delay = Number(args, "delay", 0f);
        easeType = args.ContainsKey("easetype") ? args["easetype"].ToString() : "easeOutExpo";
        loopType = args.ContainsKey("looptype") ? args["looptype"].ToString() : "none";
    }

    /// <summary>Pairs of name and value; names are matched without regard to case.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i].ToString()] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves the transform by x/y/z (or amount) over time seconds.</summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        new iTween(target, Clean(args), false).Start();
    }

    /// <summary>Rotates the transform by x/y/z (or amount) full turns over time seconds.</summary>
    public static void RotateBy(GameObject target, Hashtable args)
    {
        new iTween(target, Clean(args), true).Start();
    }

    private static Hashtable Clean(Hashtable args)
    {
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in args)
        {
            table[entry.Key.ToString()] = entry.Value;
        }
        return table;
    }

    private static float Number(Hashtable args, string name, float fallback)
    {
        return args.ContainsKey(name) ? Convert.ToSingle(args[name]) : fallback;
    }

    private void Start()
    {
        tick = () => Advance(Time.deltaTime);
        EngineLoop.OnTick += tick;
    }

    private void Advance(float deltaTime)
    {
        if (target == null)
        {
            EngineLoop.OnTick -= tick;
            return;
        }
        if (delay > 0f)
        {
            delay -= deltaTime;
            return;
        }
        elapsed += deltaTime;
        float t = time <= 0f ? 1f : Math.Min(1f, elapsed / time);
        Apply(Ease(backwards ? 1f - t : t));
        if (t < 1f)
        {
            return;
        }
        elapsed = 0f;
        if (loopType.Equals("pingPong", StringComparison.OrdinalIgnoreCase))
        {
            backwards = !backwards;
        }
        else if (!loopType.Equals("loop", StringComparison.OrdinalIgnoreCase))
        {
            EngineLoop.OnTick -= tick;
        }
    }

    private void Apply(float k)
    {
        if (rotate)
        {
            target.transform.localEulerAngles = new Vector3(start.x + amount.x * 360f * k, start.y + amount.y * 360f * k, start.z + amount.z * 360f * k);
        }
        else
        {
            target.transform.localPosition = new Vector3(start.x + amount.x * k, start.y + amount.y * k, start.z + amount.z * k);
        }
    }

    private float Ease(float t)
    {
        if (t <= 0f || t >= 1f)
        {
            return t <= 0f ? 0f : 1f;
        }
        switch (easeType)
        {
            case "linear":
                return t;
            case "easeInOutExpo":
                t *= 2f;
                return t < 1f ? 0.5f * (float)Math.Pow(2, 10 * (t - 1)) : 0.5f * (2f - (float)Math.Pow(2, -10 * (t - 1)));
            case "easeInOutBack":
                const float s = 1.70158f * 1.525f;
                t *= 2f;
                if (t < 1f)
                {
                    return 0.5f * (t * t * ((s + 1f) * t - s));
                }
                t -= 2f;
                return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
            case "easeInOutQuad":
                return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            // Any other name, including ones real iTween supports such as easeInQuad, spring or
            // easeOutBounce, gets easeOutExpo here.
            default:
                return 1f - (float)Math.Pow(2, -10 * t);
        }
    }
}
