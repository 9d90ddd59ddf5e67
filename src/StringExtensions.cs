/*
 * String helpers that filter letters or digits out of text, parse separated integers, replace
 * {name} macros from a dictionary, and hash text to an MD5 hex string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

using Object = UnityEngine.Object;

public static class StringExtensions 
{
	public static string ExtractLetters(string input) {
		return ExtractLetters(input, false);
	}
	
	public static string ExtractLetters(string input, bool leavePunctuation) {
		string output = string.Empty;
		// Letters are always kept, and punctuation is kept only when leavePunctuation is true;
		// spaces and digits are dropped.
		foreach (char character in input)
			if (char.IsLetter(character))
				output += character;
			else if (char.IsPunctuation(character) && leavePunctuation)
				output += character;
		
		return output;
	}
	
	public static int ExtractNumbers(string input) {
		string output = string.Empty;
		foreach (char character in input)
			if (char.IsDigit(character))
				output += character;
		
		// The kept digits are joined and parsed, so "a1b2" gives 12. With no digits the empty
		// string makes int.Parse throw, as does a digit run too large for an Int32.
		return int.Parse(output);
	}
	
	public static int[] StringToIntArray(string input, char separator) {
		string[] strings = input.Split (separator);
		int[] ints = new int[strings.Length];
		for (int i = 0; i < strings.Length; i++)
			ints[i] = int.Parse(strings[i]);
		return ints;
	}
	
	public static string ProcessMacro(string input, Dictionary<string, string> macroToValue) {
		foreach (string macro in macroToValue.Keys)
			input = input.Replace("{" + macro + "}", macroToValue[macro]);
		return input;
	}
	
	public static string Md5Sum(string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new
			System.Security.Cryptography.MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a string (base 16)
		string hashString = "";

		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex digits, e.g. 10 gives "0a", so the 16-byte hash
			// yields 32 characters.
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		return hashString.PadLeft(32, '0');
	}
}
