/*
 * A serializable pair of integer width and height, with a constructor that sets both.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public struct Size
{
	public int width;
	public int height;

	public Size(int width, int height)
	{
		this.width = width;
		this.height = height;
	}
}
