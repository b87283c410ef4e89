using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// The step animations by name. Frames index the object's model frames (AnimationCC wraps them
/// at the model's frame count): 0 stands, 1-3 walk, 4-6 carry, 7-8 work, 9-10 attack,
/// 11-12 dance, 13 sit, 14 dead.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class AnimationCollection
{
    [NotNull] private readonly Dictionary<string, StepAnimation> animations = new Dictionary<string, StepAnimation>
    {
        {"Idle", new StepAnimation(new[] {0})},
        {"Walk", new StepAnimation(new[] {1, 2, 3, 2})},
        {"Carry", new StepAnimation(new[] {4, 5, 6, 5})},
        {"Work", new StepAnimation(new[] {7, 8})},
        {"Attack", new StepAnimation(new[] {9, 10})},
        {"Dance", new StepAnimation(new[] {11, 12}, true)},
        {"Sit", new StepAnimation(new[] {13})},
        {"Dead", new StepAnimation(new[] {14})},
        {"Sleep", new StepAnimation(new[] {14})}, // Actions.Sleep asks for it; lying still, as the dead frame
        {"AutoAnimation", new StepAnimation(new[] {0, 1, 2, 3})},
        {"AutoAnimationSync", new StepAnimation(new[] {0, 1, 2, 3}, true)},
    };

    /// <summary>
    /// Null for an unknown name.
    /// </summary>
    [CanBeNull]
    public StepAnimation Get([NotNull] string name) => animations.TryGetValue(name, out var animation) ? animation : null;
}
