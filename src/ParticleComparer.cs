/*
 * Orders ParticleData by particleTypeIndex, then by trackID on ties, placing null before any
 * non-null item.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ParticleComparer : IComparer<ParticleData>
{
    public int Compare(ParticleData x, ParticleData y)
    {
        if (x == null)
        {
            return y == null ? 0 : -1;
        }
        else
        {
            if (y == null)
            {
                return 1;
            }

            int type1 = x.particleTypeIndex;
            int type2 = y.particleTypeIndex;
            // On equal types, type1/type2 are reused for the track IDs, so types 2,2 with tracks
            // 7,3 return positive.
            if(type1 == type2)
            {
                //in the event of a tie, compare track ID
                type1 = x.trackID;
                type2 = y.trackID;
            }

            return type1.CompareTo(type2);
        }
    }
}
