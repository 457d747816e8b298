namespace DSS.PlayerLib
{
	/// <summary>
	/// File of a recording the player holds (the dictation or its instruction comment).
	/// </summary>
	public sealed class PlayerFilePath
	{
		/// <summary>
		/// Path of the file.
		/// </summary>
		public string CurrentPath { get; set; }

		/// <summary>
		/// Password of the file when it is encrypted, else null.
		/// </summary>
		public string CurrentPassword { get; set; }
	}
}
