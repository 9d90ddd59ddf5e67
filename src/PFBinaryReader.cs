/*
 * Extends BinaryReader with Unity types read as consecutive floats in x, y, z, w order, and with
 * arrays prefixed by an Int32 count. Quaternions and colors reuse the four-float layout. This
 * matches what PFBinaryWriter produces.
 */
using System;
using System.IO;
using UnityEngine;
using System.Runtime.InteropServices;

public class PFBinaryReader : BinaryReader
{
	public PFBinaryReader(Stream stream)  : base(stream){}
	
	public Vector2 ReadVector2()
	{
		return new Vector2() { x = ReadSingle(), y = ReadSingle() };
	}
	
	public Vector3 ReadVector3()
	{
		Vector3 v = ReadVector2();
		v.z = ReadSingle();
		
		return v;
	}
	
	public Vector4 ReadVector4()
	{
		Vector4 v = (Vector4)ReadVector3();
		v.w = ReadSingle();
		
		return v;
	}
	
	public int[] ReadIntArray()
	{
		return ReadNumericArray<int>();
	}
	
	public string[] ReadStringArray()
	{
		string[] arr = new string[ReadInt32()];
		for(int i = 0; i < arr.Length; i++) 
		{
			arr[i] = ReadString();
		}
		
		return arr;
	}
	
	public float[] ReadFloatArray()
	{
		return ReadNumericArray<float>();
	}
	
	public Quaternion ReadQuaternion()
	{
		Vector4 components = ReadVector4();
		return new Quaternion(components.x, components.y, components.z, components.w);
	}
	
	public Color ReadColor()
	{
		Vector4 c = ReadVector4();
		return new Color(c.x, c.y, c.z, c.w);
	}
	
	private T[] ReadNumericArray<T>()
	{
		int length = ReadInt32();
		
		T[] arr = new T[length];
		if(arr.Length == 0) return arr;
		
		// Numeric arrays are read as one raw block of count times element size, e.g. 3 ints take
		// 12 bytes. The block is then copied into the array in the machine's byte order.
		var typeSize = Marshal.SizeOf(typeof(T));
		var byteSize = typeSize * length;
		
		byte[] bytes = ReadBytes(byteSize);
		
		Buffer.BlockCopy(bytes, 0, arr, 0, byteSize);
		
		return arr;
	}
}
