/*
 * A set of taunt clips, picked at random or by clip name; an unknown name gives null.
 */
using System;
using UnityEngine;

public class Taunts : ScriptableObject
{
    public AudioClip[] clips;

    public AudioClip GetRandom()
    {
        // The int Range excludes its maximum, so any index from 0 to Length-1 can come up, and an
        // empty array throws here.
        return clips[UnityEngine.Random.Range(0, clips.Length)];
    }

    public AudioClip GetByName(string clipName)
    {
        return Array.Find(clips, c => c.name == clipName);
    }
}
