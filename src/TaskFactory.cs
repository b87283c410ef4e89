/*
 * Creates empty tasks and action objects for the behaviour code. Every method follows one pattern:
 * construct a new instance, pass it the single injected InjectionFastPath through InjectFrom, and
 * return it uninitialised. Callers then configure the result, usually by chaining Init with
 * targets, as the production behaviours do for Goto, Pickup, Drop and the others. Each call gives
 * a separate object, so one action instance is not shared between tasks.
 */
using System;
using Actions;
using JetBrains.Annotations;
using Zenject;

/*	Tasks do not represent a task that a actor is doing such as Deliver just X.
 *	Actors do as many delivers as will fit within its personal space so it is more flexible than defining each delivery as its own
 *  task.
 *
 *  It makes sense to exploit this flexibility to reduce the amount of distinct tasks even further where task queues are short enough
 * that an actor can fulfill all of a certain class of task.
 */

[Bind (Bind.From.New, Bind.As.Single)]
public class TaskFactory {
    /// <summary>
    /// Shared by every factory method; each new Task or action gets this same instance, so it must
    /// be injected before any method is called.
    /// </summary>
    [Inject] [NotNull] private InjectionFastPath injectionFastPath;

    #region task factories

    /// <summary>
    /// An empty Task; callers either pass actions to Init or add them afterwards through its
    /// actions list or Add, as the production code does.
    /// </summary>
    [NotNull]
    public Task Task() {
        Task task = new Task();
        task.InjectFrom(injectionFastPath);
        return task;
    }
    
    /// <summary>
    /// Returned without a destination; callers give Init an object, a tile or a position,
    /// optionally with a rotation and a flag.
    /// </summary>
    [NotNull]
    public Goto Goto() {
        Goto action = new Goto();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Pickup Pickup() {
        Pickup action = new Pickup();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    /// <summary>
    /// Callers initialise a Drop with a target tile and the item, optionally with an exact position
    /// for placement.
    /// </summary>
    [NotNull]
    public Drop Drop() {
        Drop action = new Drop();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Attack Attack() {
        Attack action = new Attack();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public HarbourRegister HarbourRegister() {
        HarbourRegister action = new HarbourRegister();
        action.InjectFrom(injectionFastPath);
        return action;
    }
    
    [NotNull]
    public Idle Idle() {
        Idle action = new Idle();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    /// <summary>
    /// Callers initialise a Power with the generator whose interaction spot the preceding Goto
    /// walks to.
    /// </summary>
    [NotNull]
    public Power Power() {
        Power action = new Power();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public CombatTrain CombatTrain() {
        CombatTrain action = new CombatTrain();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Deconstruct Deconstruct() {
        Deconstruct action = new Deconstruct();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Water Water() {
        Water action = new Water();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    /// <summary>
    /// Callers initialise a Recycle with the recycling workshop, the item and the free result
    /// tiles.
    /// </summary>
    [NotNull]
    public Recycle Recycle() {
        Recycle action = new Recycle();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    /// <summary>
    /// Callers initialise a Mine with the mining job only; the preceding Goto sets the actor's
    /// position.
    /// </summary>
    [NotNull]
    public Mine Mine() {
        Mine action = new Mine();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Wander Wander() {
        Wander action = new Wander();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Equip Equip() {
        Equip action = new Equip();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Eat Eat() {
        Eat action = new Eat();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Unequip Unequip() {
        Unequip action = new Unequip();
        action.InjectFrom(injectionFastPath);
        return action;
    }
    
    [NotNull]
    public Sleep Sleep() {
        Sleep action = new Sleep();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Socialize Socialize() {
        Socialize action = new Socialize();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public MoveIntoHouse MoveIntoHouse() {
        MoveIntoHouse action = new MoveIntoHouse();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Tame Tame() {
        Tame action = new Tame();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Till Till() {
        Till action = new Till();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Plant Plant() {
        Plant action = new Plant();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public Unload Unload() {
        Unload action = new Unload();
        action.InjectFrom(injectionFastPath);
        return action;
    }
    
    /// <summary>
    /// Callers initialise a Produce with the workshop, the recipe, the carried ingredients and the
    /// reserved output tiles.
    /// </summary>
    [NotNull]
    public Produce Produce() {
        Produce action = new Produce();
        action.InjectFrom(injectionFastPath);
        return action;
    }
    
    [NotNull]
    public Construct Construct() {
        Construct action = new Construct();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public UpgradeBuilding UpgradeBuilding() {
        UpgradeBuilding action = new UpgradeBuilding();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    [NotNull]
    public YieldAnimal YieldAnimal() {
        YieldAnimal action = new YieldAnimal();
        action.InjectFrom(injectionFastPath);
        return action;
    }

    /// <summary>
    /// A new action type is added with the same construct, InjectFrom, return shape as the methods
    /// above.
    /// </summary>
    [NotNull]
    public Harvest Harvest() {
        Harvest action = new Harvest();
        action.InjectFrom(injectionFastPath);
        return action;
    }
    #endregion
}
