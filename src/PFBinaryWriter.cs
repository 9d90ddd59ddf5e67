/*
 * Extends BinaryWriter with Unity types written as consecutive floats, each wider type delegating
 * to the narrower one and appending its last component. Arrays are written as an Int32 length
 * followed by elements, and an empty array writes only the zero length. Enums are written as Int32
 * values. PFBinaryReader reads this layout back.
 */
using System;
using System.IO;
using UnityEngine;
using System.Runtime.InteropServices;

public class PFBinaryWriter : BinaryWriter
{
	public PFBinaryWriter(Stream stream) : base(stream){}

	public void Write(Vector3 vector)
	{
		Write(new Vector2(vector.x, vector.y));
		base.Write(vector.z);
	}
	
	public void Write(Vector2 vector)
	{
		base.Write(vector.x);
		base.Write(vector.y);
	}
	
	public void Write(Vector4 vector)
	{
		Write(new Vector3(vector.x, vector.y, vector.z));
		base.Write(vector.w);
	}
	
	public void Write(Quaternion quaternion)
	{
		Vector4 q = new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
		Write(q);
	}
	
	public void Write(Enum enm)
	{
		base.Write(Convert.ToInt32(enm));
	}
	
	/// <summary>
	/// Throws on a null array before writing anything. Otherwise it writes the length and reports
	/// whether elements follow.
	/// </summary>
	private bool is_need_write_elems(Array array)
	{
		if(array == null)
		{
			throw new ArgumentNullException("Input array is null!");
		}
		base.Write(array.Length);
		return array.Length != 0;
	}
	
	public void Write(int[] array)
	{
		WriteNumericArray(array);
	}
	
	public void Write(float[] array)
	{
		WriteNumericArray(array);
	}
	
	public void Write(Color color)
	{
		Write (new Vector4(color.r, color.g, color.b, color.a));
	}
	
	public void Write(string[] array)
	{
		if(is_need_write_elems(array))
		{
			for(int i = 0; i < array.Length; i++)
				base.Write(array[i]);
		}
	}
	
	private void WriteNumericArray(Array array)
	{
		if(is_need_write_elems(array))
		{
			// Element size comes from the first element's runtime type, so 5 ints become a 20-byte
			// block.
			var typeSize = Marshal.SizeOf(array.GetValue(0).GetType());
			var byteArray = new byte[typeSize * array.Length];
			
			Buffer.BlockCopy(array, 0, byteArray, 0, byteArray.Length);
			
			base.Write(byteArray);
		}
	}
}
