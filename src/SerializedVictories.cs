/*
 * Saves the victories shown by the optional victory screen as two parallel lists, icons and texts,
 * and replays them on load. Serialize always writes both lists, leaving them empty when no
 * controller is bound. Deserialize adds each pair back as a VictoryEvent with false as its last
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Zenject;
using JetBrains.Annotations;
using UnityEngine;
[Serializable]
public class SerializedVictories {

    [InjectOptional]
    private VictoryScreenController victoryScreenController;

    [SerializeField]
    private List<string> icons;

    [SerializeField]
    private List<string> texts;

    [NotNull]
    public SerializedVictories Serialize(){
        icons = new List<string>();
        texts = new List<string>();
        if(victoryScreenController != null)
            foreach(var value in victoryScreenController.victories){
                icons.Add(value.Item1);
                texts.Add(value.Item2);
            }
        return this;
    }

    [NotNull]
    public IEnumerator Deserialize(){
        // The loop is bounded by icons.Count, so texts must have at least as many entries. NN
        // checks each string as it is read.
        if(icons!=null && texts!=null && victoryScreenController!=null)
        for(int i=0;i<icons.Count;i++){
            victoryScreenController.AddVictory(new Signal.VictoryEvent(icons[i].NN("icon"),texts[i].NN("text"), false));
        }
        yield return null;
    }
}
