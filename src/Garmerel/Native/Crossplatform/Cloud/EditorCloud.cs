using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
	/// <summary>
	/// ICloud in the editor, which has no saved-game service: nothing is written, and every load
	/// finishes with Error so the start and sign-in chains go on with the local data.
	/// </summary>
	public class EditorCloud : ICloud
	{
		public void SaveToCloud(string gameName)
		{
			Debug.Log("EditorCloud: no cloud in the editor, " + gameName + " not saved");
		}

		public void LoadFromCloud(string gameName, string goDelegate)
		{
			Debug.Log("EditorCloud: no cloud in the editor, " + gameName + " not loaded");
			CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
		}

		public void DeleteSaveFromCloud(string gameName)
		{
			Debug.Log("EditorCloud: no cloud in the editor, " + gameName + " not deleted");
		}

		public void DisplaySavedGames()
		{
			Debug.Log("EditorCloud: no saved games in the editor");
		}

		public void HandleReceivedSave(string byteString)
		{
			Debug.LogError("EditorCloud: no cloud save can arrive in the editor");
			CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
		}

		public void SetLocalData()
		{
			Debug.Log("EditorCloud: no cloud save received, the local data stays");
		}
	}
}
