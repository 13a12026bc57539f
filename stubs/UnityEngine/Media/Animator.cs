// Stand-in for UnityEngine.Animator (with AnimatorStateInfo, RuntimeAnimatorController): parameters and states, no
// curves. Every trigger (and Play(state)) enters a placeholder state named after it; the state's clip ends after a short
// set time, and the animation events registered for it (AddTriggerEvent, from the prefab's data) are sent by
// SendMessage at their times. Events registered under "" belong to the entry state, entered each time the animator is
// enabled. Time runs in the component's Update on game time, times speed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop => false;
        public int shortNameHash => Animator.StringToHash(m_Name ?? "");
        public int fullPathHash => Animator.StringToHash("Base Layer." + (m_Name ?? ""));
        public bool IsName(string name) => name == m_Name || name == "Base Layer." + m_Name;
    }

    public class Animator : Behaviour
    {
        /// <summary>The length of a placeholder state's clip that has no events later than this.</summary>
        public const float PlaceholderClipLength = 0.5f;

        readonly Dictionary<string, List<(string method, float delay)>> m_Events = new Dictionary<string, List<(string, float)>>();
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly List<string> m_Triggers = new List<string>();
        string m_State = "";
        float m_StateTime;
        int m_EventsSent;

        public float speed { get; set; } = 1;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>Stand-in's own: an animation event of the trigger's (or state's) placeholder clip: method is sent by
        /// SendMessage to this object delay seconds after the state is entered; the clip lasts until its last event.</summary>
        public void AddTriggerEvent(string trigger, string method, float delay = PlaceholderClipLength)
        {
            if (!m_Events.TryGetValue(trigger ?? "", out var list)) m_Events[trigger ?? ""] = list = new List<(string, float)>();
            list.Add((method, Math.Max(0, delay)));
            list.Sort((a, b) => a.delay.CompareTo(b.delay));
        }

        internal override void AfterClone(Object original)
        {
            foreach (var e in ((Animator)original).m_Events) m_Events[e.Key] = new List<(string, float)>(e.Value);
        }

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; }
        }

        public void SetTrigger(string name) { if (!m_Triggers.Contains(name)) m_Triggers.Add(name); }
        public void ResetTrigger(string name) => m_Triggers.Remove(name);
        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b ? b : m_Triggers.Contains(name);
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public void SetFloat(string name, float value) => m_Params[name] = value;

        public void Play(string stateName) => Play(stateName, -1, 0);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0);
        public void Play(string stateName, int layer, float normalizedTime) => Enter(stateName, normalizedTime * StateLength(stateName));

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = StateLength(m_State);
            return new AnimatorStateInfo { m_Name = m_State, length = len, speed = speed, normalizedTime = len > 0 ? m_StateTime / len : 1 };
        }

        /// <summary>Back to the entry state with all parameters cleared.</summary>
        public void Rebind()
        {
            m_Params.Clear();
            m_Triggers.Clear();
            Enter("", 0);
        }

        /// <summary>Evaluates the animator by deltaTime (times speed) now.</summary>
        public void Update(float deltaTime)
        {
            if (m_Triggers.Count > 0) { var t = m_Triggers[0]; m_Triggers.RemoveAt(0); Enter(t, 0); }
            else m_StateTime += deltaTime * speed;
            SendDue();
        }

        float StateLength(string state) =>
            m_Events.TryGetValue(state ?? "", out var list) && list.Count > 0 ? Math.Max(list[list.Count - 1].delay, 0) : PlaceholderClipLength;

        void Enter(string state, float atTime)
        {
            m_State = state ?? "";
            m_StateTime = atTime;
            m_EventsSent = m_Events.TryGetValue(m_State, out var list) ? list.Count(e => e.delay < atTime) : 0;
        }

        void SendDue()
        {
            while (m_Events.TryGetValue(m_State, out var list) && m_EventsSent < list.Count && list[m_EventsSent].delay <= m_StateTime)
            {
                string state = m_State;
                var e = list[m_EventsSent++];
                gameObject.SendMessage(e.method, SendMessageOptions.RequireReceiver);
                if (state != m_State || m_Destroyed || !enabled) return;   // an event entered another state or stopped the animator
            }
        }

        void Update() => Update(Time.deltaTime);

        void OnEnable() { Enter("", 0); SendDue(); }

        void OnDisable()
        {
            m_Params.Clear();
            m_Triggers.Clear();
            m_State = "";
            m_StateTime = 0;
            m_EventsSent = int.MaxValue;
        }
    }
}
