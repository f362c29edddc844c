/*
 * Unity component whose test method logs a fixed line via print.
 */
using System;
using UnityScript.Lang;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class Bridge : UnityEngine.MonoBehaviour
{
	public virtual void test ()
	{
		print("test bridge");
	}

	public virtual void Main () {}
}
