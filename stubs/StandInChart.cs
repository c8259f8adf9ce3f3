/*
 * Stand-in for the ActiveX flow-chart control, which needs a Windows COM host that this machine
 * lacks. It plays the control's side of the event connection: it hands out its one connection
 * point for `_DChartEvents`, keeps the advised sinks by cookie and fires `Call` and
 * `SelectItemChanged` to each of them. It draws nothing and runs none of the `_DChart` operations.
 */
namespace CHARTLib.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public sealed class StandInChart : IConnectionPointContainer, IConnectionPoint
    {
        /// <summary>
        /// CONNECT_E_NOCONNECTION: no such connection point, or no sink with that cookie.
        /// </summary>
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private readonly SortedDictionary<int, _DChartEvents> m_Sinks = new SortedDictionary<int, _DChartEvents>();
        private int m_LastCookie = 0;

        /// <summary>
        /// Number of sinks advised and not yet unadvised.
        /// </summary>
        public int SinkCount
        {
            get { return m_Sinks.Count; }
        }

        /// <summary>
        /// Fires `Call` to every sink in the order they were advised; each sees the `cId` that the
        /// one before it left.
        /// </summary>
        public void FireCall(ref string cId, enumElementType nType)
        {
            foreach (_DChartEvents sink in m_Sinks.Values)
            {
                sink.Call(ref cId, nType);
            }
        }

        public void FireSelectItemChanged(ref string cId, enumElementType nType)
        {
            foreach (_DChartEvents sink in m_Sinks.Values)
            {
                sink.SelectItemChanged(ref cId, nType);
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_DChartEvents).GUID)
            {
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            }
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            _DChartEvents sink = (_DChartEvents)pUnkSink;
            pdwCookie = ++m_LastCookie;
            m_Sinks.Add(pdwCookie, sink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!m_Sinks.Remove(dwCookie))
            {
                throw new COMException("No sink with cookie " + dwCookie, CONNECT_E_NOCONNECTION);
            }
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotSupportedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            throw new NotSupportedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }
    }
}
