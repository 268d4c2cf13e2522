/*
 * One serialized key-to-clip entry listed in an AudioLibrary asset.
 */
using System;
using UnityEngine;

[ Serializable ]
public class AudioLibraryItem
{
	public string		key;
	public AudioClip	clip;
}
