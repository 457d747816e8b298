namespace DSS.PlayerLib
{
	/// <summary>
	/// Result of a Player operation (kept apart from DSS.FileOperationLib.ResultCode).
	/// </summary>
	public enum ResultCode
	{
		SUCCESS = 0,
		ILLEGAL_CALL = -1,
		E_FAIL = -2,
		E_EDIT_UNDOREDO = -3,
		E_INVALID_ARG = -4,
		E_NOT_FOUND = -5,
		E_NO_DEVICE = -6
	}

	/// <summary>
	/// State of the player: stopped, playing, recording, fast forward, cue (fast forward while
	/// playing), rewind, review (rewind while playing).
	/// </summary>
	public enum PlayerState
	{
		Stop,
		Play,
		Rec,
		FF,
		CUE,
		REW,
		REV
	}

	/// <summary>
	/// Kind of rewind asked for by Player.Rewind.
	/// </summary>
	public enum RewindAction
	{
		Normal,
		Review
	}

	/// <summary>
	/// How a dictation is opened: Normal plays only, Edit edits in memory, EditDirect saves every
	/// edit to the file at once (recording edit box).
	/// </summary>
	public enum OpenMode
	{
		Normal,
		Edit,
		EditDirect
	}

	/// <summary>
	/// Filter for Player.GetSpeakerDevices.
	/// </summary>
	public enum DeviceType
	{
		All,
		Company,
		Other
	}
}
