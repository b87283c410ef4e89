/*
 * Defines the train station building: it instantiates as TrainStationCC, and Tracks lists the stop
 * tiles per platform.
 */
using System;
using JetBrains.Annotations;

[DocumentationAttribute("Train Station.",DocumentationAttribute.EInfoType.Building)]
public class TrainStationInfo : DepotInfo
{
    #region Documented

    public override Type InstantiationType => typeof(TrainStationCC);
    [NotNull, DocumentationAttribute("List of tiles where trains will stop, separated by ',', multiple platforms separated by 'newline'")]
    public string Tracks = "";

    #endregion
}
