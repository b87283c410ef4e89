/// <summary>
/// Marks a component that DynamicObjectRepo lists while its object lives (added by ObjectFactory,
/// removed by ObjectDestroyer).
/// </summary>
public interface IDynamicRepo
{
}
