namespace RalreLia
{
	/// <summary>
	/// Implemented per platform. Local and Downloads paths are separate, so a file saved with one
	/// method is loaded with its matching method.
	/// </summary>
	public interface ISaveAndLoad
	{
		/// <summary>
		/// Save File to Default Local Path
		/// </summary>
		void SaveText (string fileName, string text);

		/// <summary>
		/// Saves and Displays file in Downloads
		/// </summary>
		void SaveTextInDownloads(string fileName, string text);

		/// <summary>
		/// Loads File from Default Local Path
		/// </summary>
		string LoadText (string fileName);

		/// <summary>
		/// Loads File from Downloads
		/// </summary>
		string LoadTextFromDownloads(string fileName);

        /// <summary>
        /// Resolves a file name to a full platform path without reading or writing the file.
        /// </summary>
        string GetFilePath(string fileName);
	}

	public interface IRequestPermissions
	{
		bool CheckIfPermissionStorageGranted();

		bool CheckIfPermissionLocationGranted();

		/// <summary>
		/// Returns a platform permission result code as a plain int.
		/// </summary>
		int GetCheckPermissionResultId();
	}

	public interface IFileHelper
	{
		string GetLocalDBFilePath(string filename);
	}

	public interface ICloseApplication
	{
		void CloseApplication();
	}
}
