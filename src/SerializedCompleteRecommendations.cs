/*
 * Saves and restores the list of recommendations the player has already completed. Serialize
 * copies the Items string of each past recommendation from the optional recommendation system.
 * Deserialize injects dependencies, looks each stored string up in the repository and appends
 * every match to the system's past list, warning on misses. Both steps leave the data untouched
 * when no recommendation system is bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Recommendations;

using Zenject;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializedCompleteRecommendations
{
    [InjectOptional]
    private RecommendationSystem recommendationSystem;

    [Inject, NotNull]
    private RecommendationRepository recommendationRepository;

    public List<string> completeRecommendations;

    [NotNull]
    public SerializedCompleteRecommendations Serialize(){
        if(recommendationSystem!=null){
            this.completeRecommendations = recommendationSystem.pastRecommendations.Select(r=>r.Items).ToList();
        }
        return this;
    }
    
    [NotNull]
    public IEnumerator Deserialize(){

        this.Inject();
        
        if(recommendationSystem != null && completeRecommendations != null){
            foreach(var recommendation in completeRecommendations){
                
                // Matching is exact string equality on Items, so if several repository entries
                // share the text, only the first is used.
                var recommendationInfo = recommendationRepository.FirstOrDefault(r=> r != null && r.Items == recommendation);
                if(recommendationInfo != null){
                    // Found entries are appended to whatever the list already holds; it is not
                    // cleared first.
                    recommendationSystem.pastRecommendations.Add(recommendationInfo);
                } else {
                    Debug.LogWarning("No recommendation found for "+recommendation);
                }
            }
        }

        yield return null;
    }
}
