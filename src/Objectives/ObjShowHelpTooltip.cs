namespace Objectives
{
    public class ObjShowHelpTooltip : AbstractObjective
    {
        public override bool Done()
        {
            // This is a static flag, so every instance reads the same value and nothing here
            // resets it.
            return ToolTipShower.helpTooltipUsed;
        }
    }
}
