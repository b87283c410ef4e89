/*
 * Track piece that can be deconstructed; it inherits all behaviour from TrackCC.
 */
namespace Game.Model.Factories.MonoInstallers.Track
{
  public class DeconstructableTrackCC : TrackCC, IDeconstructable
  {
  }
}
