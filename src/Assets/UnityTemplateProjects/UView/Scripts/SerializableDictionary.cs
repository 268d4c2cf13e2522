/*
 * Lets Unity serialize a dictionary by copying it into parallel key and value arrays before
 * serialization and rebuilding it from them afterwards; the concrete subclasses at the end give
 * the serializer non-generic types.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SerializableDictionary<K, V> : ISerializationCallbackReceiver
{
    [SerializeField] K[] keys;
    [SerializeField] V[] values;

    public Dictionary<K, V> dictionary;

    /// <summary>
    /// Creates an instance with an empty dictionary; otherwise dictionary stays null until
    /// deserialization.
    /// </summary>
    public static T New<T> ( ) where T : SerializableDictionary<K, V>, new ( ) 
    {
        var r = new T();
        r.dictionary    = new Dictionary<K, V> ();
        return r;
    }

    protected SerializableDictionary()
    {
    }

    public void OnAfterDeserialize ()
    {
        // keys and values must have equal length, since values are read by the keys' index; a
        // duplicate key keeps its last value.
        int count   = keys.Length;
        dictionary  = new Dictionary<K, V> ( count );
        for (int i = 0; i < count; i++)
        {
            dictionary [ keys [ i ]] = values [ i ];
        } 

        // Arrays are dropped after rebuilding; OnBeforeSerialize recreates them from the
        // dictionary.
        keys    = null;
        values  = null;
    }

    public void OnBeforeSerialize ()
    {
        int n   = dictionary.Count;
        keys    = new K [ n ] ;
        values  = new V [ n ];

        int i = 0;
        foreach (var kvp in dictionary)
        {
            keys [ i ]      = kvp.Key;
            values [ i ]    = kvp.Value;
            ++ i;
        }
    }
}

[System.Serializable]
public class StringIntDictionary : SerializableDictionary<string, int>
{}

[System.Serializable]
public class GameObjectFloatDictionary : SerializableDictionary<GameObject, float>
{}

[System.Serializable]
public class StringAudioClipDictionary : SerializableDictionary<string, AudioClip> {}
