using System;

/**
 * Management class for decoartions. Not many action here - decrotaions are mainly an effect on certain
 * actors in range - so mainly query time.
 **/

[Serializable]
public class DecorationCC : BuildingCC<DecorationInfo>, IDeconstructable {}
