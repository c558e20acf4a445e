// Stand-in for Unity's Animator: the parameters its controller declares (AddParameter stands in for
// the controller asset), bool values, and triggers set on it, counted per name as the state machine
// would consume them; StringToHash maps a name to the id the trigger and bool calls accept.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public partial class Animator : Behaviour
    {
        private readonly List<AnimatorControllerParameter> _params = new List<AnimatorControllerParameter>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> _triggers = new Dictionary<int, int>();

        public AnimatorControllerParameter[] parameters => _params.ToArray();

        /// <summary>Declares a parameter, as the controller asset does in the engine.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            _params.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>FNV-1a of the name: the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name ?? "") { h ^= ch; h *= 16777619; }
            return (int)h;
        }

        private bool Has(int id, AnimatorControllerParameterType type) => _params.Exists(p => p.type == type && p.nameHash == id);

        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) { bool v; return _bools.TryGetValue(id, out v) && v; }
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { if (Has(id, AnimatorControllerParameterType.Bool)) _bools[id] = value; }

        /// <summary>Counted only on an active animator whose controller declares the trigger.</summary>
        public void SetTrigger(int id)
        {
            if (!isActiveAndEnabled || !Has(id, AnimatorControllerParameterType.Trigger)) return;
            int n;
            _triggers.TryGetValue(id, out n);
            _triggers[id] = n + 1;
        }

        /// <summary>How often the named trigger has fired on this animator.</summary>
        public int TriggerCount(string name) { int n; return _triggers.TryGetValue(StringToHash(name), out n) ? n : 0; }
    }
}
