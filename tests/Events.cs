/*
 * Event files for the tests: rows of the 31-column CSV that EventManager reads, and the shipped events.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

static class Events
{
    public const string Header = "trackID,parentID,particle,mass,charge,step,status,volume,detector,material,first,last,eDep,processType,processName,"
        + "preX,preY,preZ,preT,prePx,prePy,prePz,preE,postX,postY,postZ,postT,postPx,postPy,postPz,postE\n";

    // A particle flying straight from `start` (mm) at time t0 (ns) along `direction` with momentum p (MeV):
    // one row a step of `stepLength` mm, through the given volumes ("volume" or "volume:detector").
    public static string Track(int id, int parent, string type, float mass, float charge, float p, Vector3 direction, Vector3 start, float t0, float stepLength, params string[] volumes)
    {
        var rows = new StringBuilder();
        float energy = Mathf.Sqrt(p * p + mass * mass);
        Vector3 momentum = direction.normalized * p;
        float speed = 299.792458f * p / energy; // mm per ns
        for (int i = 0; i < volumes.Length; i++)
        {
            string[] volume = volumes[i].Split(':');
            Vector3 pre = start + direction.normalized * (stepLength * i), post = pre + direction.normalized * stepLength;
            float preT = t0 + stepLength * i / speed, postT = preT + stepLength / speed;
            rows.Append(string.Join(",", id, parent, type, F(mass), F(charge), i + 1, i == volumes.Length - 1 ? "fStopAndKill" : "fAlive",
                volume[0], volume.Length > 1 ? volume[1] : "", "G4_AIR", 1, 1, 0, 1, "Transportation",
                F(pre.x), F(pre.y), F(pre.z), F(preT), F(momentum.x), F(momentum.y), F(momentum.z), F(energy),
                F(post.x), F(post.y), F(post.z), F(postT), F(momentum.x), F(momentum.y), F(momentum.z), F(energy))).Append('\n');
        }
        return rows.ToString();
    }

    public static string Shipped(string label)
    {
        return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Program_Data/StreamingAssets/AssetBundles/Linux/eventdata", label + ".csv"));
    }

    static string F(float value) => value.ToString("R", CultureInfo.InvariantCulture);
}
