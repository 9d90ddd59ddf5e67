namespace Garmerel.Native.Crossplatform.Cloud
{
	/// <summary>
	/// ICloud provides interface for send and load data to and from cloud.
	/// </summary>
	public interface ICloud
	{
		/// <summary>
		/// Save to cloud with the specified gameName.
		/// </summary>
		/// <param name="gameName">Game name.</param>
		void SaveToCloud(string gameName);

		/// <summary>
		/// Load from cloud.
		/// </summary>
		/// <param name="gameName">Game name.</param>
		/// <param name="goDelegate">Go delegate.</param>
		void LoadFromCloud(string gameName, string goDelegate);

		/// <summary>
		/// Deletes saved data from cloud.
		/// </summary>
		/// <param name="gameName">Game name.</param>
		void DeleteSaveFromCloud(string gameName);

		/// <summary>
		/// Displays the saved games.
		/// </summary>
		void DisplaySavedGames();

		/// <summary>
		/// Takes a save that arrived from the cloud and compares it with the local data.
		/// </summary>
		/// <param name="byteString">The save as received.</param>
		void HandleReceivedSave(string byteString);

		/// <summary>
		/// Applies the save kept by HandleReceivedSave to the local data.
		/// </summary>
		void SetLocalData();
	}
}
