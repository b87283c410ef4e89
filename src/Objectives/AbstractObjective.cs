/*
 * Base for objectives. Init stores the ObjectiveInfo and verifies injection. Subclasses decide
 * completion through Done and can expose a count through Current and an object to point at through
 * HasTarget and Target. Update polls Done and latches the public done flag. TextGen and DescGen
 * look up a localization key derived from info.Type and fill it with positional arguments from
 * info, Current and the names resolved by GetNamedObjectTypes.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives {
    public abstract class AbstractObjective {
        public bool done;
        protected string additionalString = "";

        [CheckInjection] [NotNull] public ObjectiveInfo info;

        [Inject] [NotNull] protected Localization localization;
        [Inject] [NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject] [NotNull] protected TaskGroupRepo taskGroupRepo;
        [Inject] [NotNull] protected ExactSpawner exactSpawner;

        public abstract bool Done();

        public virtual bool HasTarget()
        {
            return false;
        }

        [CanBeNull]
        public virtual GameObject Target()
        {
            return null;
        }

        /// <summary>
        /// Must run before TextGen, DescGen or any Done that reads info; a null argument throws
        /// before info is assigned.
        /// </summary>
        public void Init([NotNull] ObjectiveInfo _info)
        {
            info = _info ?? throw new ArgumentNullException(nameof(_info));
            InjectionChecker.CheckInjection(this, "");
        }

        public virtual int Current()
        {
            return 0;
        }

        public virtual string TextGen()
        {
            string objectType = !string.IsNullOrEmpty(info.ObjectType)
                ? objectTypeRepo.Get(info.ObjectType).localizedName
                : "";
            string taskGroup = !string.IsNullOrEmpty(info.TaskGroup)
                ? taskGroupRepo.Get(info.TaskGroup).LocalizedName
                : "";
            // Color falls back in order: the task group's icon, then, for a positive Target, the
            // localized "UI.Color" entry with Target appended (Target 3 looks up UI.Color3),
            // otherwise empty.
            string color = !string.IsNullOrEmpty(info.TaskGroup) ? taskGroupRepo.Get(info.TaskGroup).Icon
                : info.Target > 0 ? localization.Get("UI.Color" + info.Target) : "";

            GetNamedObjectTypes(out string typeObject1, out string typeObject2);
            // Argument order matters to the localized template: object type, current count,
            // target, task group, both object IDs, both resolved names, then color.
            return localization.Get(
                "Objective." + info.Type, objectType, Current().ToString(), info.Target.ToString(), taskGroup,
                info.ObjectID, info.Object2ID, typeObject1, typeObject2, color
            );
        }

        /// <summary>
        /// Each name stays "?" unless its ID is set and the named object either has metadata,
        /// giving its object type's name, or carries a ZoneCC, giving the zone's localized name.
        /// </summary>
        private void GetNamedObjectTypes(out string typeObject1, out string typeObject2)
        {
            typeObject1 = "?";
            if (!string.IsNullOrEmpty(info.ObjectID))
            {
                GameObject namedObject = exactSpawner.GetNamedObject(info.ObjectID);
                if (namedObject.HasMeta())
                {
                    typeObject1 = namedObject.GetObjectType().localizedName;
                }
                else if (namedObject.GetComponent<ZoneCC>() != null)
                {
                    typeObject1 = namedObject.GetComponentNotNull<ZoneCC>().GetLocalizedZoneName();
                }
                else
                {
                    typeObject1 = "?";
                }
            }

            typeObject2 = "?";
            if (!string.IsNullOrEmpty(info.Object2ID))
            {
                GameObject namedObject = exactSpawner.GetNamedObject(info.Object2ID);
                if (namedObject.HasMeta())
                {
                    typeObject2 = namedObject.GetObjectType().localizedName;
                    return;
                }

                if (namedObject.GetComponent<ZoneCC>() != null)
                {
                    typeObject2 = namedObject.GetComponentNotNull<ZoneCC>().GetLocalizedZoneName();
                    return;
                }

                typeObject2 = "?";
            }
        }

        public virtual string DescGen()
        {
            string objectType = !string.IsNullOrEmpty(info.ObjectType)
                ? objectTypeRepo.Get(info.ObjectType).localizedName
                : "";
            string taskGroup = !string.IsNullOrEmpty(info.TaskGroup)
                ? taskGroupRepo.Get(info.TaskGroup).LocalizedName
                : "";
            GetNamedObjectTypes(out string typeObject1, out string typeObject2);
            string taskIcon = !string.IsNullOrEmpty(info.TaskGroup) ? taskGroupRepo.Get(info.TaskGroup).Icon : "";
            // Matches TextGen up to the object IDs, but the seventh slot holds additionalString
            // when set, else the task icon, followed by the two resolved names; there is no color
            // argument.
            return localization.Get(
                "Objective." + info.Type + ".Desc", objectType, Current().ToString(), info.Target.ToString(), taskGroup,
                info.ObjectID, info.Object2ID, additionalString != "" ? additionalString : taskIcon, typeObject1, typeObject2
            );
        }

        public void Update()
        {
            try{
                // Once done is true, Done is no longer called, so completion is permanent.
                if (!done && Done())
                {
                    done = true;
                }
            }catch (Exception ex){
                Debug.LogException(new Exception($"Error updating objective: {ex}"));
                done = true;
            }
        } 
    }
}
