/// <summary>
/// Kind of a draw command: written as one byte in command files (deck items, scene data) and as an int on the network.
/// The numbers are stored in files, so they must stay as they are.
/// </summary>
public enum eDrawCommandType
{
	eTTDrawCommandAnimationAdd = 0,
	eTTDrawCommandAnimationDelete = 1,
	eTTDrawCommandLineAddPoint = 2,
	eTTDrawCommandLineInit = 3,
	eTTDrawCommandLineFinish = 4,
	eTTDrawCommandNodeCreateLayer = 5,
	eTTDrawCommandNodeCreateGroup = 6,
	eTTDrawCommandNodeCreateImage = 7,
	eTTDrawCommandNodeCreateViewport = 8,
	eTTDrawCommandNodeDelete = 9,
	eTTDrawCommandIncludeFile = 10,
	/// <summary>
	/// New kinds go at the end with the next free number, 12.
	/// </summary>
	eTTDrawCommandNodeFlip = 11
}
