/*
 * Wraps System.IO calls behind checks that throw a plain Exception. CreateFile needs the file to
 * be absent, while DeleteFile and SetFileContents need it to exist. Every existence check first
 * rejects an empty name. Append and prepend read the whole text, join it in memory and write it
 * back.
 */
using System;
using System.IO;
using UnityEngine;

// Static helpers for basic file work.
public class FileManager
{
	/// <summary>
	/// This is joined to the name with no separator, so "data/" plus "a.txt" gives "data/a.txt" but
	/// "data" gives "dataa.txt".
	/// </summary>
	protected static string currentPath;

	public static string GetPersistentDataPath()
	{
		string path = Application.persistentDataPath;
		return path;
	}

	public static string GetCurrentPath()
	{
		return currentPath;
	}

	public static void SetCurrentPath(string path)
	{
		currentPath = path;
	}

	public static string GetRelativeFilePath(string fileName)
	{
		string fullFileName = GetCurrentPath() + fileName;
		return fullFileName;
	}

	#region USER_INTERFACE

	/// <summary>
	/// Missing parent directories are created first, and the stream is closed at once so the empty
	/// file is not left open.
	/// </summary>
	public static void CreateFile(string fileName)
	{
		ValidateFileDoesNotExist(fileName);

		string directoryName = Path.GetDirectoryName(fileName);
		if (false == string.IsNullOrEmpty(directoryName)) {
			CreateDirectory(directoryName);
		}
		FileStream file = File.Create(fileName);
		file.Close();
	}

	public static void CreateDirectory(string directoryName)
	{
		bool exists = GetDirectoryExists(directoryName);
		if (false == exists) {
			Directory.CreateDirectory(directoryName);
		}
	}

	public static bool GetDirectoryExists(string directoryName)
	{
		return Directory.Exists(directoryName);
	}

	public static void DeleteFile(string fileName)
	{
		ValidateFileExists(fileName);

		File.Delete(fileName);
	}

	public static bool GetFileExists(string fileName)
	{
		ValidateFileName(fileName);

		return File.Exists(fileName);
	}

	/// <summary>
	/// Returns null instead of throwing when the file is absent.
	/// </summary>
	public static string GetFileContents(string fileName)
	{
		string contents = null;

		if (GetFileExists(fileName)) {
			contents = File.ReadAllText(fileName);
		}

		return contents;
	}

	public static void SetFileContents(string fileName, string fileContentsNew)
	{
		ValidateFileExists(fileName);

		File.WriteAllText(fileName, fileContentsNew);
	}

	/// <summary>
	/// A missing file still throws, in SetFileContents, after the null has been joined.
	/// </summary>
	public static void AppendFileContents(string fileName, string fileContentsNew)
	{
		string fileContentsCurrent = GetFileContents(fileName);

		fileContentsCurrent += fileContentsNew;

		SetFileContents(fileName, fileContentsCurrent);
	}

	public static void PrependFileContents(string fileName, string fileContentsNew)
	{
		string fileContentsCurrent = GetFileContents(fileName);

		fileContentsCurrent = fileContentsNew + fileContentsCurrent;

		SetFileContents(fileName, fileContentsCurrent);
	}

	public static void TruncateFileContents(string fileName)
	{
		SetFileContents(fileName, string.Empty);
	}

	#endregion USER_INTERFACE

	#region INTERNAL
	#region VALIDATION

	protected static bool GetFileNameIsValid(string fileName)
	{
		// A null name throws NullReferenceException here rather than "Invalid file name".
		bool isValid = (fileName.Length > 0);
		return isValid;
	}

	protected static void ValidateFileName(string fileName)
	{
		bool isValid = GetFileNameIsValid(fileName);
		if (false == isValid) {
			throw new Exception("Invalid file name");
		}
	}

	protected static void ValidateFileExists(string fileName)
	{
		bool fileExists = GetFileExists(fileName);
		if (false == fileExists) {
			throw new Exception("File does not exist");
		}
	}

	protected static void ValidateFileDoesNotExist(string fileName)
	{
		bool fileExists = GetFileExists(fileName);
		if (true == fileExists) {
			throw new Exception("File already exists");
		}
	}

	#endregion VALIDATION
	#endregion INTERNAL
}
