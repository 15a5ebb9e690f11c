using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Extensions for <see cref="Animation"/>.</summary>
public static class AnimationExtensions
{
    /// <summary>Enumerates the <see cref="AnimationState"/>s for an <see cref="Animation"/>.</summary>
    /// <param name="animation">The <see cref="Animation"/>.</param>
    /// <returns>An enumeration of the <see cref="AnimationState"/>s for the specified <see cref="Animation"/>.</returns>
    public static IEnumerable<AnimationState> GetStates(this Animation animation)
    {
        // Animation enumerates its AnimationStates; because of yield the states are read only when
        // the result is iterated.
        foreach (AnimationState state in animation)
        {
            yield return state;
        }
    }
    
    /// <summary>Enumerates the <see cref="AnimationClip"/>s for an <see cref="Animation"/>.</summary>
    /// <param name="animation">The <see cref="Animation"/>.</param>
    /// <returns>An enumeration of the <see cref="AnimationClip"/>s for the specified <see cref="Animation"/>.</returns>
    public static IEnumerable<AnimationClip> GetClips(this Animation animation)
    {
        // Lazy like GetStates; one clip per state, in state order, with clips shared by several
        // states repeated.
        return from state in animation.GetStates() select state.clip;
    }
    
    /// <summary>Enumerates the names of the <see cref="AnimationState"/>s for an <see cref="Animation"/>.</summary>
    /// <param name="animation">The <see cref="Animation"/>.</param>
    /// <returns>An enumeration of the names of the <see cref="AnimationState"/>s for the specified <see cref="Animation"/>.</returns>
    public static IEnumerable<string> GetNames(this Animation animation)
    {
        // Lazy like GetStates; names follow state order.
        return from state in animation.GetStates() select state.name;
    }
}
