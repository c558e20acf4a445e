using GameNetcodeStuff;
using UnityEngine;

namespace Isolation
{
    /// <summary>
    /// Effects are driven through Precheck, Start, Frame and LateFrame until Done is set, then Stop
    /// and Cleanup.
    /// </summary>
    internal abstract class Effect
    {
        public EffectDef Def;
        public bool Done { get; protected set; }
        protected Ctx C;
        protected float T;

        public abstract string Start(Ctx c);
        public abstract void Frame(float dt);
        public abstract void Stop(float fade);
        public abstract void Cleanup();

        /// <summary>
        /// Why this effect shouldn't go ahead right now, or "" when it can.
        /// </summary>
        public virtual string Precheck(Ctx c) { return ""; }

        public virtual void LateFrame() { }

        /// <summary>
        /// Unity's overloaded null check also counts a destroyed player as missing.
        /// </summary>
        protected static bool Usable(PlayerControllerB p) { return p != null && p.isActiveAndEnabled; }
    }
}
