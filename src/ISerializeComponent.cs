/// <summary>
/// Marks a component that is saved with its object as type name plus JsonUtility data
/// (SerializableWorldObject, SerializableComponent).
/// </summary>
public interface ISerializeComponent
{
}
