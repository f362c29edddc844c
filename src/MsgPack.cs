/*
 * MonoBehaviour whose getInstance builds a new MessagePack per call; Start and Main are empty.
 */
using System;
using UnityEngine;

[Serializable]
public class MsgPack : MonoBehaviour
{
	public virtual MessagePack getInstance()
	{
		return new MessagePack();
	}

    // Use this for initialization
	public virtual void Start()
	{
    }

	public virtual void Main()
	{
	}
}
