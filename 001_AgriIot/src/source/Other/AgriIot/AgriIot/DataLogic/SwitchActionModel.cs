/*
 * Lays out valve switching on one channel as an ordered list of actions. ValveChannel.Add stamps
 * each SwitchAction with the channel's running total as its start Time, then adds the action's
 * OpenSpan to that total; the program models read only Span, to size a round. Build appends an
 * empty closing action and links each action to close the point the previous one opened. Excute
 * sends the open and close point values through ApiClient.
 */
using AgriIot.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AgriIot.DataLogic
{
    public class ValveChannel
    {
        private int m_span;
        private int m_time;
        public int Span { get { return m_span; } }

        readonly List<SwitchAction> m_actions = new List<SwitchAction>();

        public ValveChannel() { }

        public void Add(SwitchAction action)
        {
            // Time must be set before the total grows so each action starts where the previous one
            // ended; spans of 30 then 20 give Times 0 and 30 and a Span of 50.
            action.Time = m_span;
            m_actions.Add(action);
            m_span += action.OpenSpan;
        }

        /// <summary>
        /// Call after all valves are added; on an empty channel it does nothing. The appended
        /// action has OpenSpan 0, so Span is unchanged, and its ClosePointId becomes the last real
        /// action's point. Each further call appends another empty action.
        /// </summary>
        public void Build()
        {
            if (m_actions.Count == 0)
                return;
            Add(new SwitchAction());
            for (int i = 1; i < m_actions.Count; ++i)
            {
                // Action 0 keeps ClosePointId 0, so it closes nothing.
                m_actions[i].ClosePointId = m_actions[i - 1].OpenPointId;
            }
            m_time = 0;
        }
    }

    public class SwitchAction
    {
        private readonly int m_openSpan;
        private readonly int m_openPointId;
        private int m_closePointId;

        public int OpenSpan { get { return m_openSpan; } }

        public int Time { get; set; }

        public int OpenPointId
        {
            get
            {
                return m_openPointId;
            }
        }


        public int ClosePointId
        {
            get
            {
                return m_closePointId;
            }
            set
            {
                m_closePointId = value;
            }
        }

        public SwitchAction() : this(0, 0, 0) { }

        public SwitchAction(int openPointId, int openSpan, double factor)
        {
            m_openPointId = openPointId;
            // The scaled span is truncated toward zero, so 25 × 0.5 gives 12.
            m_openSpan = (int)(openSpan * factor);
        }

        public async Task Excute()
        {
            // A point id of 0 or less sends nothing, so the parameterless action only closes. The
            // open is awaited before the close is sent.
            if (m_openPointId > 0)
                await ApiClient.GetInstance().SetPointValueAsync(m_openPointId, "1");

            if (m_closePointId > 0)
                await ApiClient.GetInstance().SetPointValueAsync(m_closePointId, "0");
        }
    }
}
