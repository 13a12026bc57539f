// Stand-in for Rewired (input devices): each Player's buttons are actions by id, set by the host's keys or by a test
// through ReInput.Press (down for one frame) and ReInput.SetButton (held until released). A frame sees the buttons as
// they are when the game first asks in that frame; GetButtonDown/Up compare with the frame before.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}

namespace Rewired
{
    public interface IControllerTemplate { }
    public interface IControllerTemplateAxis { }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();

        static ReInput() { Engine.Resetting += () => players.Clear(); }

        /// <summary>Stand-in's own: the action's button goes down for one frame (the next one the game reads).</summary>
        public static void Press(int actionId, int playerId = 0) => players.GetPlayer(playerId).pressed.Add(actionId);

        /// <summary>Stand-in's own: the action's button is held (true) or released (false).</summary>
        public static void SetButton(int actionId, bool held, int playerId = 0)
        {
            var player = players.GetPlayer(playerId);
            if (held) player.held.Add(actionId); else player.held.Remove(actionId);
        }

        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> m_Players = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                if (!m_Players.TryGetValue(playerId, out var player)) m_Players[playerId] = player = new Player(playerId);
                return player;
            }

            internal void Clear() { foreach (var p in m_Players.Values) p.Clear(); }
        }
    }

    public class Player
    {
        internal readonly HashSet<int> held = new HashSet<int>(), pressed = new HashSet<int>();
        HashSet<int> m_Now = new HashSet<int>(), m_Before = new HashSet<int>(), m_HeldAtLastRead = new HashSet<int>();
        int m_Frame = -1;

        internal Player(int id) { controllers = new ControllerHelper(this); }

        public ControllerHelper controllers { get; }

        void Read()
        {
            int frame = Time.frameCount;
            if (frame == m_Frame) return;
            // Frames nobody read had the held buttons without the presses.
            m_Before = frame == m_Frame + 1 ? m_Now : m_HeldAtLastRead;
            m_Now = new HashSet<int>(held);
            m_Now.UnionWith(pressed);
            pressed.Clear();
            m_HeldAtLastRead = new HashSet<int>(held);
            m_Frame = frame;
        }

        internal void Clear()
        {
            held.Clear(); pressed.Clear(); m_Now.Clear(); m_Before.Clear(); m_HeldAtLastRead.Clear(); m_Frame = -1;
        }

        public bool GetButton(int actionId) { Read(); return m_Now.Contains(actionId); }
        public bool GetButtonDown(int actionId) { Read(); return m_Now.Contains(actionId) && !m_Before.Contains(actionId); }
        public bool GetButtonUp(int actionId) { Read(); return !m_Now.Contains(actionId) && m_Before.Contains(actionId); }
        public bool GetAnyButton() { Read(); return m_Now.Count > 0; }
        public bool GetAnyButtonDown() { Read(); return m_Now.Except(m_Before).Any(); }

        public sealed class ControllerHelper
        {
            readonly Player m_Player;
            internal ControllerHelper(Player player) { m_Player = player; }
            /// <summary>The player's one device: the keyboard the host reads (or the test).</summary>
            public IEnumerable<Controller> Controllers => new Controller[] { new Keyboard(m_Player) };
        }
    }

    public abstract class Controller
    {
        readonly Player m_Player;
        protected Controller(Player player) { m_Player = player; }
        public bool GetAnyButton() => m_Player.GetAnyButton();
        public bool GetAnyButtonDown() => m_Player.GetAnyButtonDown();
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard(Player player) : base(player) { }
    }
}
