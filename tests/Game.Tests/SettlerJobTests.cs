using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Settler life: needs, task loop, tools, recruitment and the settler screen, from typed input.</summary>
    [Collection("Engine")]
    public class SettlerJobTests
    {
        static ActorCC[] Settlers() => Object.FindObjectsOfType<ActorCC>();

        static void StartMap(int frames) => StartSkirmish("frames " + frames);

        /// <summary>Jobs 50 and 49: the task loop puts low needs first; the hungry settlers eat the berries, one moves into the house and sleeps there.</summary>
        [Fact]
        public void HungrySettlersEatAndATiredOneSleepsInTheHouse()
        {
            StartMap(600);
            var settlers = Settlers();
            Assert.True(Object.FindObjectsOfType<GameObject>().Count(g => g.name.StartsWith("Berries")) < 4); // some were eaten
            Assert.Contains(settlers, a => a.needCollection.Get("Food").fulfillment >= 90); // Food started below lowBelow (30)
            var sleeper = Assert.Single(settlers, a => a.house != null);
            Assert.True(sleeper.IsSleeping);
            Assert.Equal("Sleep", sleeper.workSystem.currentTask.name);
            Assert.Equal(100, sleeper.needCollection.Get("Housing").fulfillment);
        }

        /// <summary>Job 52: a banner whose claim reaches the recruiting flag recruits the neutral settler (assisted mode gives
        /// it all its task groups).</summary>
        [Fact]
        public void ClaimingTheFlagRecruitsASettler()
        {
            StartMap(30);
            var recruit = Assert.Single(Settlers(), a => a.faction == Faction.Neutral && a.type.Colonist); // not the cow
            Run("invoke BuildPanel.OnClickBuildingType Banner", "point 8 8", "frames 10", "point 8 8", "key Mouse0", "frames 40");
            Assert.Empty(Object.FindObjectsOfType<RecruitingCC>()); // the flag is gone
            Assert.Equal(Faction.Player, recruit.faction);
            Assert.True(recruit.workSystem.preference.GetTaskPriority("Mining"));
        }
    }
}
