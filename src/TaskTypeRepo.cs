/*
 * Holds the fixed catalogue of task types that actors can perform. The constructor receives the
 * task group repository and each behaviour provider through injection. It registers every task
 * name with its generator delegate and its group, which TaskGroupRepo looks up by name. Callers
 * then look task types up by exact name or list those belonging to a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class TaskTypeRepo
{
    [NotNull, ItemNotNull]
    private readonly List<TaskType> tasks = new List<TaskType>();
    /// <summary>
    /// Registration order is the list order, which is also the order in which ByGroup returns
    /// tasks. Each taskGroupRepo.Get call finds its group by string name while this constructor
    /// runs.
    /// </summary>
    private TaskTypeRepo([NotNull] TaskGroupRepo taskGroupRepo, [NotNull] BehavioursProduction behavioursProduction, [NotNull] BehavioursConstruction behavioursConstruction, [NotNull] BehavioursNeeds behavioursNeeds, [NotNull] BehavioursIdle behavioursIdle, [NotNull] BehavioursLogistics behavioursLogistics, [NotNull] BehavioursPasture behavioursPasture, [NotNull] BehavioursCombat behavioursCombat, [NotNull] BehavioursAgriculture behavioursAgriculture)
    {
        // Combat
        Add("Attack", behavioursCombat.Attack, taskGroupRepo.Get("Combat"));
        Add("CombatTrain", behavioursCombat.CombatTrain, taskGroupRepo.Get("Combat"));

        // Construction
        Add("Construct", behavioursConstruction.Construct, taskGroupRepo.Get("Construction"));
        Add("ConstructClear", behavioursConstruction.ConstructClear, taskGroupRepo.Get("Construction"));
        Add("UpgradeCarry", behavioursConstruction.UpgradeCarry, taskGroupRepo.Get("Construction"));
        Add("Deconstruct", behavioursConstruction.Deconstruct, taskGroupRepo.Get("Construction"));

        // Crafting
        Add("Mine", behavioursProduction.Mine, taskGroupRepo.Get("Mining"));
        Add("Produce", behavioursProduction.Produce, taskGroupRepo.Get("Crafting"));
        Add("Recycle", behavioursProduction.Recycle, taskGroupRepo.Get("Crafting"));

        // Logistics
        Add("AutoWorkshopClear", behavioursProduction.AutoWorkshopClear, taskGroupRepo.Get("Logistics"));
        Add("SupplyAutoWorkshop", behavioursLogistics.SupplyAutoWorkshop, taskGroupRepo.Get("Logistics"));
        Add("UnloadAutoWorkshop", behavioursLogistics.UnloadAutoWorkshop, taskGroupRepo.Get("Logistics"));
        Add("Export", behavioursLogistics.Export, taskGroupRepo.Get("Logistics"));
        Add("Import", behavioursLogistics.Import, taskGroupRepo.Get("Logistics"));
        Add("Clean", behavioursLogistics.Clean, taskGroupRepo.Get("Logistics"));
        Add("Unload", behavioursLogistics.Unload, taskGroupRepo.Get("Logistics"));
        Add("UnloadAuto", behavioursLogistics.UnloadAuto, taskGroupRepo.Get("Logistics"));
        Add("LogisticsSystem", behavioursLogistics.LogisticsSystem, taskGroupRepo.Get("Logistics"));
        Add("Stockpile", behavioursLogistics.Stockpile, taskGroupRepo.Get("Logistics"));

        // Power
        Add("Power", behavioursProduction.Power, taskGroupRepo.Get("Power"));

        // Needs
        Add("Equip", behavioursNeeds.Equip, taskGroupRepo.Get("Needs"));
        Add("Unequip", behavioursNeeds.Unequip, taskGroupRepo.Get("Needs"));
        Add("Drink", behavioursNeeds.Drink, taskGroupRepo.Get("Needs"));
        Add("Eat", behavioursNeeds.Eat, taskGroupRepo.Get("Needs"));
        Add("MoveIntoHouse", behavioursNeeds.MoveIntoHouse, taskGroupRepo.Get("Needs"));
        Add("Socialize", behavioursNeeds.Socialize, taskGroupRepo.Get("Needs"));
        Add("Sleep", behavioursNeeds.Sleep, taskGroupRepo.Get("Needs"));

        // Idle
        Add("Idle", behavioursIdle.Idle, taskGroupRepo.Get("Idle"), true);
        Add("Wander", behavioursIdle.Wander, taskGroupRepo.Get("Idle"), true);
        
        // Pasture
        Add("Tame", behavioursPasture.Tame, taskGroupRepo.Get("Pasture"), true);
        Add("YieldAnimal", behavioursPasture.YieldAnimal, taskGroupRepo.Get("Pasture"), true);

        // Agriculture
        Add("PlantCrop", behavioursAgriculture.PlantCrop, taskGroupRepo.Get("Agriculture"));
        Add("PlantTree", behavioursAgriculture.PlantTree, taskGroupRepo.Get("Agriculture"));
        Add("Till", behavioursAgriculture.Till, taskGroupRepo.Get("Agriculture"));
        // The registered names ClearFarm and ClearGrove differ from the behaviour members
        // FarmClear and GroveClear; lookups must use the registered names.
        Add("ClearFarm", behavioursAgriculture.FarmClear, taskGroupRepo.Get("Agriculture"));
        Add("ClearGrove", behavioursAgriculture.GroveClear, taskGroupRepo.Get("Agriculture"));
        Add("FarmWater", behavioursAgriculture.FarmWater, taskGroupRepo.Get("Agriculture"));
        Add("HarvestCrop", behavioursAgriculture.HarvestCrop, taskGroupRepo.Get("Agriculture"));
        Add("HarvestTree", behavioursAgriculture.HarvestTree, taskGroupRepo.Get("Agriculture"));
    }

    public bool Contains([NotNull] string name)
    {
        // Matching is an exact, case-sensitive string comparison, unlike the lower-cased sound
        // lookup.
        return tasks.Any(t => t.name == name);
    }

    [NotNull]
    public TaskType Get([NotNull] string name)
    {
        if (name == null) throw new ArgumentNullException(nameof(name));

        // Where is deferred, so Count and First each run the filter over the list again.
        var taskType = tasks.Where(t => t?.name == name);
        // Exactly one match is required: an unknown name gives count 0, and a name added twice
        // gives count 2 and throws even though Contains returns true.
        if (taskType.Count() != 1) throw new ArgumentException($"TaskTypeInfo for name {name} not found (count = {taskType.Count()}).");
        var tasktype = taskType.First().NN("task");
        return tasktype;
    }

    private void Add([NotNull] string name, [NotNull] TaskType.Gen generator, [NotNull] TaskGroupInfo taskGroupInfo, bool idle = false)
    {
        // No duplicate check is made here, so unique names depend on the constructor's table.
        tasks.Add(new TaskType(generator, taskGroupInfo, name, idle));
    }

    [NotNull]
    public IEnumerable<TaskType> ByGroup([NotNull] TaskGroupInfo tg)
    {
        // The result is lazy: the filter runs only when enumerated, comparing each task's group to
        // tg with ==.
        return tasks.Where(t => t.taskGroup == tg);
    }
}
