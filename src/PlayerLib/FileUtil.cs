using DSS.FileOperationLib;

namespace DSS.PlayerLib
{
	/// <summary>
	/// File names used by the player.
	/// </summary>
	public static class FileUtil
	{
		/// <summary>
		/// Path for a new instruction comment of the dictation: the name that the folder loading
		/// recognises as the dictation's instruction comment.
		/// </summary>
		public static string GetNewInstructionCommentPath(string mainPath)
		{
			return FileOperationUtilities.GetInstructionCommentFileName(mainPath);
		}
	}
}
