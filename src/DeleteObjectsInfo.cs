/*
 * A data entry whose Types names the object types that ObjectDeleter hides and stops from
 * spawning.
 */
using JetBrains.Annotations;
using Zenject;

[Documentation("Used to delete vanilla objects from the game.", DocumentationAttribute.EInfoType.Data)]
public class DeleteObjectsInfo : ComponentInfo
{
	[Documentation("Comma-separated list of things to remove.", DocumentationAttribute.EInfoType.Unspecified)]
	public string[] Types;
}
