/*
 * Declares the managed side of an ActiveX diagram control: `_DChart` and `ChartClass` map each
 * operation to a dispatch id, and the enums supply the integer arguments those operations take.
 * Events travel the other way. The control calls a `_DChartEvents_SinkHelper` through its
 * connection point, and the sink forwards the call to the one delegate it holds.
 * `_DChartEvents_EventProvider` finds the connection point on the first handler added, advises one
 * sink per handler and keeps each sink's cookie. It unadvises on removal and releases the
 * connection point once no sink remains. Every add and remove runs under a lock on the provider.
 */
namespace CHARTLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Handler for the `Call` event; `cId` is passed by reference, so a handler may assign a new
    /// string to it.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DChartEvents_CallEventHandler([MarshalAs(UnmanagedType.BStr)] ref string cId, enumElementType nType);

    /// <summary>
    /// Sink object handed to `Advise`; each instance carries at most one of the two delegates, set
    /// by whichever `add_` method created it.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class _DChartEvents_SinkHelper : _DChartEvents
    {
        /// <summary>
        /// Set only by `add_Call`; `remove_Call` compares against it to find the sink to drop.
        /// </summary>
        public _DChartEvents_CallEventHandler m_CallDelegate;
        /// <summary>
        /// Set only by `add_SelectItemChanged`; `remove_SelectItemChanged` compares against it.
        /// </summary>
        public _DChartEvents_SelectItemChangedEventHandler m_SelectItemChangedDelegate;
        /// <summary>
        /// Cookie returned by `Advise`, later passed to `Unadvise` to detach exactly this sink.
        /// </summary>
        public int m_dwCookie;

        internal _DChartEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_CallDelegate = null;
            m_SelectItemChangedDelegate = null;
        }

        /// <summary>
        /// Forwards the event to the stored delegate; on a sink made for the other event the
        /// delegate is null and the call does nothing.
        /// </summary>
        public void Call(ref string cId, enumElementType nType)
        {
            if (m_CallDelegate != null)
            {
                m_CallDelegate(ref cId, nType);
            }
        }

        public void SelectItemChanged(ref string cId, enumElementType nType)
        {
            if (m_SelectItemChangedDelegate != null)
            {
                m_SelectItemChangedDelegate(ref cId, nType);
            }
        }
    }

    internal sealed partial class _DChartEvents_EventProvider : _DChartEvents_Event, IDisposable
    {
        /// <summary>
        /// One sink per added handler of either event; null until `Init` runs and again after the
        /// last sink is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers = null;
        /// <summary>
        /// Null means not connected; the `add_` methods use that to decide whether to call `Init`.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint = null;
        private IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// The cast throws `InvalidCastException` if the control object does not implement
        /// `IConnectionPointContainer`.
        /// </summary>
        public _DChartEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unadvises every sink, releases the connection point and clears both fields; does
        /// nothing when not connected.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (_DChartEvents_SinkHelper helper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }

        event _DChartEvents_CallEventHandler _DChartEvents_Event.Call
        {
            add { add_Call(value); }
            remove { remove_Call(value); }
        }

        event _DChartEvents_SelectItemChangedEventHandler _DChartEvents_Event.SelectItemChanged
        {
            add { add_SelectItemChanged(value); }
            remove { remove_SelectItemChanged(value); }
        }

        /// <summary>
        /// Looks up the connection point for the outgoing interface and starts an empty sink list.
        /// </summary>
        private void Init()
        {
            IConnectionPoint ret = null;
            // Interface id of the event source.
            Guid guid = typeof(_DChartEvents).GUID;
            // The ComTypes declaration returns no HRESULT, so a failed lookup surfaces as an
            // exception and the provider stays unconnected.
            m_ConnectionPointContainer.FindConnectionPoint(ref guid, out ret);
            m_ConnectionPoint = ret;
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each call creates and advises its own sink, so adding the same delegate twice runs the
        /// handler twice per event.
        /// </summary>
        public void add_Call(_DChartEvents_CallEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DChartEvents_SinkHelper sink = new _DChartEvents_SinkHelper();
                // The cookie must be stored before the sink goes into the list, because removal
                // relies on it.
                m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                sink.m_CallDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        public void add_SelectItemChanged(_DChartEvents_SelectItemChangedEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _DChartEvents_SinkHelper sink = new _DChartEvents_SinkHelper();
                m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                sink.m_SelectItemChangedDelegate = handler;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Detaches the first sink whose delegate equals `handler`; delegate equality compares
        /// target and method, so a separately built delegate for the same method also matches.
        /// </summary>
        public void remove_Call(_DChartEvents_CallEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    // The count covers sinks of both events, so the connection is released only
                    // when no handler of either kind remains.
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DChartEvents_SinkHelper helper = (_DChartEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Sinks made by `add_SelectItemChanged` have a null call delegate and are
                        // skipped here.
                        if ((helper.m_CallDelegate != null) && helper.m_CallDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            // After `Unadvise` the control stops calling this sink.
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // With a count of 1 the list held only this sink and is now empty.
                            if (count <= 1)
                            {
                                // Releases the connection point and clears both fields, so the
                                // next `add_` call runs `Init` again.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Only one sink is removed per call; stopping also avoids indexing
                            // past the list, which shrank on `RemoveAt`.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors `remove_Call` for the selection event, with the same release of the connection
        /// when the list empties.
        /// </summary>
        public void remove_SelectItemChanged(_DChartEvents_SelectItemChangedEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _DChartEvents_SinkHelper helper = (_DChartEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((helper.m_SelectItemChangedDelegate != null) && helper.m_SelectItemChangedDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dispatch interface of the control; calls are bound by `DispId` rather than declaration
    /// order, and 0x10 and 0x11 are ids 16 and 17.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3BF20BAB-29B3-4082-8886-BF98C86B8CEB")]
    public interface _DChart
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        bool NewCell(enumElementType nType);
        /// <summary>
        /// The variant goes by reference, so the control can write a value back into it; `nType`
        /// chooses among database, XML file and XML buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        bool Save([MarshalAs(UnmanagedType.Struct)] ref object vVariant, enumAccessType nType);
        /// <summary>
        /// Same access choice as `Save`, with the variant passed in by value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        bool Load([MarshalAs(UnmanagedType.Struct)] object vVariant, enumAccessType nType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        void ClearAll();
        /// <summary>
        /// Takes `Enabled` as an int rather than a bool, and the variant by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
        bool SetCellEnabled([MarshalAs(UnmanagedType.Struct)] ref object vVariant, int Enabled);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        bool AddMouldToFlow(int nMouldGUID, [MarshalAs(UnmanagedType.Struct)] object vMouldCode, [MarshalAs(UnmanagedType.Struct)] object vVariant);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
        bool AddMouldOnLoadFlow(int nMouldGUID, [MarshalAs(UnmanagedType.Struct)] object vVariant);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        void SetElementAlign(enumElementAlignType nType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        void SetElementWHAlign(enumElementWHAlignType nType);
        /// <summary>
        /// Returns a bool that the control computes.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
        bool bNeedSave();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        void SetBackGroundProperty();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(15)]
        void SetElemenuProperty();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x10)]
        void Enable(int Enabled);
        /// <summary>
        /// Passes the string by reference as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        void SetConnectionString([MarshalAs(UnmanagedType.BStr)] ref string bstrValue);
        /// <summary>
        /// The file name goes in as a BSTR; the bool result comes from the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x11)]
        bool ExportToPicture([MarshalAs(UnmanagedType.BStr)] string sFileName);
    }

    /// <summary>
    /// Coclass interface: `new Chart()` creates a `ChartClass`; it shares the Guid of `_DChart`.
    /// </summary>
    [ComImport, Guid("3BF20BAB-29B3-4082-8886-BF98C86B8CEB"), CoClass(typeof(ChartClass))]
    public interface Chart : _DChart, _DChartEvents_Event
    {
    }

    /// <summary>
    /// Creating this class with `new` asks COM to create the control with the class `Guid`; the
    /// source-interface string names `_DChartEvents` and ends in two null characters.
    /// </summary>
    [ComImport, ComSourceInterfaces("CHARTLib._DChartEvents\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), Guid("0BA29578-6109-41F5-A527-18158AEB2120")]
    public class ChartClass : _DChart, Chart, _DChartEvents_Event
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern void SetElemenuProperty();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        public virtual extern void SetBackGroundProperty();
        [DispId(13), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool bNeedSave();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        public virtual extern void SetElementWHAlign(enumElementWHAlignType nType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern void SetElementAlign(enumElementAlignType nType);
        /// <summary>
        /// `DispId(16)` is the same id written 0x10 in `_DChart`.
        /// </summary>
        [DispId(16), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void Enable(int Enabled);
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool AddMouldOnLoadFlow(int nMouldGUID, [MarshalAs(UnmanagedType.Struct)] object vVariant);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern bool AddMouldToFlow(int nMouldGUID, [MarshalAs(UnmanagedType.Struct)] object vMouldCode, [MarshalAs(UnmanagedType.Struct)] object vVariant);
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool SetCellEnabled([MarshalAs(UnmanagedType.Struct)] ref object vVariant, int Enabled);
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void ClearAll();
        [DispId(6), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool Load([MarshalAs(UnmanagedType.Struct)] object vVariant, enumAccessType nType);
        [DispId(5), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool Save([MarshalAs(UnmanagedType.Struct)] ref object vVariant, enumAccessType nType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern bool NewCell(enumElementType nType);
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void SetConnectionString([MarshalAs(UnmanagedType.BStr)] ref string bstrValue);
        /// <summary>
        /// Shares id 0x11 (17) with `_DChart.ExportToPicture`.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x11)]
        public virtual extern bool ExportToPicture([MarshalAs(UnmanagedType.BStr)] string sFileName);
        public virtual extern event _DChartEvents_CallEventHandler Call;
        public virtual extern event _DChartEvents_SelectItemChangedEventHandler SelectItemChanged;
    }

    /// <summary>
    /// Values 0, 1 and 2; passed as `nType` to `Save` and `Load`.
    /// </summary>
    [Guid("B1EA08B7-A6D2-40FB-99F5-CE730FFE7CCE")]
    public enum enumAccessType
    {
        enumDatabase,
        enumXMLFile,
        enumXMLBuffer
    }

    /// <summary>
    /// Values 0 through 5: horizontal alignments first, then vertical ones.
    /// </summary>
    [Guid("68A2DE26-5BCA-4CBD-9DE3-A3C080104684")]
    public enum enumElementAlignType
    {
        enmLeft,
        enmCenter,
        enmRight,
        enmTop,
        enmBottom,
        enmVCenter
    }

    [Guid("5D90784B-4FFB-4D60-B0F3-38176940E18B")]
    public enum enumElementType
    {
        enmCOND,
        enmLINE,
        enmDESC,
        enmFUNC,
        enmPIC,
        enmMould = 6,
        enmLINEV,
        enmRect
    }

    /// <summary>
    /// Values 0, 1 and 2, taken by `SetElementWHAlign`.
    /// </summary>
    [Guid("E954E2C0-BF27-4749-8444-0A7D226DFC2F")]
    public enum enumElementWHAlignType
    {
        enmSameWidth,
        enmSameHeight,
        enmSameWH
    }

    /// <summary>
    /// Values 0 through 3.
    /// </summary>
    [Guid("976B7992-79FE-4341-856B-E2842E0DFDA1")]
    public enum enumRunningMode
    {
        enumDesign,
        enumRunning,
        enumDesignMould,
        enumRunningMould
    }

    /// <summary>
    /// Outgoing interface that each sink implements; the control invokes its members by ids 1 and
    /// 2.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("4F23E7B6-E859-4309-B660-10B499E895DA"), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DChartEvents
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        void Call([MarshalAs(UnmanagedType.BStr)] ref string cId, enumElementType nType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
        void SelectItemChanged([MarshalAs(UnmanagedType.BStr)] ref string cId, enumElementType nType);
    }

    /// <summary>
    /// Managed events of the control; the attribute names the provider that joins them to the
    /// connection point of `_DChartEvents`.
    /// </summary>
    [ComEventInterface(typeof(_DChartEvents), typeof(_DChartEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _DChartEvents_Event
    {
        event _DChartEvents_CallEventHandler Call;
        event _DChartEvents_SelectItemChangedEventHandler SelectItemChanged;
    }

    /// <summary>
    /// Handler for the selection event, with the same by-reference `cId` as the `Call` delegate.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DChartEvents_SelectItemChangedEventHandler([MarshalAs(UnmanagedType.BStr)] ref string cId, enumElementType nType);
}
