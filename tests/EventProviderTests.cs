namespace CHARTLib.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using CHARTLib.Stubs;
    using Xunit;

    public class EventProviderTests
    {
        private readonly StandInChart chart = new StandInChart();
        private readonly _DChartEvents_Event events;
        /// <summary>
        /// Handlers append "name cId type" strings here in the order they run, so the assertions
        /// also check firing order.
        /// </summary>
        private readonly List<string> received = new List<string>();

        /// <summary>
        /// Creates the provider as the runtime does, from the `ComEventInterface` attribute.
        /// </summary>
        public EventProviderTests()
        {
            ComEventInterfaceAttribute attribute = typeof(_DChartEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
            events = (_DChartEvents_Event)Activator.CreateInstance(attribute.EventProvider, chart);
        }

        private _DChartEvents_CallEventHandler CallHandler(string name)
        {
            return (ref string cId, enumElementType nType) => received.Add(name + " " + cId + " " + nType);
        }

        private void SelectHandler(ref string cId, enumElementType nType)
        {
            received.Add("select " + cId + " " + nType);
        }

        private string FireCall(string cId)
        {
            // `cId` goes by ref, so the value returned is whatever the last sink left: "C1" goes
            // in, a handler sets "C9", and "C9" comes back.
            chart.FireCall(ref cId, enumElementType.enmFUNC);
            return cId;
        }

        private void FireSelect()
        {
            string cId = "C2";
            chart.FireSelectItemChanged(ref cId, enumElementType.enmCOND);
        }

        [Fact]
        public void CallHandlerReceivesTheEventAndWritesBackTheId()
        {
            events.Call += (ref string cId, enumElementType nType) =>
            {
                received.Add(cId + " " + nType);
                cId = "C9";
            };

            Assert.Equal("C9", FireCall("C1"));
            Assert.Equal(new[] { "C1 enmFUNC" }, received);
        }

        [Fact]
        public void SelectItemChangedHandlerReceivesTheEvent()
        {
            events.SelectItemChanged += SelectHandler;

            FireSelect();

            Assert.Equal(new[] { "select C2 enmCOND" }, received);
        }

        [Fact]
        public void RemovingAHandlerUnadvisesOnlyItsSink()
        {
            _DChartEvents_CallEventHandler first = CallHandler("first");
            events.Call += first;
            events.Call += CallHandler("second");

            // Two handlers each add a sink; removing `first` should leave exactly one sink, which
            // is the one serving "second".
            events.Call -= first;
            FireCall("C1");

            Assert.Equal(1, chart.SinkCount);
            Assert.Equal(new[] { "second C1 enmFUNC" }, received);
        }

        [Fact]
        public void DisposeUnadvisesEverySink()
        {
            events.Call += CallHandler("call");
            events.SelectItemChanged += SelectHandler;

            // The final release of the connection point needs Windows COM; elsewhere it throws.
            Record.Exception(() => ((IDisposable)events).Dispose());

            // `Record.Exception` swallows the throw from the final release, so the sink count is
            // still checked after `Dispose`.
            Assert.Equal(0, chart.SinkCount);
        }

        [Fact]
        public void RemovingAHandlerNeverAddedChangesNothing()
        {
            events.Call += CallHandler("added");

            // `CallHandler` makes a new delegate on each call, so this one matches nothing that
            // was added and its removal should unadvise nothing.
            events.Call -= CallHandler("never added");
            events.SelectItemChanged -= SelectHandler;
            FireCall("C1");

            Assert.Equal(new[] { "added C1 enmFUNC" }, received);
        }

        [Fact]
        public void RemovingACallHandlerLeavesSelectItemChangedSinks()
        {
            events.SelectItemChanged += SelectHandler;
            _DChartEvents_CallEventHandler call = CallHandler("call");
            events.Call += call;

            events.Call -= call;
            FireCall("C1");
            FireSelect();

            // `Call` and `SelectItemChanged` handlers get separate sinks, so the one sink left is
            // the select sink and `FireCall` reaches no handler.
            Assert.Equal(1, chart.SinkCount);
            Assert.Equal(new[] { "select C2 enmCOND" }, received);
        }

        [Fact]
        public void AHandlerAddedAfterTheLastRemovalIsAdvisedAgain()
        {
            _DChartEvents_CallEventHandler first = CallHandler("first");
            events.Call += first;
            // Dropping the last sink releases the connection point, which needs Windows COM.
            Record.Exception(() => events.Call -= first);
            Assert.Equal(0, chart.SinkCount);

            // With no sinks left, this add has to advise a new sink to the chart before the event
            // can reach it.
            events.Call += CallHandler("again");
            FireCall("C1");

            Assert.Equal(new[] { "again C1 enmFUNC" }, received);
        }

        [Fact]
        public void ChartCreatesChartClassWithTheDispatchIdsOfDChart()
        {
            Assert.Equal(typeof(ChartClass), typeof(Chart).GetCustomAttribute<CoClassAttribute>().CoClass);
            foreach (MethodInfo method in typeof(_DChart).GetMethods())
            {
                // Each `_DChart` method must have a `ChartClass` method of the same name that
                // carries the same `DispId` value.
                Assert.Equal(method.GetCustomAttribute<DispIdAttribute>().Value, typeof(ChartClass).GetMethod(method.Name).GetCustomAttribute<DispIdAttribute>().Value);
            }
        }
    }
}
