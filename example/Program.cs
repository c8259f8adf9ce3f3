/*
 * Does the host runtime's part for the control's events: finds the event provider through the
 * `ComEventInterface` attribute, joins it to the stand-in control and fires events to the handlers.
 * Usage: <cellId> <enumElementType>
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using CHARTLib;
using CHARTLib.Stubs;

if (args.Length < 2 || !Enum.TryParse(args[1], out enumElementType nType) || !Enum.IsDefined(nType))
{
    Console.WriteLine("usage: example <cellId> <enumElementType>, e.g. C1 enmFUNC");
    return 1;
}

StandInChart chart = new StandInChart();
ComEventInterfaceAttribute attribute = typeof(_DChartEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
_DChartEvents_Event events = (_DChartEvents_Event)Activator.CreateInstance(attribute.EventProvider, chart);

_DChartEvents_CallEventHandler first = (ref string cId, enumElementType type) =>
{
    Console.WriteLine($"first Call handler got {cId} {type}");
    cId += "-first";
};
_DChartEvents_CallEventHandler second = (ref string cId, enumElementType type) =>
{
    Console.WriteLine($"second Call handler got {cId} {type}");
    cId += "-second";
};
events.Call += first;
events.Call += second;
events.SelectItemChanged += (ref string cId, enumElementType type) => Console.WriteLine($"SelectItemChanged handler got {cId} {type}");

Fire();
events.Call -= first;
Console.WriteLine("removed the first Call handler");
Fire();
return 0;

void Fire()
{
    string cId = args[0];
    chart.FireCall(ref cId, nType);
    Console.WriteLine($"Call came back with cId {cId}");
    cId = args[0];
    chart.FireSelectItemChanged(ref cId, nType);
}
