/// <summary>
/// Scene paths passed to the scene loader for the menu, the game loader, the main scene and the
/// world map.
/// </summary>
public static class SceneNames
{
	public static string MainMenu = "Scenes/MainMenu/MainMenu";

	public static string GameLoader = "Scenes/MainMenu/GameLoader";

	public static string MainScene = "Scenes/MainScene/MainScene";

	public static string WorldMap = "Scenes/WorldMapScreen/WorldMapScreen";
}
