/*
 * Map modifier data holding one integer amount of money to add.
 */
using System;

[Serializable]
[Documentation("Add money.", DocumentationAttribute.EInfoType.MapModifier)]
public class AddMoneyInfo : ComponentInfo
{
    [Documentation("Money.", DocumentationAttribute.EInfoType.Unspecified)]
    public int Amount;
}
